using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using ESObjects;
using System.Text.RegularExpressions;
using RenneNia;

namespace ESWebService.Utils
{
    /// <summary>
    /// Functionality for dealing with views being used via REST and SOAP calls to the service.
    /// </summary>
    public class ViewUtils
    {
        /// <summary>
        /// Populates an ESView object from a string containing XML or JSON definition.
        /// </summary>
        /// <param name="xmlString">The XML to be parsed. Can contain the root XML element or just the containing ESView derived elements.</param>
        /// <param name="publishedViews">[Optional: Pass null to ignore] Collection of view definitions currently registered with web service.</param>
        /// <returns>An ESView instance pouplated from the string or null</returns>
        public static ESView ViewFromXML(string xmlString, List<ESPublishedView> publishedViews = null)
        {
            // Create XML document so we can extract the Results XML
            XmlDocument xDoc = new XmlDocument();
            // Malformed XML throws here, before any null check.
            xDoc.LoadXml(xmlString);

            // Find the Results element. If the view data mapping information is only included in the XML rather than
            // the ESView XML definition, then include the mapping information in the parse
            if (xDoc.DocumentElement == null)
                return null;

            // No Results element means nothing to parse, and null is returned.
            XmlNode rootNode = XMLUtils.FindChildRecursive(xDoc.DocumentElement, "Results");

            if (rootNode == null)
                return null;

            ESView esView;

            // Only a first row element named ESRow counts as hierarchical. That form goes straight
            // to XmlSerializer and publishedViews is not used. Everything else goes through the
            // dynamic path.
            if (!IsViewFlattened(rootNode))
            {
                // Create instance of XML serializer set for automatically populating the ESView
                XmlSerializer ser = XmlSerializerCache.Get(typeof(ESView), "Results");

                // The serializer is fetched for root "Results" because OuterXml starts with the
                // Results element itself.
                using (StringReader sReader = new StringReader(rootNode.OuterXml))
                {
                    esView = (ESView)ser.Deserialize(sReader);
                }
            }
            else
            {
                // Convert the definition to JSON and then deserialize so we only have to deal with dynamic data
                string json = XmlToJson.XmlToJSON(rootNode.OuterXml);

                // Create dynamic parser
                JavaScriptSerializer parser = new JavaScriptSerializer();
                object esData = new object();

                // Parse JSON
                try
                {
                    // The JSON built from the XML keeps Results as its top key. A missing key or a
                    // non-object value throws and is reported with the message below.
                    esData = parser.DeserializeObject(json);
                    esData = ((IDictionary<string, object>)esData)["Results"];
                }
                catch (Exception exc)
                {
                    throw new Exception("Error occurred while deserializing view from JSON format. Please check the view data. Error: " + exc.Message);
                }

                //process as dynamic
                return ViewFromDynamic((IDictionary<string, object>)esData, publishedViews);
            }

            return esView;
        }


        /// <summary>
        /// Populates an ESView object from a string containing JSON definition.
        /// </summary>
        /// <param name="jsonString">The JSON to be parsed. Can contain the root element or just the containing ESView derived elements.</param>
        /// <param name="publishedViews">[Optional: Pass null to ignore] Collection of view definitions currently registered with web service.</param>
        /// <returns>An ESView instance pouplated from the string or null</returns>
        public static ESView ViewFromJSON(string jsonString, List<ESPublishedView> publishedViews = null)
        {
            // Create dynamic parser
            JavaScriptSerializer parser = new JavaScriptSerializer();
            object esData = new object();

            // Parse JSON
            try
            {
                esData = parser.DeserializeObject(jsonString);
            }
            catch (Exception exc)
            {
                throw new Exception("Error occurred while deserializing view from JSON format. Please check the view data. Error: " + exc.Message);

            }

            // Greate dynamic object to hold the parsed RowSet data
            IDictionary<string,object> results = (IDictionary<string, object>)esData;
            // If no nested Results object is found, the parsed root is used as the view.
            var res = FindResultsObject(results);

            // Strip off anything but root data if possible
            if (res != null)
                results = res;

            // Deserialize hierarchical data directly, otherwise process the flattened data dynamically
            if (!IsViewFlattened(results))
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();
                // The hierarchical form maps directly onto ESView, and publishedViews is not used.
                return ser.ConvertToType<ESView>(results);
            }
            else
            {
                return ViewFromDynamic(results, publishedViews);
            }
        }

        /// <summary>
        /// Determines whether the row data is known to be flattened based on the content of the data string.
        /// </summary>
        /// <param name="data">The row data to check, either XML or JSON.</param>
        /// <param name="isJson">True if the row data is JSON. False if it is XML.</param>
        /// <returns>True if the data is known to be flattened or can't be determined. False if it is hierarchical.</returns>
        public static bool IsRowFlattened(string data, bool isJson)
        {
            // If it's in a Json format then look for the hierarchical misc classes
            if (isJson)
            {
                // Create dynamic parser
                JavaScriptSerializer parser = new JavaScriptSerializer();
                object esData = new object();

                // Parse JSON
                try
                {
                    // JSON that is an array, a scalar or null fails the cast or the lookup and is
                    // reported by the catch below.
                    IDictionary<string, object> data2 = (IDictionary<string, object>)parser.DeserializeObject(data);

                    // Both keys must be present for a row to count as hierarchical. XML rows
                    // always report flattened.
                    if (data2.ContainsKey("RowDimensions") && data2.ContainsKey("Columns"))
                        return false;
                }
                catch (Exception exc)
                {
                    throw new Exception("Error occurred while deserializing row from JSON format. Please check the view data. Error: " + exc.Message);
                }
            }

            // Row is unknown or flattened
            return true;
        }


