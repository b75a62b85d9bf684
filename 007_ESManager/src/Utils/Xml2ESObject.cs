/*
 * Turns XML into ESObjects model objects: view definitions, dimension and subset definitions,
 * dimensions, columns and whole views. XmlToESViewDefn reads the Titles, Columns and Rows
 * sections, passes each child to XmlToDimensionDefn, and then copies attributes from the root
 * element onto the definition. XmlToESView finds a Results node and either deserializes it in one
 * step or walks a flattened layout. In the flattened layout, XmlToDimension and XmlToColumn build
 * each row's cells, and the view definition supplies the column dimension names for the column
 * attribute list. All members are static and share no state. Only the flattened path depends on a
 * view definition built beforehand, such as one returned by XmlToESViewDefn.
 */
using RenneNia;
using ESObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace ESManager.Utils
{
    public class Xml2ESObject
    {
        /// <summary>
        /// Both zero-suppression flags start as true, so they stay true unless Columns or Rows
        /// carries a SuppressZeros value that parses. placeAttributesOnRows only reaches column
        /// dimensions, because titles and rows use the overload that passes true.
        /// </summary>
        public static ESObjects.ESViewDefn XmlToESViewDefn(System.Xml.XmlDocument xmlViewDefn, bool placeAttributesOnRows)
        {
            XmlAttribute attribute = null;
            ESViewDefn @object = new ESViewDefn();
            @object.SuppressZerosOnColumns = true;
            @object.SuppressZerosOnRows = true;
            // GetElementsByTagName searches all descendants, not only direct children, and takes
            // the first match. When nothing matches, the [0] indexer yields null, so a missing
            // section is skipped instead of failing.
            XmlNode xmlNode1 = xmlViewDefn.DocumentElement.GetElementsByTagName("Titles")[0];
            if (xmlNode1 != null)
            {
                // Each child node becomes one title dimension, in document order.
                foreach (XmlNode childNode in xmlNode1)
                {
                    ESTitleDefn esTitleDefn = new ESTitleDefn(Xml2ESObject.XmlToDimensionDefn(childNode));
                    @object.TitleDims.Add(esTitleDefn);
                }
            }
            bool result;
            XmlNode xmlNode2 = xmlViewDefn.DocumentElement.GetElementsByTagName("Columns")[0];
            if (xmlNode2 != null)
            {
                attribute = (XmlAttribute)xmlNode2.Attributes.GetNamedItem("UseLabels");
                // The single result variable is shared by every flag below, but a flag is assigned
                // only when TryParse succeeds. An absent or unparsable value leaves the previous
                // setting unchanged.
                if (attribute != null && bool.TryParse(attribute.Value.ToLower(), out result))
                    @object.UseLabels = result;
                attribute = (XmlAttribute)xmlNode2.Attributes.GetNamedItem("SuppressZeros");
                if (attribute != null && bool.TryParse(attribute.Value.ToLower(), out result))
                    @object.SuppressZerosOnColumns = result;
                // After the attributes listed in the element's Attributes value, each column
                // dimension gets Name and ID appended with OnRows false. For example,
                // Attributes="Code;Desc" gives Code, Desc, Name, ID, in that order.
                foreach (XmlNode childNode in xmlNode2)
                {
                    ESColumnDefn esColumnDefn = new ESColumnDefn(Xml2ESObject.XmlToDimensionDefn(childNode, placeAttributesOnRows));
                    ESAttributeDefn esAttributeDefn1 = new ESAttributeDefn();
                    esAttributeDefn1.Name = "Name";
                    esAttributeDefn1.OnRows = false;
                    esColumnDefn.Attributes.Add(esAttributeDefn1);
                    ESAttributeDefn esAttributeDefn2 = new ESAttributeDefn();
                    esAttributeDefn2.Name = "ID";
                    esAttributeDefn2.OnRows = false;
                    esColumnDefn.Attributes.Add(esAttributeDefn2);
                    @object.ColumnDims.Add(esColumnDefn);
                }
            }
            XmlNode xmlNode3 = xmlViewDefn.DocumentElement.GetElementsByTagName("Rows")[0];
            if (xmlNode3 != null)
            {
                attribute = (XmlAttribute)xmlNode3.Attributes.GetNamedItem("SuppressZeros");
                if (attribute != null && bool.TryParse(attribute.Value.ToLower(), out result))
                    @object.SuppressZerosOnRows = result;
                foreach (XmlNode childNode in xmlNode3)
                {
                    ESRowDefn esRowDefn = new ESRowDefn(Xml2ESObject.XmlToDimensionDefn(childNode));
                    // Row dimensions get an empty attribute list, which discards anything
                    // XmlToDimensionDefn built from an Attributes value.
                    esRowDefn.Attributes = new List<ESAttributeDefn>();
                    @object.RowDims.Add(esRowDefn);
                }
            }
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("CubeName");
            if (attribute != null)
                @object.CubeName = attribute.Value;
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("ViewName");
            if (attribute != null)
                @object.ViewName = attribute.Value;
            // The root attribute RecordLimit maps to RowLimit. A value of "500" sets 500, and a
            // non-integer leaves RowLimit as ESViewDefn initialised it.
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("RecordLimit");
            if (attribute != null)
            {
                int result1 = 0;
                if (int.TryParse(attribute.Value, out result1))
                    @object.RowLimit = result1;
            }
            // The root flags are parsed without lowering the case, and bool.TryParse accepts
            // "true" and "True" alike. Missing or invalid values keep the defaults of ESViewDefn.
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("WriteUpdatesOnly");
            if (attribute != null && bool.TryParse(attribute.Value, out result))
                @object.WriteUpdatesOnly = result;
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("EnableSandboxes");
            if (attribute != null && bool.TryParse(attribute.Value, out result))
                @object.EnableSandboxes = result;
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("SpreadConsolidations");
            if (attribute != null && bool.TryParse(attribute.Value, out result))
                @object.SpreadConsolidations = result;
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("SkipZeros");
            if (attribute != null && bool.TryParse(attribute.Value, out result))
                @object.SkipZeros = result;
            // ExtractViewColumnDim is copied as a raw string, with no validation.
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("ExtractViewColumnDim");
            if (attribute != null)
                @object.ExtractViewColumnDim = attribute.Value;
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("DrillToDetail");
            if (attribute != null && bool.TryParse(attribute.Value, out result))
                @object.DrillToDetail = result;
            attribute = (XmlAttribute)xmlViewDefn.DocumentElement.Attributes.GetNamedItem("SkipRuleValues");
            if (attribute != null && bool.TryParse(attribute.Value, out result))
                @object.SkipRuleValues = result;
            attribute = (XmlAttribute)
              xmlViewDefn.DocumentElement.Attributes.GetNamedItem("SkipConsolidatedValues");
            if (attribute != null && bool.TryParse(attribute.Value, out result))
                @object.SkipConsolidatedValues = result;
            return @object;
        }

        /// <summary>
        /// Treats the dimension's attributes as row attributes by default.
        /// </summary>
        public static ESObjects.ESDimensionDefn XmlToDimensionDefn(System.Xml.XmlNode xmlNode)
        {
            return Xml2ESObject.XmlToDimensionDefn(xmlNode, true);
        }

        /// <summary>
        /// Deserializes the whole element into an ESDimensionDefn, then rebuilds two pieces by
        /// hand: the attribute list from the semicolon-separated Attributes value, and the member
        /// list from the element's text.
        /// </summary>
        public static ESObjects.ESDimensionDefn XmlToDimensionDefn(System.Xml.XmlNode xmlNode, bool placeAttributesOnRows)
        {
            ESAttributeDefn esAttributeDefn = null;
            ESDimensionDefn objectInstance = new ESDimensionDefn();
            StringReader input = new StringReader(xmlNode.OuterXml);
            // The serializer comes from XmlSerializerCache, keyed by the type and the element's
            // local name. This lets differently named elements map onto the same class.
            XmlSerializer xmlSerializer = XmlSerializerCache.Get(typeof (ESDimensionDefn), xmlNode.LocalName);
            XmlTextReader xmlReader = new XmlTextReader(input);
            objectInstance = (ESDimensionDefn)xmlSerializer.Deserialize(xmlReader);
            // Replacing the list drops any attributes the deserializer produced, so the semicolon
            // list below is the only source.
            objectInstance.Attributes = new List<ESObjects.ESAttributeDefn>();
            XmlAttribute xmlAttribute = XMLUtils.XmlGetAttribute(xmlNode, "Attributes");
            if (xmlAttribute != null)
            {
                // Splitting keeps empty entries, so "A;;B" yields three attributes, the middle one
                // with an empty name. All three share the same OnRows value.
                foreach (string str in xmlAttribute.Value.Split(';'))
                {
                    esAttributeDefn = new ESAttributeDefn();
                    esAttributeDefn.Name = str;
                    esAttributeDefn.OnRows = placeAttributesOnRows;
                    objectInstance.Attributes.Add(esAttributeDefn);
                }
            }
            // InnerText joins the text of all descendants, so text inside nested elements also
            // becomes members. For example, "Jan;Feb;Mar" gives three members. With no text,
            // Members keeps whatever deserialization set.
            if (!string.IsNullOrEmpty(xmlNode.InnerText))
                objectInstance.Members = new ESDimensionMemberList(
                    xmlNode.InnerText.Split(';').ToList<string>());
            return objectInstance;
        }

        /// <summary>
        /// Applies each XML attribute by name to the matching ESDimension property through
        /// MiscUtils.SetObjectProperty. Every attribute except DimName (compared
        /// case-insensitively) is also recorded as a string-typed ESAttribute. For example,
        /// DimName="Period" Name="Jan" sets both properties, but the Attributes list holds only
        /// Name.
        /// </summary>
        public static ESObjects.ESDimension XmlToDimension(System.Xml.XmlNode xmlNode)
        {
            ESDimension objectInstance = new ESDimension();
            List<ESAttribute> esAttributeList = new List<ESAttribute>();
            foreach (XmlAttribute attribute in xmlNode.Attributes)
            {
                MiscUtils.SetObjectProperty(attribute.LocalName, objectInstance, attribute.Value);
                if (attribute.LocalName.ToLower() != "dimname")
                {
                    ESAttribute esAttribute = new ESAttribute();
                    esAttribute.Name = attribute.LocalName;
                    esAttribute.Value = attribute.Value;
                    esAttribute.DataType = new ESAttributeType?(ESAttributeType.STRING);
                    esAttributeList.Add(esAttribute);
                }
            }
            objectInstance.Attributes = esAttributeList;
            return objectInstance;
        }

        /// <summary>
        /// When columnAttributesNode is given, properties come from its child element with the same
        /// local name, and the Attributes list stays empty. Without it, properties come from the
        /// cell element itself and are also listed as string attributes.
        /// </summary>
        public static ESObjects.ESColumn XmlToColumn(
          XmlNode xmlNode,
          XmlNode columnAttributesNode,
          ESViewDefn viewDefn)
        {
            ESColumn objectInstance = new ESColumn();
            List<ESAttribute> esAttributeList = new List<ESAttribute>();
            XmlNode xmlNode1 = xmlNode;
            if (columnAttributesNode != null)
            {
                xmlNode1 = columnAttributesNode.SelectSingleNode(xmlNode.LocalName);
            }
            foreach (XmlAttribute attribute in xmlNode1.Attributes)
            {
                MiscUtils.SetObjectProperty(attribute.LocalName, objectInstance, attribute.Value);
                if (columnAttributesNode == null)
                {
                    ESAttribute esAttribute = new ESAttribute();
                    esAttribute.Name = attribute.LocalName;
                    esAttribute.Value = attribute.Value;
                    esAttribute.DataType = new ESAttributeType?(ESAttributeType.STRING);
                    esAttributeList.Add(esAttribute);
                }
            }
            objectInstance.Attributes = esAttributeList;
            // For example, <C1 NumericValue="1234.5">1,234.50</C1> gives Value "1234.5",
            // SourceDataType NUMERIC and FormattedValue "1,234.50". Without NumericValue, Value
            // and FormattedValue are both the element's text.
            XmlAttribute xmlAttribute = XMLUtils.XmlGetAttribute(xmlNode, "NumericValue");
            if (xmlAttribute != null)
            {
                objectInstance.Value = xmlAttribute.Value;
                objectInstance.SourceDataType = ESDataType.NUMERIC;
            }
            else
                objectInstance.Value = xmlNode.InnerText;
            objectInstance.FormattedValue = xmlNode.InnerText;
            // This fallback runs only when the property copy above left ID empty, and it looks up
            // the matching ColumnAttributes child again for its ID.
            if (string.IsNullOrEmpty(objectInstance.ID) && columnAttributesNode != null)
            {
                XmlNode selectSingleNode = columnAttributesNode.SelectSingleNode(xmlNode.LocalName);
                if (selectSingleNode != null)
                {
                    XmlAttribute attribute = XMLUtils.XmlGetAttribute(selectSingleNode, "ID");
                    if (attribute != null)
                        objectInstance.ID = attribute.Value;
                }
            }
            // A column without an ID cannot be used, so parsing stops here. The message names the
            // view, or the method name when the view name is empty.
            if (string.IsNullOrEmpty(objectInstance.ID))
                throw new Exception("Required value ID not found for column node '" + xmlNode.LocalName 
                    + ". View name: " + (string.IsNullOrEmpty(viewDefn.ViewName) 
                    ? viewDefn.MethodName 
                    : viewDefn.ViewName) + ". Cube name: " + viewDefn.CubeName + ".");
            return objectInstance;
        }

        /// <summary>
        /// Uses the same cached-serializer path as XmlToDimensionDefn, with no post-processing of
        /// the result.
        /// </summary>
        public static ESObjects.ESSubsetDefn XmlToSubsetDefn(System.Xml.XmlNode xmlNode)
        {
            StringReader input = new StringReader(xmlNode.OuterXml);
            XmlSerializer xmlSerializer = XmlSerializerCache.Get(typeof (ESSubsetDefn), xmlNode.LocalName);
            XmlTextReader xmlReader = new XmlTextReader(input);
            return (ESObjects.ESSubsetDefn)xmlSerializer.Deserialize(xmlReader);
        }

        public static ESObjects.ESView XmlToESView(XmlNode documentElement, ESViewDefn esViewDefn, 
          bool isFlattened)
        {
            // When no Results node is found, this throws. The non-flattened path ignores
            // esViewDefn entirely.
            XmlNode resultsNode = XMLUtils.FindChildRecursive(documentElement, "Results");
            if (resultsNode == null)
                throw new Exception("Unable to locate 'Results' node.");
            return isFlattened ? FlattenedXmlView2Object(resultsNode, esViewDefn) : XmlView2Object(resultsNode);
        }

        /// <summary>
        /// Builds the view in three passes over Results: its own attributes, then the title
        /// dimensions and rows, then the column attribute list. The last pass depends on the
        /// ColumnDims order in esViewDefn.
        /// </summary>
        private static ESObjects.ESView FlattenedXmlView2Object(XmlNode resultsNode, 
          ESViewDefn esViewDefn)
        {
            XmlNode xmlNode = null;
            ESView esView = new ESView();
            foreach (XmlAttribute attribute in resultsNode.Attributes)
            {
                // Attributes are matched to public instance properties of ESView, ignoring case,
                // and converted with Converter.FromString. Attributes that name no property are
                // ignored.
                PropertyInfo property = esView.GetType().GetProperty(attribute.LocalName, 
                    BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                if (property != null)
                {
                    object obj = Converter.FromString(property.PropertyType, attribute.Value);
                    property.SetValue(esView, obj, null);
                }
            }
            // The optional ColumnAttributes node holds per-column metadata shared by every row.
            // When it is present, cells read their properties from it instead of from themselves.
            XmlNode xmlNode1 = resultsNode.SelectSingleNode("ColumnAttributes");
            esView.TitleDimensions = new List<ESDimension>();
            // Only direct children of Results that carry a DimName attribute count as title
            // dimensions.
            foreach (XmlNode selectNode in resultsNode.SelectNodes("*[(@DimName)]"))
                esView.TitleDimensions.Add(Xml2ESObject.XmlToDimension(selectNode));
            XmlNode node = resultsNode.SelectSingleNode("RowSet");
            if (node != null)
            {
                esView.RowTemplate = new ESRow();
                esView.RowSet = new ESRowSet();
                esView.RowSet.Rows = new List<ESRow>();
                XmlAttribute xmlAttribute = XMLUtils.XmlGetAttribute(node, "ColDims");
                if (xmlAttribute != null)
                    esView.RowSet.ColDims = xmlAttribute.Value;
                // Each Rows element becomes one ESRow. The first one is remembered so it can stand
                // in for ColumnAttributes later. Children with DimName become row dimensions, and
                // all other children become columns.
                foreach (XmlNode selectNode in node.SelectNodes("Rows"))
                {
                    if (xmlNode == null)
                        xmlNode = selectNode;
                    ESRow esRow = new ESRow();
                    foreach (XmlNode xmlNode2 in selectNode.SelectNodes("*"))
                    {
                        if (XMLUtils.XmlGetAttribute(xmlNode2, "DimName") != null)
                        {
                            ESRowDimension esRowDimension = new ESRowDimension(Xml2ESObject.XmlToDimension(xmlNode2));
                            // When there is no ColumnAttributes node, each row dimension gets an
                            // extra attribute named DimName with no value. XmlToDimension leaves
                            // DimName out of its own list.
                            if (xmlNode1 == null)
                                ((ESDimension)esRowDimension).Attributes.Add(new ESAttribute()
                                {
                                    Name = "DimName"
                                });
                            esRow.RowDimensions.Add(esRowDimension);
                        }
                        else
                            esRow.Columns.Add(Xml2ESObject.XmlToColumn(xmlNode2, xmlNode1, esViewDefn));
                    }
                    esView.RowSet.Rows.Add(esRow);
                    ++esView.RowSet.RowCount;
                }
            }
            // The flattened format must contain at least one row, because the row template and the
            // fallback column metadata both come from the rows.
            if (esView.RowSet == null || esView.RowSet.Rows.Count == 0)
                throw new Exception("Unable to import the structure for view ["
                    + esViewDefn.ViewName + "], cube [" + esViewDefn.CubeName
                    + "]. Please make sure the valid structure for the view is present.");
            // The first parsed row replaces the empty template created when the RowSet was found.
            esView.RowTemplate = esView.RowSet.Rows[0];
            esView.ColumnAttributes = new List<ESColumnAttribute>();
            // Without ColumnAttributes, the first Rows element describes the columns instead.
            if (xmlNode1 == null)
                xmlNode1 = xmlNode;
            if (xmlNode1 != null)
            {
                // Only children without DimName describe columns, and each must carry a non-empty
                // ID. Each XML attribute of such a child yields one ESColumnAttribute whose
                // ColumnName joins the element name and the attribute name. For example, element
                // C1 with attribute Name gives "C1Name".
                foreach (XmlNode selectNode in xmlNode1.SelectNodes("*"))
                {
                    ESColumnAttribute esColumnAttribute = null;
                    XmlAttribute xmlAttribute = XMLUtils.XmlGetAttribute(selectNode, "DimName");
                    if (xmlAttribute == null)
                    {
                        string str = "";
                        XmlAttribute xmlAttribute1 = XMLUtils.XmlGetAttribute(selectNode, "ID");
                        if (xmlAttribute1 != null)
                            str = xmlAttribute1.Value;
                        if (string.IsNullOrEmpty(str))
                            throw new Exception("Error occured while processing view [" 
                                + esViewDefn.ViewName + "]. Element ID of a column is unknown.");
                        foreach (XmlAttribute attribute in selectNode.Attributes)
                        {
                            string str1 = attribute.LocalName;
                            esColumnAttribute = new ESColumnAttribute();
                            esColumnAttribute.Value = attribute.Value;
                            esColumnAttribute.Name = str1;
                            esColumnAttribute.ColumnName = selectNode.LocalName + str1;
                            // An ID containing '|' spans several column dimensions, one ID part
                            // per ColumnDims position. The attribute value is split on '_' when
                            // the attribute is Name (case-insensitive), and on '|' otherwise.
                            if (str.Contains("|"))
                            {
                                char ch = '|';
                                if (str1.ToLower() == "name")
                                    ch = '_';
                                string[] strArray1 = str.Split('|');
                                if (attribute.Value.Contains<char>(ch))
                                {
                                    string[] strArray2 = attribute.Value.Split(ch);
                                    // The value parts are only counted and never stored. For
                                    // example, ID "2023|Actual" with Name "2023_Actual" gives two
                                    // dimensions, pairing ColumnDims[0] with "2023" and
                                    // ColumnDims[1] with "Actual". When the counts differ, no
                                    // dimensions are added.
                                    if (strArray1.Count<string>() == strArray2.Count<string>())
                                        for (int index = 0; index < strArray1.Count<string>(); ++index)
                                        {
                                            ESColumnAttributeDimension attributeDimension = new ESColumnAttributeDimension();
                                            attributeDimension.DimName = esViewDefn.ColumnDims[index].Name;
                                            attributeDimension.ID = strArray1[index];
                                            esColumnAttribute.Dimensions.Add(attributeDimension);
                                        }
                                }
                                else
                                {
                                    // When the value has no separator, only the first column
                                    // dimension that has an attribute whose cleaned name equals
                                    // the XML attribute name (ignoring case) is linked. It is
                                    // paired with the ID part at the same index.
                                    for (int index = 0; index < esViewDefn.ColumnDims.Count; ++index)
                                    {
                                        ESColumnDefn columnDim = esViewDefn.ColumnDims[index];
                                        if (columnDim.Attributes.Exists(x => TextUtils.CleanName(x.Name).ToLower() == str1.ToLower()))
                                        {
                                            ESColumnAttributeDimension attributeDimension = new ESColumnAttributeDimension();
                                            attributeDimension.DimName = columnDim.Name;
                                            attributeDimension.ID = strArray1[index];
                                            esColumnAttribute.Dimensions.Add(attributeDimension);
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A plain ID is always linked to the first column dimension, so
                                // the view definition needs at least one column dimension here.
                                ESColumnAttributeDimension attributeDimension = new ESColumnAttributeDimension();
                                attributeDimension.DimName = esViewDefn.ColumnDims[0].Name;
                                attributeDimension.ID = str;
                                esColumnAttribute.Dimensions.Add(attributeDimension);
                            }
                            // The attribute is added even when no dimensions were linked to it.
                            esView.ColumnAttributes.Add(esColumnAttribute);
                        }
                    }
                }
            }
            return esView;
        }

        /// <summary>
        /// Reads the whole Results element with a DataContractSerializer. Passing false for
        /// verifyObjectName skips the check that the root element name matches ESView's contract
        /// name.
        /// </summary>
        private static ESObjects.ESView XmlView2Object(XmlNode resultsNode)
        {
            return (ESView)new System.Runtime.Serialization.DataContractSerializer(typeof(ESView))
                .ReadObject(XmlReader.Create(new StringReader(resultsNode.OuterXml)), false);
        }
    }
}