        /// <summary>
        /// Populates an ESRow object from a string containing either XML or JSON data.
        /// </summary>
        /// <param name="data">The serialized data that contains an ESRow. Can for XML or JSON. Can contain the root element or just the containing ESRow derived elements.</param>
        /// <param name="isJson">True if the data is JSON. False if it is XML.</param>
        /// <returns>An ESRow instance pouplated from the string or null</returns>
        public static ESRow RowFromData(string data, bool isJson)
        {
            // Deserialize the json string into an ESRow object
            if (isJson)
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();
                return ser.Deserialize<ESRow>(data);
            }
            else
            {
                // The XML must have Results as its root element.
                XmlSerializer ser = XmlSerializerCache.Get(typeof(ESRow), "Results");

                using (StringReader sReader = new StringReader(data))
                {
                    return (ESRow)ser.Deserialize(sReader);
                }
            }
        }

        /// <summary>
        /// Searches through dynamic, JSON parsed object to return the object that contains the RowSet elements
        /// </summary>
        /// <param name="data">Dynmaic result from parsing JSON</param>
        /// <returns>Dynamic object containing the RowSet data or null</returns>
        private static IDictionary<string, object> FindResultsObject(IDictionary<string, object> data)
        {
            // See if the response has a root object (CubeView,CubeSummary,WatchView,TimeSummary, etc)
            if (data.ContainsKey("Results"))
            {
                // See if the object we found contains a dictionary
                object resultsObject = (object)data["Results"];

                // The exact type test matches what JavaScriptSerializer.DeserializeObject produces
                // for a JSON object. A Results value that is an array or scalar yields null, and
                // no further search is made.
                if (resultsObject != null && resultsObject.GetType() == typeof(Dictionary<string, object>))
                    return (IDictionary<string, object>)resultsObject;

                return null;
            }


            // Search the first object that contains a dictionary that may contain the Results
            foreach (string val in data.Keys)
            {
                object resultsObject = (object)data[val];

                if (resultsObject != null && resultsObject.GetType() == typeof(Dictionary<string, object>))
                {
                    return FindResultsObject((IDictionary<string, object>)resultsObject);
                }
            }

            // no data objects found
            return null;
        }

        /// <summary>
        /// Checks to see if the data being processed will be flattened rows. If hierarchical it will be in the namespace .DataStructures.XxxYyy. If flat it will be object[]
        /// </summary>
        /// <param name="resultsNode">Inner results node contain the data being checked</param>
        /// <returns>False if the data known to be hierarchical otherwise true</returns>
        private static bool IsViewFlattened(XmlNode resultsNode)
        {
            XmlNode dataNode;
            XmlNode arrayNode;
            XmlNode firstRowNode;

            // Find the RowSet node
            dataNode = resultsNode.SelectSingleNode("RowSet");

            if (dataNode != null)
            {
                // Find the Rows element
                arrayNode = dataNode.SelectSingleNode("Rows");

                if (arrayNode != null)
                {
                    // Get the first row
                    firstRowNode = arrayNode.FirstChild;

                    if (firstRowNode != null)
                    {
                        // Check to see if it's a hierarchical row
                        if (firstRowNode.LocalName.ToLower() == "esrow")
                            return false;
                    }
                }
            }

            // It is flattened
            return true;
        }

        /// <summary>
        /// Checks to see if the data being processed will be flattened rows. If hierarchical it will be in the namespace .DataStructures.XxxYyy. If flat it will be object[]
        /// </summary>
        /// <param name="results">Inner results node contain the data being checked</param>
        /// <returns>False if the data known to be hierarchical otherwise true</returns>
        private static bool IsViewFlattened(IDictionary<string,object> results)
        {
            IDictionary<string, object> dataNode;
            object[] arrayNode;

            // Find the RowSet node
            if (results.ContainsKey("RowSet"))
            {
                // This cast throws if RowSet is not a JSON object.
                dataNode = (IDictionary<string, object>)results["RowSet"];

                // Has the rows element
                if (dataNode.ContainsKey("Rows"))
                {
                    var rows = dataNode["Rows"];

                    if (rows != null && rows.GetType() == typeof(object[]))
                    {
                        arrayNode = (object[])rows;

                        // We'll treat no rows as hierarchical as it doesn't matter because there's no data to process
                        if (arrayNode.Length > 0)
                        {
                            // Check the row type to see if it's hierarchical
                            var rowNode = (IDictionary<string, object>)arrayNode[0];

                            // Hierarchical row data will have these two items instead of XxxYyy
                            if (rowNode.ContainsKey("RowDimensions") && rowNode.ContainsKey("Columns"))
                            {
                                return false;
                            }
                        }
                    }
                }

            }

            // It is flattened
            return true;
        }

        /// <summary>
        /// Checks to see if a single row is flattened. Hierarchical will be in the namespace .DataStructures.XxxYyy. If flat it will be object[]
        /// </summary>
        /// <param name="results">Inner results node contain the data being checked</param>
        /// <returns>False if the row known to be hierarchical otherwise true</returns>
        private static bool IsRowFlattened(IDictionary<string, object> results)
        {
            if (results.ContainsKey("RowDimensions") && results.ContainsKey("Columns"))
                return false;

            return true;
        }

        /// <summary>
        /// Converts a dynamic row definition from an external service to an ESRow object for various processing functions
        /// </summary>
        /// <param name="results">Dynamic row object from external service result</param>
        /// <returns>Populated ESRow</returns>
        private static ESRow RowFromDynamic(IDictionary<string, object> results, ESPublishedView esPublishedView)
        {
            // Check whether mappings are enabled for the view
            bool mappings = (bool)esPublishedView.ViewDefn.EnableMappings;

            // If mappings are enabled optimize mappings into hierarchical order
            if (mappings)
            {
                List<ESMapping> orderedMappings = new List<ESMapping>();

                foreach (var mapping in esPublishedView.ViewDefn.Mappings)
                {
                    ESMapping.OrderMappingsRecurse(esPublishedView.ViewDefn.Mappings, orderedMappings, mapping, false);
                }
            }


            ESRow esRow = new ESRow();

            return esRow;
        }


        /// <summary>
        /// Converts a dynamic view definition from an external service to an ESView object for various processing functions
        /// </summary>
        /// <param name="results">Dynamic view object from external service result</param>
        /// <returns>Populated ESView</returns>
        private static ESView ViewFromDynamic(IDictionary<string, object> results, List<ESPublishedView> publishedViews = null)
        {
            ESView esView = new ESView();

            object val = null;
            bool overrideWithMappedDefinition = false;

            IDictionary<string, object> rowSetData = null;
            IDictionary<string, object> columnData = null;
            ESPublishedView esPublishedView = null;

            // Without .Results.RowSet level data there is nothing to process
            if (!results.ContainsKey("RowSet"))
                return null;

            rowSetData = (IDictionary<string, object>)results["RowSet"];

            // Set the known view parameters
            esView.CubeName = results.ContainsKey("CubeName") ? (string)results["CubeName"] : null;
            esView.ViewName = results.ContainsKey("ViewName") ? (string)results["ViewName"] : null;

            esView.SandboxName = results.ContainsKey("SandboxName") ? (string)results["SandboxName"] : null;
            esView.ColumnAttributes = new List<ESColumnAttribute>();

            
            // If we are overriding with the mapping definition stored on the server, get the ESPublishedView object for the TM1 View
            if (!string.IsNullOrEmpty(esView.ViewName) && publishedViews != null)
            {
                // The published view is matched by exact, case-sensitive equality of its method
                // name with ViewName. The first match is used.
                esPublishedView = publishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName() == esView.ViewName);

                // Mapped processing replaces the simple column mechanism only when the definition
                // has at least one mapping and EnableMappings is true.
                if (esPublishedView != null && esPublishedView.ViewDefn != null && esPublishedView.ViewDefn.Mappings != null && esPublishedView.ViewDefn.Mappings.Count > 0 && esPublishedView.ViewDefn.EnableMappings == true)
                    overrideWithMappedDefinition = true;
            }

            bool? tempVal = null;

            // Check to see if there are spread values in the view data
            if (results.ContainsKey("SpreadConsolidations"))
            {
                val = results["SpreadConsolidations"];

                if (val != null)
                {
                    // This accepts a JSON boolean, whose text is "True" or "False", or those words
                    // as strings in any case. Any other value leaves SpreadConsolidations null.
                    if (val.ToString().ToLower() == "true")
                        tempVal = true;
                    else if (val.ToString().ToLower() == "false")
                        tempVal = false;
                }
            }

            esView.SpreadConsolidations = tempVal;

            // Check if we have a column definition, if so pull it out
            if (results.ContainsKey("Columns"))
            {
                // Columns is required only for the simple mechanism. Under the mapped definition,
                // columnData may stay null because only that branch reads it.
                columnData = (IDictionary<string, object>)results["Columns"];
            }
            else if (!overrideWithMappedDefinition)
            {
                throw new Exception("Unable to write tabular view. No column information has been found.");
            }

            // Check if we have a title definition, if so pull it out
            esView.TitleDimensions = new List<ESDimension>();

            if (results.ContainsKey("TitleDimensions"))
            {
                val = results["TitleDimensions"];

                IDictionary<string, object> titleDefs = (IDictionary<string, object>)results["TitleDimensions"];

                foreach (var titleKey in titleDefs.Keys)
                {
                    ESDimension esDimension = new ESDimension();
                    IDictionary<string, object> titleDimension= (IDictionary<string, object>)titleDefs[titleKey];

                    // Missing keys give empty strings here, not null.
                    esDimension.Name = titleDimension.ContainsKey("Name") ? (string)titleDimension["Name"] : "";
                    esDimension.ID = titleDimension.ContainsKey("ID") ? (string)titleDimension["ID"] : "";
                    esDimension.DimName = titleDimension.ContainsKey("DimName") ? (string)titleDimension["DimName"] : "";

                    // The dimension is added before its attributes are read. Attributes must
                    // already be a list on a new ESDimension.
                    esView.TitleDimensions.Add(esDimension);

                    if (titleDimension.ContainsKey("Attributes"))
                    {
                        IDictionary<string, object> titleAttribs = (IDictionary<string, object>)titleDimension["Attributes"];

                        foreach (string attribKey in titleAttribs.Keys)
                        {
                            IDictionary<string, object> attribData = (IDictionary<string, object>)titleAttribs[attribKey];

                            // An attribute needs both keys and a non-null Name. A null Value is
                            // kept.
                            if (attribData.ContainsKey("Name") && attribData.ContainsKey("Value"))
                            {
                                val = attribData["Name"];

                                if (val != null)
                                {
                                    ESAttribute esAttribute = new ESAttribute();
                                    esAttribute.Name = val.ToString();
                                    esAttribute.Value = attribData["Value"];

                                    esDimension.Attributes.Add(esAttribute);
                                }
                            }
                        }
                    }
                }
            }

            // Check to see if any dimensions are not included the TITLE (CubeViewContent_V3 with empty initial context)
            if (esPublishedView != null && esPublishedView.ViewDefn != null && esPublishedView.ViewDefn.TitleDims != null && esView.TitleDimensions.Count < esPublishedView.ViewDefn.TitleDims.Count)
            {
                // Matching compares the view's DimName with the definition's Name,
                // case-sensitively.
                foreach (var titleDefn in esPublishedView.ViewDefn.TitleDims.Where(titleDefn => !esView.TitleDimensions.Any(x => x.DimName == titleDefn.Name)))
                    esView.TitleDimensions.Add(new ESDimension { DimName = titleDefn.Name });
            }
            

            // Check if we have a column attribute definition, if so pull it out
            if (results.ContainsKey("ColumnAttributes"))
            {
                val = results["ColumnAttributes"];

                if (val != null)
                {
                    IDictionary<string, object> columnAttributes = (IDictionary<string, object>)results["ColumnAttributes"];

                    foreach (string colKey in columnAttributes.Keys)
                    {
                        ESColumnAttribute esColumnAttribute = new ESColumnAttribute();
                        IDictionary<string, object> colAttribData = (IDictionary<string, object>)columnAttributes[colKey];

                        if (colAttribData != null)
                        {
                            if (colAttribData.ContainsKey("ColumnName") && colAttribData["ColumnName"] != null)
                                esColumnAttribute.ColumnName = colAttribData["ColumnName"].ToString();

                            if (colAttribData.ContainsKey("Value") && colAttribData["Value"] != null)
                                esColumnAttribute.Value = colAttribData["Value"].ToString();

                            if (colAttribData.ContainsKey("Name") && colAttribData["Name"] != null)
                                esColumnAttribute.Name = colAttribData["Name"].ToString();

                            if (colAttribData.ContainsKey("Dimensions"))
                            {
                                esColumnAttribute.Dimensions = new List<ESColumnAttributeDimension>();

                                IDictionary<string, object> colAttribDims = (IDictionary<string, object>)colAttribData["Dimensions"];

                                foreach (string dimKey in colAttribDims.Keys)
                                {
                                    IDictionary<string, object> colAttribDim = (IDictionary<string, object>)colAttribDims[dimKey];

                                    if (colAttribDim != null)
                                    {
                                        ESColumnAttributeDimension esColumnAttributeDim = new ESColumnAttributeDimension();

                                        if (colAttribDim.ContainsKey("DimName") && colAttribDim["DimName"] != null)
                                            esColumnAttributeDim.DimName = colAttribDim["DimName"].ToString();

                                        if (colAttribDim.ContainsKey("ID") && colAttribDim["ID"] != null)
                                            esColumnAttributeDim.ID = colAttribDim["ID"].ToString();

                                        esColumnAttribute.Dimensions.Add(esColumnAttributeDim);
                                    }
                                }
                            }
                        }

                        // An attribute entry that is null still adds an empty ESColumnAttribute.
                        esView.ColumnAttributes.Add(esColumnAttribute);
                    }
                }
            }

            // Initialize the rows in the RowSet
            esView.RowSet = new ESRowSet();
            esView.RowSet.Rows = new List<ESRow>();

            // Check if we have the optional formulized ColDims variance disamnbiguator
            if (rowSetData.ContainsKey("ColDims"))
                esView.RowSet.ColDims = (string)rowSetData["ColDims"];


            // Check if we have a flattened row definition, if so pull it out
            object[] rows = null;

            if (rowSetData.ContainsKey("Rows") && rowSetData["Rows"] != null)
            {
                var rowsDef = rowSetData["Rows"];
                // Bulk data view XYZ element
                if (rowsDef.GetType() == typeof(object[]))
                {
                    rows = (object[])rowsDef;
                }
                else
                {
                    // See if its an array object wrapped with a random name (not all services have a consistent name)
                    IDictionary<string, object> extraWrappers = (IDictionary<string, object>)rowsDef;

                    var rowsDefInternal = extraWrappers.Count > 0 ? extraWrappers[extraWrappers.Keys.First()] : new object[0];

                    if (rowsDefInternal.GetType() == typeof(object[]))
                    {
                        rows = (object[])rowsDefInternal;
                    }
                    else
                    {
                        // Single data view XYZ element
                        rows = new object[] { rowsDefInternal };
                    }

                }
            }


            // Process the data rows
            if (rows != null)
            {
                // Simple row processing mechanism where we just deal with columns and values. Supports multiple dimensions, attributes and measures.
                if (!overrideWithMappedDefinition)
                {
                    // A null element passes the foreach cast and then fails on ContainsKey.
                    // ProcessMappings skips null rows instead.
                    foreach (IDictionary<string, object> row in rows)
                    {
                        ESRow esRow = new ESRow();
                        esRow.RowDimensions = new List<ESRowDimension>();
                        esRow.Columns = new List<ESColumn>();

                        if (row.ContainsKey("IsUpdated"))
                        {
                            object tempIsUpdated = row["IsUpdated"];

                            if (tempIsUpdated != null)
                            {
                                bool convertedIsUpdated = false;

                                // bool.TryParse accepts "true" or "false" in any case. Other text
                                // leaves IsUpdated at its default.
                                if (bool.TryParse(tempIsUpdated.ToString(), out convertedIsUpdated))
                                {
                                    esRow.IsUpdated = convertedIsUpdated;
                                }
                            }
                        }

                        foreach (string rowKey in columnData.Keys)
                        {
                            IDictionary<string, object> rowCol = (IDictionary<string, object>)columnData[rowKey];

                            // Parse the dimension elements
                            if (rowCol.ContainsKey("Source") && rowCol["Source"] != null && rowCol["Source"].ToString().ToLower() == "member" && rowCol.ContainsKey("DimName") && rowCol["DimName"] != null)
                            {
                                // Get the dimension name of the column
                                string dimKey = rowKey;
                                string dimName = rowCol["DimName"].ToString();

                                // Make sure the datarow actually has the column we expect
                                if (row.ContainsKey(dimKey) && row[dimKey] != null)
                                {
                                    ESRowDimension esRowDim = new ESRowDimension();
                                    esRowDim.DimName = dimName;
                                    esRowDim.ID = row[dimKey].ToString();

                                    // See if there's a matching dimension in the TM1 method definition so ESWeb can perform write-back of dimension changes
                                    if (esPublishedView != null && esPublishedView.ViewDefn != null)
                                    {
                                        // RowDims must be non-null here. Matching by Name is
                                        // case-sensitive, while the attribute pass matches
                                        // dimension names without regard to case.
                                        ESRowDefn esRowDefn = esPublishedView.ViewDefn.RowDims.FirstOrDefault(x => x.Name == dimName);

                                        // Copy mapping settings back to dimension definition
                                        if (esRowDefn != null)
                                        {
                                            esRowDim.MemberHandlingMethod = esRowDefn.MemberHandlingMethod;
                                            esRowDim.AutoInsertMethod = esRowDefn.AutoInsertMethod;
                                            esRowDim.AutoNumberFormat = esRowDefn.AutoNumberFormat;
                                        }
                                    }

                                    esRow.RowDimensions.Add(esRowDim);
                                }
                            }
                        }

                        // Now look attributes and add each to their corresponding dimension
                        foreach (string rowKey in columnData.Keys)
                        {
                            IDictionary<string, object> rowCol = (IDictionary<string, object>)columnData[rowKey];

                            if (rowCol.ContainsKey("Source") && rowCol["Source"] != null && rowCol["Source"].ToString().ToLower() == "attribute" && rowCol.ContainsKey("DimName") && rowCol["DimName"] != null && rowCol.ContainsKey("Name") && rowCol["Name"] != null)
                            {
                                // Get the dimension name and attribute name
                                string attribKey = rowKey;
                                string dimName = rowCol["DimName"].ToString();
                                string attribName = rowCol["Name"].ToString();
                                ESAttributeType esAttribType = ESAttributeType.Other;

                                try
                                {
                                    // Unboxing to an enum succeeds only when the boxed value is
                                    // the enum's underlying type. A missing key, a string or a
                                    // decimal falls back to Other.
                                    esAttribType = (ESAttributeType)rowCol["SourceDataType"];
                                }
                                catch { }

                                // Make sure the datarow actually has the column we expect
                                if (row.ContainsKey(attribKey) && row[attribKey] != null)
                                {
                                    // Retrieve the dimension we are wanting to add the attribute to
                                    ESRowDimension esRowDim = esRow.RowDimensions.FirstOrDefault(dim => !string.IsNullOrEmpty(dim.DimName) && dim.DimName.ToLower() == dimName.ToLower());

                                    if (esRowDim != null)
                                    {
                                        esRowDim.Attributes.Add(new ESAttribute()
                                        {
                                            Name = attribName,
                                            Value = row[attribKey],
                                            DataType = esAttribType
                                        });
                                    }
                                }
                            }
                        }

                        // Finally parse the value elements
                        foreach (string rowKey in columnData.Keys)
                        {
                            IDictionary<string, object> rowCol = (IDictionary<string, object>)columnData[rowKey];

                            // Parse the VALUE elements
                            if (rowCol.ContainsKey("Source") && rowCol["Source"] != null && rowCol["Source"].ToString().ToLower() == "value")
                            {
                                // Get the dimension name of the column
                                string cellKey = rowKey;

                                // Make sure the datarow actually has the column we expect
                                if (row.ContainsKey(cellKey) && row[cellKey] != null)
                                {
                                    // Any failure here silently leaves the value column out of the
                                    // row. Examples are a missing or null Name or ID, or a
                                    // SourceDataType that won't unbox to ESDataType. The data
                                    // row's other columns still go through.
                                    try
                                    {
                                        ESColumn esCol = new ESColumn();
                                        esCol.Name = rowCol["Name"].ToString();
                                        esCol.ID = rowCol["ID"].ToString();
                                        esCol.SourceDataType = (ESDataType)rowCol["SourceDataType"];
                                        esCol.Value = row[cellKey];

                                        // The column is added before its attributes are read. If
                                        // attribute parsing fails, the column stays, but the rest
                                        // of that column's attributes are skipped.
                                        esRow.Columns.Add(esCol);

                                        // Process Column Attributes
                                        if (rowCol.ContainsKey("Attributes"))
                                        {
                                            IDictionary<string, object> colAttributes = (IDictionary<string, object>)rowCol["Attributes"];

                                            foreach (string attribKey in colAttributes.Keys)
                                            {
                                                IDictionary<string, object> attribData = (IDictionary<string, object>)colAttributes[attribKey];

                                                string columnName = "";

                                                if (attribData.ContainsKey("ColumnName") && attribData["ColumnName"] != null)
                                                    columnName = attribData["ColumnName"].ToString();

                                                // Column attributes are de-duplicated by ColumnName
                                                // without regard to case. An entry already read from
                                                // the top-level ColumnAttributes wins over one
                                                // repeated in a column.
                                                ESColumnAttribute esColAttrib = esView.ColumnAttributes.FirstOrDefault(x => !string.IsNullOrEmpty(x.ColumnName) && x.ColumnName.ToLower() == columnName.ToLower());

                                                if (esColAttrib == null)
                                                {
                                                    esColAttrib = new ESColumnAttribute();

                                                    esColAttrib.Name = attribData["Name"].ToString();
                                                    esColAttrib.Value = attribData["Value"].ToString();
                                                    esColAttrib.ColumnName = columnName;

                                                    IDictionary<string, object> attribDims = (IDictionary<string, object>)attribData["Dimensions"];

                                                    foreach (string attribDimKey in attribDims.Keys)
                                                    {
                                                        IDictionary<string, object> attribDim = (IDictionary<string, object>)attribDims[attribDimKey];

                                                        ESColumnAttributeDimension esColAttribDim = new ESColumnAttributeDimension();
                                                        esColAttribDim.DimName = attribDim["DimName"] != null ? attribDim["DimName"].ToString() : "";
                                                        esColAttribDim.ID = attribDim["ID"] != null ? attribDim["ID"].ToString() : "";
                                                        esColAttribDim.Name = attribDim["Name"] != null ? attribDim["Name"].ToString() : "";
                                                        esColAttribDim.DataType = (ESDataType)attribDim["DataType"];

                                                        esColAttrib.Dimensions.Add(esColAttribDim);
                                                    }

                                                    esView.ColumnAttributes.Add(esColAttrib);
                                                }
                                            }
                                        }


                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                        }

                        esView.RowSet.Rows.Add(esRow);

                        // RowCount is kept in step with Rows by hand.
                        esView.RowSet.RowCount++;
                    }
                }
                else if (esPublishedView != null)
                {
                    // Create a copy of the mappings that is ordered hierarchically
                    List<ESMapping> orderedMappings = new List<ESMapping>();

                    foreach (var mapping in esPublishedView.ViewDefn.Mappings)
                    {
                        ESMapping.OrderMappingsRecurse(esPublishedView.ViewDefn.Mappings, orderedMappings, mapping, false);
                    }

                    // Mapped row processing mechanism using the settings embedded in the TM1 Method to drive the mapping. This supports multiple dimensions, attributes and measures.
                    ProcessMappings(rows, esView, esPublishedView.ViewDefn.Mappings, esPublishedView);
                }

            }


            return esView;
        }

        /// <summary>
        /// Resolves data for a Custom Destination Formula that is attempting to edit multiple TM1 Cube cells
        /// </summary>
        /// <param name="esMapping">Active mapping definition</param>
        /// <param name="esMappings">Full collection od mapping definitions</param>
        /// <param name="esView">Active View</param>
        /// <param name="row">Row of data from tabular source to pull data from</param>
        /// <returns>Computed value expression to return to the external service for update</returns>
        private static object ResolveDestFormula(ESMapping esMapping, List<ESMapping> esMappings, ESView esView, IDictionary<string, object> row)
        {
            object data = null;
            string destFormula = esMapping.DestFormula;

            // No formula, just return below
            if (string.IsNullOrEmpty(destFormula))
                return data;

            // Get the column nmaes referenced in the formula
            Regex regex = new Regex(@"(\${.*?\})", RegexOptions.IgnoreCase);

            var matches = regex.Matches(esMapping.DestFormula);

            foreach (Match match in matches)
            {
                // Reset per token so an unresolved token is left in the formula text unchanged.
                data = null;
                string colName = match.Result("$1");

                // Trim column name expression to just the column name so we can look it up in the destination collection
                string cleanColName = colName.Trim(new char[] { '$', '{', '}' });

                // Destination formula referenced a column that doesn't exist in the destination, can't reference hidden data from source so we have to get it from the common source to destination data
                if (!esMappings.Exists(x => x.ColumnName == cleanColName))
                {
                    // Find the matching column from the input collection by finding the formula that matches our destination formula
                    ESMapping esMappingSource = esMappings.FirstOrDefault(x => !string.IsNullOrEmpty(x.Formula) && x.Formula.Trim() == colName);

                    // Found a match, replace the column name with the source column name the row as the data source has
                    if (esMappingSource != null && row.ContainsKey(esMappingSource.ColumnName))
                    {
                        data = row[esMappingSource.ColumnName];
                    }
                }
                // It's a column in our output, so just copy it for replacement
                else
                {
                    if (row.ContainsKey(cleanColName))
                        data = row[cleanColName];
                }

                // If some data is found sanitize it so the formula can be parsed
                if (data != null)
                {
                    // Escape commas and quotes so the formula can be parsed
                    string dataString = data.ToString().Replace(",", "%2C").Replace("'", "%27");

                    // Replace substitutes every occurrence, so a token used twice is filled in on
                    // its first match.
                    destFormula = destFormula.Replace(colName, dataString);
                }
            }

            // Check if the formula contains functions like DateDiff or Mod and if so evaluate custom functions
            if (destFormula.Contains("(") && destFormula.Contains(")"))
            {
                ESWeb resolver = null;

                // Check if we have access to ESWeb in case we are using an external lookup function
                if (esView != null && esView.RefParent != null && esView.RefParent.GetType() == typeof(ESWeb))
                    resolver = (ESWeb)esView.RefParent;

                destFormula = SQLScalarFunctions.EvaluateColumn(destFormula, null, resolver, esMapping.DestFormula).ToString();
            }

            // Unsanitize the string prior to evaluation
            destFormula = destFormula.Replace("%2C", ",").Replace("%27", "'");


            // If the data type for the column is numeric evaluate the formula with an in-memory data table
            if (!string.IsNullOrEmpty(esMapping.DataType) && esMapping.DataType.ToLower() == "numeric")
            {
                try
                {
                    // Use an in-memory data table to evaluate the formula
                    DataTable dt = new DataTable();

                    // DataTable.Compute evaluates the text as a DataColumn expression. For example
                    // Qty 2 and Price 3.5 give "2*3.5".
                    var result = dt.Compute(destFormula, "");

                    if (result.GetType() == typeof(double))
                    {
                        // A NaN or infinite double is turned into an error, so such a result is
                        // never returned as a value.
                        if (double.IsNaN((double)result) || double.IsInfinity((double)result))
                            throw new Exception();
                    }

                    data = result;
                }
                catch (Exception exc)
                {
                    // The rethrow keeps only the inner message. The inner exception and its stack
                    // trace are not attached.
                    throw new Exception("Error occurred while converting value [" + destFormula + "] for column [" + esMapping.ColumnName + "] to numeric type. " + exc.Message);
                }
            }
            else
            {
                return destFormula;
            }

            return data;
         }

        /// <summary>
        /// Prefers the first row of the stored original view as the structure template. RowTemplate
        /// is used only when that view has no rows. The cast throws if the stored results are not
        /// an ESView.
        /// </summary>
        private static ESRow GetRowTemplate(ESPublishedView esPublishedView)
        {
            if (esPublishedView == null || esPublishedView.Results == null || esPublishedView.Results.Results == null)
                return null;

            ESView esOriginalViewStructure = (ESView)esPublishedView.Results.Results;
            ESRow esRowTemplate = null;

            if (esOriginalViewStructure.RowSet == null || esOriginalViewStructure.RowSet.Rows == null || esOriginalViewStructure.RowSet.Rows.Count == 0)
                esRowTemplate = esOriginalViewStructure.RowTemplate;
            else
                esRowTemplate = esOriginalViewStructure.RowSet.Rows[0];

            return esRowTemplate;
        }

        private static ESRow ProcessMappedRow(IDictionary<string, object> row, ESView esTargetView, ESView esOriginalViewStructure, ESRow rowTemplate, List<ESMapping> mappings, bool writebackMode)
        {
            ESRow esRow = new ESRow();
            esRow.RowDimensions = new List<ESRowDimension>();
            esRow.Columns = new List<ESColumn>();

            // The index is reused. It first holds the collection position, then the attribute
            // position.
            int index = -1;

            // Now process each mapping up to the row level
            foreach (ESMapping mapping in mappings)
            {
                string colOrPath;
                
                // In writeback mode the path comes from DestPath, otherwise from Formula. Both
                // modes skip non-editable mappings.
                if (writebackMode)
                    colOrPath = mapping.DestPath;
                else
                    colOrPath = mapping.Formula; ;

                // If the column does not have a source or destination path then don't process it
                if (string.IsNullOrEmpty(colOrPath))
                    continue;

                // Make sure we are allowed to edit the column if we are in writeback mode otherwise skip it
                if (!mapping.IsEditable)
                    continue;

                // Get the collump name by trimming off the special ending brackets eg #${colname}#
                colOrPath = colOrPath.Trim(new char[] { '$', '{', '}' });

                // Retrieve data for the mapped column
                object data = null;

                // If the database returns a column that doesn't exist in the output collection, don't process it as an error will be thrown
                if (row.ContainsKey(mapping.ColumnName))
                {
                    // Retrieve the data for the updated mapping
                    data = row[mapping.ColumnName];

                    if (!string.IsNullOrEmpty(mapping.DestFormula) & writebackMode)
                    {
                        data = ResolveDestFormula(mapping, mappings, esTargetView, row);
                    }

                    // Writing to a RowDim which will always have a formatted value row property, and don't write-back literals
                    if (mapping.DestPath.StartsWith(".RowDimensions["))
                    {
                        // Ok to update write-back data model
                        index = MiscUtils.GetCollectionIndex("RowDimensions", colOrPath);

                        if (index != -1 && rowTemplate != null && rowTemplate.RowDimensions != null && rowTemplate.RowDimensions.Count > index)
                        {
                            // Get t he dimension from the original TM1 structure so we know the dimension name
                            ESRowDimension esRowDimOriginal = rowTemplate.RowDimensions[index];

                            // Get the row dimension with the same name in the new view, if it doesn't exist create a new definition
                            ESRowDimension esRowDim = esRow.RowDimensions.FirstOrDefault(x => x.DimName == esRowDimOriginal.DimName);

                            if (esRowDim == null)
                            {
                                string val = data == null ? "" : data.ToString();

                                // Outside writeback mode the clone keeps the template's ID, Name
                                // and attribute values.
                                esRowDim = esRowDimOriginal.Clone();

                                esRow.RowDimensions.Add(esRowDim);

                                // If we are in wrieback mode don't copy over existing value from rule set block on TM1 View as
                                // we want to explicetly target empty member slots
                                if (writebackMode)
                                {
                                    esRowDim.ID = val;
                                    esRowDim.Name = val;
                                }

                                
                            }

                            // Writing to new/existing rowdim in row collection
                            if (writebackMode)
                            {
                                // The prefix is removed only when the bracket text is exactly the
                                // printed index, such as "[2]". Otherwise colExpression keeps the
                                // full path.
                                string colExpression = colOrPath.Replace(@".RowDimensions[" + index + @"].", "");

                                // Updating an attribute so find the proper attribute to apply the updated data to
                                if (colExpression.Contains(@"Attributes["))
                                {
                                    index = MiscUtils.GetCollectionIndex("Attributes", colOrPath);

                                    if (index != -1 && esRowDim.Attributes != null && index < esRowDim.Attributes.Count)
                                    {
                                        ESAttribute esRowDimAttrib = esRowDim.Attributes[index];

                                        // With path ".RowDimensions[2].Attributes[1].Value" and
                                        // attribute index 1, this leaves "Attributes[1].Value".
                                        // The next line reduces it to "Value".
                                        colExpression = colOrPath.Substring(colOrPath.IndexOf(@"Attributes[" + index + @"]."));
                                        colExpression = colExpression.Replace(@"Attributes[" + index + @"].", "");

                                        // Check for null attribute then set the mapped property
                                        if (!string.IsNullOrEmpty(colExpression))
                                        {
                                            if (data != null)
                                            {
                                                // Formatting runs only on non-null data. A null is
                                                // written through as null.
                                                data = MappingUtils.GetFormattedValue(data.ToString(), mapping.DataType, esRowDimAttrib.DataType == ESAttributeType.Numeric ? "numeric" : "string", mapping.OutputFormat, mapping.OutputFormatType, mapping.WritebackFormat, mapping.WritebackFormatType, mapping.ColumnName, true);
                                            }

                                            MiscUtils.SetObjectProperty(colExpression, esRowDimAttrib, data);
                                        }

                                        
                                    }
                                }
                                else
                                {
                                    // Just apply the updated data to the element
                                    MiscUtils.SetObjectProperty(colExpression, esRowDim, data);
                                }
                            }
                        }
                    }
                    else if (colOrPath.StartsWith(@".Columns["))
                    {
                        index = MiscUtils.GetCollectionIndex("Columns", colOrPath);

                        if (index != -1 && rowTemplate != null && rowTemplate.Columns != null && rowTemplate.Columns.Count > index)
                        {
                            // Get the columns from the original TM1 structure so we know the cube name
                            ESColumn esColOriginal = rowTemplate.Columns[index];

                            // Get the column with the same name in the new view, if it doesn't exist create a new definition
                            ESColumn esCol = esRow.Columns.FirstOrDefault(x => x.ID == esColOriginal.ID);

                            if (esCol == null)
                            {
                                esCol = esColOriginal.Clone();

                                esRow.Columns.Add(esCol);
                            }

                            // Writing to new/existing col in row collection
                            {
                                string colExpression = colOrPath.Replace(@".Columns[" + index + @"].", "");

                                // Updating an attribute so find the proper attribute to apply the updated data to
                                if (colExpression.Contains(@"Attributes["))
                                {
                                    index = MiscUtils.GetCollectionIndex("Attributes", colOrPath);

                                    if (index != -1 && esCol.Attributes != null && index < esCol.Attributes.Count)
                                    {
                                        ESAttribute esColAttrib = esCol.Attributes[index];

                                        colExpression = colOrPath.Substring(colOrPath.IndexOf(@"Attributes[" + index + @"]."));
                                        colExpression = colExpression.Replace(@"Attributes[" + index + @"].", "");

                                        // Check for null attribute then set the mapped property
                                        if (!string.IsNullOrEmpty(colExpression))
                                        {
                                            if (data != null)
                                            {
                                                data = MappingUtils.GetFormattedValue(data.ToString(), mapping.DataType, esColAttrib.DataType == ESAttributeType.Numeric ? "numeric" : "string", mapping.OutputFormat, mapping.OutputFormatType, mapping.WritebackFormat, mapping.WritebackFormatType, mapping.ColumnName, true);
                                            }

                                            MiscUtils.SetObjectProperty(colExpression, esColAttrib, data);
                                        }
                                    }
                                }
                                else
                                {
                                    // Apply new formatting?
                                    if (data != null)
                                    {
                                        data = MappingUtils.GetFormattedValue(data.ToString(), mapping.DataType, esColOriginal.SourceDataType == ESDataType.Numeric ? "numeric" : "string", mapping.OutputFormat, mapping.OutputFormatType, mapping.WritebackFormat, mapping.WritebackFormatType, mapping.ColumnName, true);
                                    }

                                    MiscUtils.SetObjectProperty(colExpression, esCol, data);
                                }
                            }
                        }
                    }
                    // Writing to a Title Dim
                    else if (colOrPath.StartsWith(@"TitleDimensions["))
                    {
                        index = MiscUtils.GetCollectionIndex("TitleDimensions", colOrPath);

                        if (index != -1 && esOriginalViewStructure.TitleDimensions != null && esOriginalViewStructure.TitleDimensions.Count > index)
                        {
                            // Get the titleDim from the original TM1 structure so we know the dimension name
                            ESDimension esTitleOriginal = esOriginalViewStructure.TitleDimensions[index];

                            // Get the titleDim with the same name in the new view, if it doesn't exist create a new definition
                            ESDimension esTitle = esTargetView.TitleDimensions.FirstOrDefault(x => x.DimName == esTitleOriginal.DimName);

                            if (esTitle == null)
                            {
                                esTitle = esTitleOriginal.Clone();

                                esTargetView.TitleDimensions.Add(esTitle);
                            }

                            // Writing to new/existing titleDim in ESView
                            {
                                string colExpression = colOrPath.Replace(@"TitleDimensions[" + index + @"].", "");

                                // Updating an attribute so find the proper attribute to apply the updated data to
                                if (colExpression.Contains(@"Attributes["))
                                {
                                    index = MiscUtils.GetCollectionIndex("Attributes", colOrPath);

                                    if (index != -1 && esTitle.Attributes != null && index < esTitle.Attributes.Count)
                                    {
                                        ESAttribute esTitleAttrib = esTitle.Attributes[index];

                                        colExpression = colOrPath.Substring(colOrPath.IndexOf(@"Attributes[" + index + @"]."));
                                        colExpression = colExpression.Replace(@"Attributes[" + index + @"].", "");

                                        // Check for null attribute then set the mapped property
                                        if (!string.IsNullOrEmpty(colExpression))
                                        {
                                            if (data != null)
                                            {
                                                data = MappingUtils.GetFormattedValue(data.ToString(), mapping.DataType, esTitleAttrib.DataType == ESAttributeType.Numeric ? "numeric" : "string", mapping.OutputFormat, mapping.OutputFormatType, mapping.WritebackFormat, mapping.WritebackFormatType, mapping.ColumnName, true);
                                            }

                                            MiscUtils.SetObjectProperty(colExpression, esTitleAttrib, data);
                                        }

                                        
                                    }
                                }
                                else
                                {
                                    // Just apply the updated data to the element
                                    MiscUtils.SetObjectProperty(colExpression, esTitle, data);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Just apply the updated data to the element
                        MiscUtils.SetObjectProperty(colOrPath, esTargetView, data);
                    }
                }
            }

            return esRow;
        }

        /// <summary>
        /// Many-to-Many, Many-to-One, One-to-Many mapped processing of tabular data
        /// </summary>
        /// <param name="rows">Updated data to be processed as IDictionary objects</param>
        /// <param name="esView">Newly created template ESView that receives the processed rows</param>
        /// <param name="mappings">Mapping definitions to apply to each row</param>
        /// <param name="esPublishedView">Published view holding the original view structure</param>
        private static void ProcessMappings(object[] rows, ESView esView, List<ESMapping> mappings, ESPublishedView esPublishedView = null)
        {
            // Missing prerequisites return without adding any rows, so the caller receives a view
            // with an empty RowSet and no error.
            if (esPublishedView == null || esPublishedView.Results == null || esPublishedView.Results.Results == null || esPublishedView.ViewDefn == null || mappings == null)
                return;

            ESView esOriginalViewStructure = (ESView)esPublishedView.Results.Results;
            // The template is resolved once and shared by every row. Clones are taken from it, so
            // it is never written to.
            ESRow esRowTemplate = GetRowTemplate(esPublishedView);

            // Now process each row apply the mappings
            foreach (IDictionary<string, object> row in rows)
            {
                if (row == null)
                    continue;

                ESRow esRow = new ESRow();
                esRow.RowDimensions = new List<ESRowDimension>();
                esRow.Columns = new List<ESColumn>();

                int index = -1;

                // Now process each mapping up to the row level
                foreach (ESMapping mapping in mappings)
                {
                    // Get the path to where the source column will go in the destination output
                    // For example:
                    //LogicalDay DestPath .RowDimensions[01:03].LogicalDay
                    //UnitName  DestPath    .RowDimensions[02:51].UnitName
                    //UnitActivity  DestPath.RowDimensions[06:25].UnitActivity
                    //Latitude  DestPath.Columns[1].Latitude
                    //Longitude DestPath.Columns[1].Longitude
                    //UnitsProduced DestPath.Columns[8].Value
                    string colOrPath = mapping.DestPath;

                    // If the column does not have a source or destination path then don't process it
                    if (string.IsNullOrEmpty(colOrPath))
                        continue;

                    // Make sure we are allowed to edit the column
                    if (!mapping.IsEditable)
                        continue;

                    // Get the collump name by trimming off the special ending brackets eg #${colname}#
                    colOrPath = colOrPath.Trim(new char[] { '$', '{', '}' });

                    // Retrieve data for the mapped column
                    object data = null;

                    // If the database returns a column that doesn't exist in the output collection, don't process it as an error will be thrown
                    if (row.ContainsKey(mapping.ColumnName))
                    {
                        // Retrieve the data for the updated mapping
                        data = row[mapping.ColumnName];

                        // Unlike ProcessMappedRow, the destination formula is applied whenever one
                        // is set.
                        if (!string.IsNullOrEmpty(mapping.DestFormula))
                        {
                            data = ResolveDestFormula(mapping, mappings, esView, row);
                        }

                        // Writing to a RowDim which will always have a formatted value row property, and don't write-back literals
                        if (mapping.DestPath.StartsWith(".RowDimensions["))
                        {
                            // Ok to update write-back data model
                            index = MiscUtils.GetCollectionIndex("RowDimensions", colOrPath);

                            if (index != -1 && esRowTemplate != null && esRowTemplate.RowDimensions != null && esRowTemplate.RowDimensions.Count > index)
                            {
                                // Get t he dimension from the original TM1 structure so we know the dimension name
                                ESRowDimension esRowDimOriginal = esRowTemplate.RowDimensions[index];

                                // Get the row dimension with the same name in the new view, if it doesn't exist create a new definition
                                ESRowDimension esRowDim = esRow.RowDimensions.FirstOrDefault(x => x.DimName == esRowDimOriginal.DimName);

                                if (esRowDim == null)
                                {
                                    string val = data == null ? "" : data.ToString();

                                    // The clone is emptied below so no template member or
                                    // attribute value carries into the new row, unlike the
                                    // non-writeback path of ProcessMappedRow.
                                    esRowDim = esRowDimOriginal.Clone();

                                    // Clear out the row value
                                    esRowDim.ID = "";
                                    // ID and Name are cleared so write-back targets an empty
                                    // member slot unless a mapping sets them.
                                    esRowDim.Name = "";

                                    if (esRowDim.Attributes != null)
                                    {
                                        foreach (var attrib in esRowDim.Attributes)
                                            attrib.Value = null;
                                    }

                                    esRow.RowDimensions.Add(esRowDim);
                                }

                                // Writing to new/existing rowdim in row collection
                                {
                                    string colExpression = colOrPath.Replace(@".RowDimensions[" + index + @"].", "");

                                    // Updating an attribute so find the proper attribute to apply the updated data to
                                    if (colExpression.Contains(@"Attributes["))
                                    {
                                        index = MiscUtils.GetCollectionIndex("Attributes", colOrPath);

                                        if (index != -1 && esRowDim.Attributes != null && index < esRowDim.Attributes.Count)
                                        {
                                            ESAttribute esRowDimAttrib = esRowDim.Attributes[index];

                                            colExpression = colOrPath.Substring(colOrPath.IndexOf(@"Attributes[" + index + @"]."));
                                            colExpression = colExpression.Replace(@"Attributes[" + index + @"].", "");

                                            // Check for null attribute then set the mapped property
                                            if (!string.IsNullOrEmpty(colExpression))
                                            {
                                                if (data != null)
                                                {
                                                    data = MappingUtils.GetFormattedValue(data.ToString(), mapping.DataType, esRowDimAttrib.DataType == ESAttributeType.Numeric ? "numeric" : "string", mapping.OutputFormat, mapping.OutputFormatType, mapping.WritebackFormat, mapping.WritebackFormatType, mapping.ColumnName, true);
                                                }

                                                MiscUtils.SetObjectProperty(colExpression, esRowDimAttrib, data);
                                            }
                                            
                                        }
                                    }
                                    else
                                    {
                                        // Just apply the updated data to the element
                                        MiscUtils.SetObjectProperty(colExpression, esRowDim, data);
                                    }
                                }
                            }
                        }
                        else if (colOrPath.StartsWith(@".Columns["))
                        {
                            index = MiscUtils.GetCollectionIndex("Columns", colOrPath);

                            if (index != -1 && esRowTemplate != null && esRowTemplate.Columns != null && esRowTemplate.Columns.Count > index)
                            {
                                // Get the columns from the original TM1 structure so we know the cube name
                                ESColumn esColOriginal = esRowTemplate.Columns[index];

                                // Get the column with the same name in the new view, if it doesn't exist create a new definition
                                ESColumn esCol = esRow.Columns.FirstOrDefault(x => x.ID == esColOriginal.ID && x.ID != null);

                                if (esCol == null)
                                {
                                    esCol = esColOriginal.Clone();

                                    // Setting value type to match expected target
                                    if (esCol.SourceDataType == ESDataType.Other && esCol.DataType != FormattedType.other)
                                    {
                                        if (esCol.DataType == FormattedType.numeric)
                                            esCol.SourceDataType = ESDataType.Numeric;
                                        else if (esCol.DataType == FormattedType.text)
                                            esCol.SourceDataType = ESDataType.String;
                                    }

                                    // Clear out values, just keep the structure
                                    esCol.Value = null;
                                    // Only structure is kept. Values and attribute values come
                                    // solely from the mappings.
                                    esCol.FormattedValue = "";

                                    if (esCol.Attributes != null)
                                    {
                                        foreach (var attrib in esCol.Attributes)
                                            attrib.Value = null;
                                    }

                                    esRow.Columns.Add(esCol);
                                }

                                // Writing to new/existing col in row collection
                                {
                                    string colExpression = colOrPath.Replace(@".Columns[" + index + @"].", "");

                                    // Updating an attribute so find the proper attribute to apply the updated data to
                                    if (colExpression.Contains(@"Attributes["))
                                    {
                                        index = MiscUtils.GetCollectionIndex("Attributes", colOrPath);

                                        if (index != -1 && esCol.Attributes != null && index < esCol.Attributes.Count)
                                        {
                                            ESAttribute esColAttrib = esCol.Attributes[index];

                                            colExpression = colOrPath.Substring(colOrPath.IndexOf(@"Attributes[" + index + @"]."));
                                            colExpression = colExpression.Replace(@"Attributes[" + index + @"].", "");

                                            // Check for null attribute then set the mapped property
                                            if (!string.IsNullOrEmpty(colExpression))
                                            {
                                                if (data != null)
                                                {
                                                    data = MappingUtils.GetFormattedValue(data.ToString(), mapping.DataType, esColAttrib.DataType == ESAttributeType.Numeric ? "numeric" : "string", mapping.OutputFormat, mapping.OutputFormatType, mapping.WritebackFormat, mapping.WritebackFormatType, mapping.ColumnName, true);
                                                }

                                                MiscUtils.SetObjectProperty(colExpression, esColAttrib, data);
                                            }
                                            
                                        }
                                    }
                                    else
                                    {
                                        // Apply new formatting?
                                        if (data != null)
                                        {
                                            // The formatting target type comes from the template's
                                            // formatted DataType, not its SourceDataType.
                                            data = MappingUtils.GetFormattedValue(data.ToString(), mapping.DataType, esColOriginal.DataType == FormattedType.numeric ? "numeric" : "string", mapping.OutputFormat, mapping.OutputFormatType, mapping.WritebackFormat, mapping.WritebackFormatType, mapping.ColumnName, true);
                                        }

                                        MiscUtils.SetObjectProperty(colExpression, esCol, data);
                                    }
                                }
                            }
                        }
                        // Writing to a Title Dim
                        else if (colOrPath.StartsWith(@"TitleDimensions["))
                        {
                            index = MiscUtils.GetCollectionIndex("TitleDimensions", colOrPath);

                            if (index != -1 && esOriginalViewStructure.TitleDimensions != null && esOriginalViewStructure.TitleDimensions.Count > index)
                            {
                                // Get the titleDim from the original TM1 structure so we know the dimension name
                                ESDimension esTitleOriginal = esOriginalViewStructure.TitleDimensions[index];

                                // Get the titleDim with the same name in the new view, if it doesn't exist create a new definition
                                ESDimension esTitle = esView.TitleDimensions.FirstOrDefault(x => x.DimName == esTitleOriginal.DimName);

                                if (esTitle == null)
                                {
                                    esTitle = esTitleOriginal.Clone();

                                    esView.TitleDimensions.Add(esTitle);
                                }

                                // Writing to new/existing titleDim in ESView
                                {
                                    string colExpression = colOrPath.Replace(@"TitleDimensions[" + index + @"].", "");

                                    // Updating an attribute so find the proper attribute to apply the updated data to
                                    if (colExpression.Contains(@"Attributes["))
                                    {
                                        index = MiscUtils.GetCollectionIndex("Attributes", colOrPath);

                                        if (index != -1 && esTitle.Attributes != null && index < esTitle.Attributes.Count)
                                        {
                                            ESAttribute esTitleAttrib = esTitle.Attributes[index];

                                            colExpression = colOrPath.Substring(colOrPath.IndexOf(@"Attributes[" + index + @"]."));
                                            colExpression = colExpression.Replace(@"Attributes[" + index + @"].", "");

                                            // Check for null attribute then set the mapped property
                                            if (!string.IsNullOrEmpty(colExpression))
                                            {
                                                if (data != null)
                                                {
                                                    data = MappingUtils.GetFormattedValue(data.ToString(), mapping.DataType, esTitleAttrib.DataType == ESAttributeType.Numeric ? "numeric" : "string", mapping.OutputFormat, mapping.OutputFormatType, mapping.WritebackFormat, mapping.WritebackFormatType, mapping.ColumnName, true);
                                                }

                                                MiscUtils.SetObjectProperty(colExpression, esTitleAttrib, data);
                                            }
                                            
                                        }
                                    }
                                    else
                                    {
                                        // Just apply the updated data to the element
                                        MiscUtils.SetObjectProperty(colExpression, esTitle, data);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Just apply the updated data to the element
                            MiscUtils.SetObjectProperty(colOrPath, esView, data);
                        }
                    }
                }

                // The row is added even if no mapping filled it, so row count always equals the
                // number of non-null input rows.
                esView.RowSet.Rows.Add(esRow);

                esView.RowSet.RowCount++;
            }
        }
    }
}
