/*
 * Builds a new TM1 process from an ESProcessDefn, either by passing the definition to the OData
 * client or by assembling it through native API calls. The native path runs in a fixed order. It
 * rejects an existing name and creates an empty process. It then sets data-source properties,
 * column variables with their UI data, parameters and the four procedure texts. Finally it runs a
 * compile check and registers the process with the server. Handles made with valuePool live until
 * the finally block destroys the pool, and each failure is routed to errorInfo, to errorList, or
 * thrown, in that order of preference.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using RenneNia;
using System.Windows.Forms;

using ESObjects;


namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region Process
        /// <summary>
        /// Creates a TM1 Process object based on process definition.
        /// </summary>
        /// <param name="processName">The name of the newly created TM1 Process object.</param>
        /// <param name="processDefn">The process definition of the newly created TM1 Process object.</param>
        /// <param name="saveIfInvalid">If it is TRUE and process has compile errors, the process will be saved and the error message will be thrown by an exception. If it is FALSE and process has compile errors, an exception will be thrown and the process will not be saved.</param>
        /// <param name="errorList">An array list of Error object to contain the error messages from this method.</param>
        /// <param name="errorInfo">An Error object to contain the error message from this method.</param>
        protected void TM1ProcessCreateByDefn(string processName, ESObjects.ESProcessDefn processDefn, bool saveIfInvalid, ref RenneNia.ErrorList errorList, ref RenneNia.Error errorInfo)
        {
            // With OData enabled, the definition goes straight to _oDataNet and the method
            // returns. On that path processName, saveIfInvalid, errorList and errorInfo are not
            // used. No value pool is created, and the try/finally below is never entered.
            if (this._use_OData)
            {
                _oDataNet.TM1ProcessCreateByDefn(processDefn);
                return;
            }

            // The pool is created before the try so that the finally block can destroy it on every
            // exit. Any value handle built from it must not be used after TM1ValPoolDestroy runs.
            IntPtr valuePool = TM1ValPoolCreate();
            try
            {
                // Check if a process with the same name already exists, and return an error if so. ///////
                IntPtr existingProcessesList = TM1ObjectListHandleByNameGet(valuePool, hServer, TM1ServerProcesses(), processName);
                // Only a non-zero handle that is not an error handle counts as a found process. An
                // IntPtr.Zero or error result is taken as "no process by that name", and creation
                // goes on.
                if (existingProcessesList != IntPtr.Zero && TM1IsError(existingProcessesList) == false)
                {
                    string errMsg = "Unable to create process [" + processName + "]. A process with the specified name already exists.";
                    // This three-way routing repeats for every failure. A non-null errorInfo is
                    // replaced by a new Error and the method returns. Otherwise a non-null
                    // errorList gets the Error appended and the method returns. Only when both are
                    // null is an exception thrown. Because errorInfo is passed by ref, the caller
                    // sees the new object only if it passed a non-null one in.
                    if (errorInfo != null)
                    {
                        errorInfo = new Error("", errMsg);
                        return;
                    }
                    else if (errorList != null)
                    {
                        errorList.List.Add(new Error("", errMsg));
                        return;
                    }
                    else
                    {
                        throw new Exception(errMsg);
                    }
                }
                // Check if a process with the same name already exists, and return an error if so. ///////

                bool b_PositionType = false;
                // These locals are filled by the data-source switch and read after it.
                // b_PositionType decides whether byte ranges are built and sent.
                // b_IsViewDatasource, together with cube_name and view_name, drives the view check
                // that follows the switch.
                bool b_IsViewDatasource = false;
                string cube_name = "";
                string view_name = "";
                // The process object is only configured here; it is attached to the server by
                // TM1ObjectRegister near the end. The check below treats both IntPtr.Zero and an
                // error handle as failure.
                IntPtr processObject = _dllTM1ProcessCreateEmpty(valuePool, this.hServer, TM1ValString(processName));
                if (processObject == IntPtr.Zero || TM1IsError(processObject) == true)
                {
                    string errMsg = "Unable to create process [" + processName + "].";
                    if (errorInfo != null)
                    {
                        errorInfo = new Error("", errMsg);
                        return;
                    }
                    else if (errorList != null)
                    {
                        errorList.List.Add(new Error("", errMsg));
                        return;
                    }
                    else
                    {
                        throw new Exception(errMsg);
                    }
                }

                //Data Source attributes
                if (processDefn.Datasource != null)
                {
                    // Each case first sets the data-source type string, then sets only the
                    // properties it uses. Optional text fields that are null or empty are skipped
                    // rather than sent as empty values. Any type not listed falls to the default
                    // case and is sent as "NULL".
                    switch (processDefn.Datasource.Type)
                    {
                        case ESProcessDatasourceType.ODBC:
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("ODBC"));
                            if (!string.IsNullOrEmpty(processDefn.Datasource.DSN))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForClient(), TM1ValString(processDefn.Datasource.DSN));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Query))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceQuery(), TM1ValString(processDefn.Datasource.Query));
                            }
                            // The Unicode flag is sent as an index value, 1 for true and 0
                            // otherwise.
                            int uni = processDefn.Datasource.Unicode == true ? 1 : 0;
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessODBCInterfaceUsesUnicode(), TM1ValIndex(valuePool, uni));

                            if (!string.IsNullOrEmpty(processDefn.Datasource.Username))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceUserName(), TM1ValString(processDefn.Datasource.Username));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Password))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourcePassword(), TM1ValString(processDefn.Datasource.Password));
                            }
                            // For ODBC the delimiter defaults to a comma. A delimiter is turned
                            // into a real tab only when it is exactly the two-character text \t.
                            // So \t becomes a tab, but ;\t is sent unchanged, unlike the other
                            // cases, which replace every occurrence.
                            string del = ",";
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Delimiter))
                            {
                                del = processDefn.Datasource.Delimiter;
                            }
                            if (del == "\\t")
                            {
                                del = "\t";
                            }
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIDelimiter(), TM1ValString(del));
                            break;

                        // These four source types share one branch and are all sent with the same
                        // CHARACTERDELIMITED type string.
                        case ESProcessDatasourceType.CHARACTERDELIMITED:
                        case ESProcessDatasourceType.ASCII:
                        case ESProcessDatasourceType.WEBDOCUMENT:
                        case ESProcessDatasourceType.XML:
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("CHARACTERDELIMITED"));
                            string delimiter = processDefn.Datasource.Delimiter;
                            if (string.IsNullOrEmpty(delimiter))
                            {
                                delimiter = ",";
                            }
                            // An ASCII source always gets a tab, whatever Delimiter holds, because
                            // this override runs after the comma default.
                            if (processDefn.Datasource.Type == ESProcessDatasourceType.ASCII)
                            {
                                delimiter = "\t";
                            }
                            // Every occurrence of the two-character text \t is replaced with a tab
                            // character. For example, |\t becomes a pipe followed by a tab.
                            delimiter = delimiter.Replace(@"\t", "\t");

                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIDelimiter(), TM1ValString(delimiter));
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Filename))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForServer(), TM1ValString(processDefn.Datasource.Filename));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.LocalFilename))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForClient(), TM1ValString(processDefn.Datasource.LocalFilename));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Quote))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIQuoteCharacter(), TM1ValString(processDefn.Datasource.Quote));
                            }
                            // HeaderRecords is always sent for this source type, including when it
                            // is zero.
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIHeaderRecords(), TM1ValIndex(valuePool, processDefn.Datasource.HeaderRecords));
                            if (!string.IsNullOrEmpty(processDefn.Datasource.ThousandsSeparator))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIThousandSeparator(), TM1ValString(processDefn.Datasource.ThousandsSeparator));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.DecimalSeparator))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIDecimalSeparator(), TM1ValString(processDefn.Datasource.DecimalSeparator));
                            }
                            break;
                        case ESProcessDatasourceType.POSITIONDELIMITED:
                            // Setting this flag makes the column loop below fill the from/to byte
                            // arrays and send them as starting and ending bytes.
                            b_PositionType = true;
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("POSITIONDELIMITED"));

                            // Uses the same comma default and \t-to-tab replacement as the
                            // character-delimited branch. Here Delimiter is not overridden by
                            // type.
                            string delimiter_position = ",";
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Delimiter))
                            {
                                delimiter_position = processDefn.Datasource.Delimiter;
                            }
                            delimiter_position = delimiter_position.Replace(@"\t", "\t");
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIDelimiter(), TM1ValString(delimiter_position));

                            if (!string.IsNullOrEmpty(processDefn.Datasource.Filename))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForServer(), TM1ValString(processDefn.Datasource.Filename));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.LocalFilename))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForClient(), TM1ValString(processDefn.Datasource.LocalFilename));
                            }
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIHeaderRecords(), TM1ValIndex(valuePool, processDefn.Datasource.HeaderRecords));
                            if (!string.IsNullOrEmpty(processDefn.Datasource.ThousandsSeparator))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIThousandSeparator(), TM1ValString(processDefn.Datasource.ThousandsSeparator));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.DecimalSeparator))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIDecimalSeparator(), TM1ValString(processDefn.Datasource.DecimalSeparator));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Quote))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIQuoteCharacter(), TM1ValString(processDefn.Datasource.Quote));
                            }
                            break;

                        case ESProcessDatasourceType.OLEDB:
                            // Source is compared in lower case against cube, dimension and query.
                            // Any other value, or an empty Source, leaves the data-source type
                            // unset for this branch while the remaining OLEDB properties are still
                            // set.
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Source))
                            {
                                if (processDefn.Datasource.Source.ToLower() == "cube")
                                {
                                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("ODBOCUBE"));
                                }
                                else if (processDefn.Datasource.Source.ToLower() == "dimension")
                                {
                                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("ODBODIMENSION"));
                                }
                                else if (processDefn.Datasource.Source.ToLower() == "query")
                                {
                                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("ODBOMDXQUERY"));
                                }
                            }

                            if (!string.IsNullOrEmpty(processDefn.Datasource.Provider))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceODBOProvider(), TM1ValString(processDefn.Datasource.Provider));
                            }

                            if (!string.IsNullOrEmpty(processDefn.Datasource.Location))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceODBOLocation(), TM1ValString(processDefn.Datasource.Location));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Server))
                            {
                                // For OLEDB the Server value is stored in the client name slot.
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForClient(), TM1ValString(processDefn.Datasource.Server));
                            }

                            if (!string.IsNullOrEmpty(processDefn.Datasource.Catalog))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceODBOCatalog(), TM1ValString(processDefn.Datasource.Catalog));
                            }

                            if (!string.IsNullOrEmpty(processDefn.Datasource.Query))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceQuery(), TM1ValString(processDefn.Datasource.Query));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Username))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceUserName(), TM1ValString(processDefn.Datasource.Username));
                            }
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Password))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourcePassword(), TM1ValString(processDefn.Datasource.Password));
                            }

                            // Uses the same comma default and \t replacement as the other
                            // delimited branches.
                            string oledb_del = ",";
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Delimiter))
                            {
                                oledb_del = processDefn.Datasource.Delimiter;
                            }
                            oledb_del = oledb_del.Replace(@"\t", "\t");
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIDelimiter(), TM1ValString(oledb_del));
                            break;

                        case ESProcessDatasourceType.VIEW:
                            // The cube name goes to both the client and server name slots, and the
                            // view name to the cube-view slot. cube_name and view_name are kept
                            // for the view check after the switch.
                            b_IsViewDatasource = true;
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("VIEW"));
                            cube_name = processDefn.Datasource.Cube;
                            view_name = processDefn.Datasource.View;

                            if (!string.IsNullOrEmpty(cube_name))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForClient(), TM1ValString(cube_name));
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForServer(), TM1ValString(cube_name));
                            }
                            if (!string.IsNullOrEmpty(view_name))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceCubeView(), TM1ValString(view_name));
                            }

                            string view_del = ",";
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Delimiter))
                            {
                                view_del = processDefn.Datasource.Delimiter;
                            }
                            view_del = view_del.Replace(@"\t", "\t");
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIDelimiter(), TM1ValString(view_del));
                            break;

                        case ESProcessDatasourceType.SUBSET:
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("SUBSET"));
                            string server = processDefn.Datasource.Server;
                            string dim = processDefn.Datasource.Dimension;
                            string subset = processDefn.Datasource.Subset;

                            // The dimension name is written to both the server and client name
                            // slots. The subset name is written only when given.
                            if (!string.IsNullOrEmpty(dim))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForServer(), TM1ValString(dim));
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceNameForClient(), TM1ValString(dim));
                            }

                            if (!string.IsNullOrEmpty(subset))
                            {
                                TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceDimensionSubset(), TM1ValString(subset));
                            }

                            // Uses the same comma default and \t replacement as the other
                            // branches.
                            string subset_del = ",";
                            if (!string.IsNullOrEmpty(processDefn.Datasource.Delimiter))
                            {
                                subset_del = processDefn.Datasource.Delimiter;
                            }
                            subset_del = subset_del.Replace(@"\t", "\t");
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceASCIIDelimiter(), TM1ValString(subset_del));
                            break;
                        default:
                            TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataSourceType(), TM1ValString("NULL"));
                            break;
                    }

                    // TM1ViewDefnGet is called only to see whether it throws; its result is not
                    // kept. A failure is recorded with the code W-ESAPI-PROC-0001, and creation
                    // continues without returning. If both errorInfo and errorList are null, the
                    // failure is dropped. A non-null errorInfo set here can later be replaced by
                    // another error.
                    if (b_IsViewDatasource == true)
                    {
                        try
                        {
                            TM1ViewDefnGet(cube_name, view_name);
                        }
                        catch (Exception ex)
                        {
                            string errMsg = "Error occured while trying to access source view for process [" + processName + "]. Source view name: " + view_name + ", cube name: " + cube_name + ".";
                            if (errorInfo != null)
                            {
                                errorInfo = new Error("W-ESAPI-PROC-0001", errMsg, ex);
                            }
                            else if (errorList != null)
                            {
                                errorList.List.Add(new Error("W-ESAPI-PROC-0001", errMsg, ex));
                            }
                        }
                    }

                    // nvarNames and nvarTypes always advance together, so names and types are
                    // packed from the front. Slot k in those arrays need not match column k once a
                    // column is skipped. nonVariablesCount counts columns whose VarPosition is
                    // zero or less.
                    int nvarNames = 0;
                    int nvarTypes = 0;
                    int nonVariablesCount = 0;
                    List<int> varPositions = new List<int>();
                    List<IntPtr> varPositionsV = new List<IntPtr>();
                    // The arrays start empty so that the TM1ValArray calls below still receive
                    // arrays when Columns is null.
                    IntPtr[] varNames = new IntPtr[0];
                    IntPtr[] varUIDataV = new IntPtr[0];
                    IntPtr[] varPositionsFrom = new IntPtr[0];
                    IntPtr[] varPositionsTo = new IntPtr[0];
                    IntPtr[] varTypes = new IntPtr[0];
                    if (processDefn.Datasource != null && processDefn.Datasource.Columns != null)
                    {
                        int numOfCols = processDefn.Datasource.Columns.Count;

                        // Every array is sized to the column count. UIData and the byte ranges are
                        // indexed by column, while names and types use the packed counters.
                        varTypes = new IntPtr[numOfCols];
                        varNames = new IntPtr[numOfCols];
                        varUIDataV = new IntPtr[numOfCols];
                        varPositionsFrom = new IntPtr[numOfCols];
                        varPositionsTo = new IntPtr[numOfCols];

                        for (int i = 0; i < processDefn.Datasource.Columns.Count; i++)
                        {
                            ESObjects.ESProcessColumn c = processDefn.Datasource.Columns[i];
                            string varName = c.Name;
                            // The default text applies only when ColType matches none of the
                            // listed cases. The chosen code is sent as text inside the column's UI
                            // data string.
                            string colType = "Ignore";
                            switch (c.ColType)
                            {
                                case ESProcessColType.Numeric:
                                    colType = "827";
                                    break;
                                case ESProcessColType.String:
                                    colType = "825";
                                    break;
                                case ESProcessColType.Ignore:
                                    colType = "858";
                                    break;
                                case ESProcessColType.Skip:
                                    colType = "841";
                                    break;
                                case ESProcessColType.AutoSkip:
                                    colType = "826";
                                    break;
                                case ESProcessColType.MDX:
                                    colType = "1165";
                                    break;
                            }
                            int varType = 32; // 32 = String , 33 = Numeric
                            if (c.Type == ESProcessVarType.Numeric)
                            {
                                varType = 33;
                            }

                            // Character code 12 separates the Name=Value entries, and every entry
                            // ends with it, including the last. For example, VarType 33 with
                            // ColType String starts the string as VarType=33, sep, ColType=825,
                            // sep.
                            char sep = Convert.ToChar(12);
                            StringBuilder varUIData = new StringBuilder();
                            varUIData.Append("VarType=" + varType.ToString() + sep + "ColType=" + colType + sep);

                            bool isIgnoredInputVar = false;
                            // Additional value names are compared in lower case. name, type and
                            // coltype are skipped because VarType and ColType are already written.
                            // ignoredinputvarname is inserted at the very front and marks the
                            // column as an ignored input. All other entries are appended in list
                            // order.
                            if (c.AdditionalValues != null)
                            {
                                for (int j = 0; j < c.AdditionalValues.Count; j++)
                                {
                                    SerializableTuple additional_value = c.AdditionalValues[j];
                                    if (additional_value.Name.ToLower() == "name" || additional_value.Name.ToLower() == "type" || additional_value.Name.ToLower() == "coltype")
                                    {
                                        continue;
                                    }
                                    else if (additional_value.Name.ToLower() == "ignoredinputvarname")
                                    {
                                        varUIData.Insert(0, additional_value.Name + "=" + additional_value.Value + sep);
                                        isIgnoredInputVar = true;
                                    }
                                    else
                                    {
                                        varUIData.Append(additional_value.Name + "=" + additional_value.Value + sep);
                                    }
                                }
                            }
                            // A column becomes a real process variable only when it has a name, is
                            // not marked as an ignored input, and has a VarPosition above zero.
                            // Only such columns add a name and a type.
                            if (!string.IsNullOrEmpty(varName) && isIgnoredInputVar == false && c.VarPosition > 0)
                            {
                                varNames[nvarNames++] = this.TM1ValString(valuePool, varName, 0);
                                varTypes[nvarTypes++] = this.TM1ValIndex(valuePool, varType);
                            }
                            // The formula entry is appended after all additional values, so it is
                            // the last entry in the string.
                            if (!string.IsNullOrEmpty(c.VarFormula))
                            {
                                varUIData.Append("VarFormula=" + c.VarFormula + sep);
                            }
                            // Unlike names and types, UI data is stored at the column's own index,
                            // so every column gets an entry.
                            varUIDataV[i] = this.TM1ValString(varUIData.ToString());
                            // Byte ranges run from Position to Position + Length. For example,
                            // Position 5 and Length 3 give from 5 and to 8.
                            if (b_PositionType == true)
                            {
                                varPositionsFrom[i] = this.TM1ValIndex(valuePool, c.Position);
                                varPositionsTo[i] = this.TM1ValIndex(valuePool, c.Position + c.Length);
                            }
                            // Positions above zero are collected in column order. Every other
                            // column only increments nonVariablesCount.
                            if (c.VarPosition > 0)
                            {
                                varPositions.Add(c.VarPosition);
                            }
                            else
                            {
                                nonVariablesCount++;
                            }
                        }
                    }
                    // One zero per non-variable column is appended after all real positions, so
                    // the list length equals the column count, with the zeros at the end. For
                    // example, VarPositions 2, 0, 1 in column order give [2, 1, 0].
                    for (int i = 0; i < nonVariablesCount; i++)
                    {
                        varPositions.Add(0);
                    }
                    for (int i = 0; i < varPositions.Count; i++)
                    {
                        varPositionsV.Add(this.TM1ValIndex(valuePool, varPositions[i]));
                    }

                    // Each managed IntPtr array is wrapped into one TM1 array value allocated in
                    // valuePool, ready to be set as a property.
                    IntPtr varNamesArray = this.TM1ValArray(valuePool, varNames);
                    IntPtr varUIDataArray = this.TM1ValArray(valuePool, varUIDataV);
                    // The from/to arrays are the byte ranges of a position-delimited source.
                    IntPtr varPositionsFromArray = this.TM1ValArray(valuePool, varPositionsFrom);
                    IntPtr varPositionsToArray = this.TM1ValArray(valuePool, varPositionsTo);
                    IntPtr varPositionsArray = this.TM1ValArray(valuePool, varPositionsV.ToArray());
                    IntPtr varTypesArray = this.TM1ValArray(valuePool, varTypes);

                    // These four properties are set whenever Datasource is non-null, even as empty
                    // arrays when there are no columns.
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessVariablesNames(), varNamesArray);
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessVariablesTypes(), varTypesArray);
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessVariablesPositions(), varPositionsArray);
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessVariablesUIData(), varUIDataArray);
                    // Starting and ending bytes are sent only for a position-delimited source. For
                    // other types the from/to arrays are left unset.
                    if (b_PositionType == true)
                    {
                        TM1ObjectPropertySet(valuePool, processObject, TM1ProcessVariablesStartingBytes(), varPositionsFromArray);
                        TM1ObjectPropertySet(valuePool, processObject, TM1ProcessVariablesEndingBytes(), varPositionsToArray);
                    }

                    // Process-level UI data is built like the column strings: each Name=Value is
                    // followed by character code 12, in list order. It is sent only when
                    // WizardData and its AdditionalValues are non-null. Because this sits inside
                    // the Datasource block, a null Datasource skips it too.
                    if (processDefn.WizardData != null && processDefn.WizardData.AdditionalValues != null)
                    {
                        StringBuilder processUIData = new StringBuilder();
                        foreach (ESObjects.SerializableTuple tuple in processDefn.WizardData.AdditionalValues)
                        {
                            processUIData.Append(tuple.Name + "=" + tuple.Value + Convert.ToChar(12));
                        }
                        TM1ObjectPropertySet(valuePool, processObject, TM1ProcessUIData(), TM1ValString(processUIData.ToString()));
                    }
                }

                //Parameters
                if (processDefn.Parameters != null && processDefn.Parameters.Count > 0)
                {
                    // The four arrays are parallel and indexed by parameter position, so entry i
                    // of each describes parameter i.
                    IntPtr[] paramNames = new IntPtr[processDefn.Parameters.Count];
                    IntPtr[] paramTypes = new IntPtr[processDefn.Parameters.Count];
                    IntPtr[] paramDefaultValues = new IntPtr[processDefn.Parameters.Count];
                    IntPtr[] paramPromptStrings = new IntPtr[processDefn.Parameters.Count];
                    if (processDefn.Parameters != null)
                    {
                        for (int i = 0; i < processDefn.Parameters.Count; i++)
                        {
                            ESObjects.ESProcessParameter tm1processParameter = processDefn.Parameters[i];
                            string paraName = tm1processParameter.Name;
                            string paraDefValue = tm1processParameter.Default;
                            string paraPromptString = tm1processParameter.Prompt;

                            // A parameter with an empty name gets no entry in any of the four
                            // arrays. Its slots keep their default value.
                            if (!string.IsNullOrEmpty(paraName))
                            {
                                paramNames[i] = this.TM1ValString(valuePool, paraName, 0);
                                if (tm1processParameter.Type == ESProcessParameterType.Numeric)
                                {
                                    double dbValue = 0;
                                    double outputValue = 0;
                                    // TryParse uses the current culture. A null or unparsable
                                    // default becomes 0. For example, 12.5 gives 12.5 where the
                                    // decimal separator is a dot, and abc gives 0.
                                    if (Double.TryParse(paraDefValue, out dbValue))
                                    {
                                        outputValue = dbValue;
                                    }

                                    int paraType = 33; // 33 = Numeric
                                    paramTypes[i] = this.TM1ValIndex(valuePool, paraType);
                                    paramDefaultValues[i] = this.TM1ValReal(valuePool, outputValue);
                                }
                                else
                                {
                                    int paraType = 32; // 32 = String
                                    paramTypes[i] = this.TM1ValIndex(valuePool, paraType);
                                    // String parameters keep their default text as given, without
                                    // parsing.
                                    paramDefaultValues[i] = this.TM1ValString(valuePool, paraDefValue, 0);
                                }
                                // The prompt is set for named parameters of either type.
                                paramPromptStrings[i] = this.TM1ValString(valuePool, paraPromptString, 0);
                            }
                        }
                    }
                    // The arrays are wrapped and set only when at least one parameter exists. With
                    // no parameters, none of the four properties is touched.
                    IntPtr paramNamesArray = this.TM1ValArray(valuePool, paramNames);
                    IntPtr paramTypesArray = this.TM1ValArray(valuePool, paramTypes);
                    IntPtr paramDefaultValuesArray = this.TM1ValArray(valuePool, paramDefaultValues);
                    IntPtr paramPromptStringsArray = this.TM1ValArray(valuePool, paramPromptStrings);

                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessParametersNames(), paramNamesArray);
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessParametersTypes(), paramTypesArray);
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessParametersDefaultValues(), paramDefaultValuesArray);
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessParametersPromptStrings(), paramPromptStringsArray);
                }

                //Prolog
                string lineSeparator = Environment.NewLine;
                if (!string.IsNullOrEmpty(processDefn.Prolog))
                {
                    // Trailing CR and LF characters are trimmed first, so no empty last line is
                    // produced. CRLF is then folded to LF and LF expanded to Environment.NewLine,
                    // making every separator the same before splitting on it. The split pattern
                    // holds no regex metacharacters. For example, on Windows A\nB\r\n becomes
                    // A\r\nB, which splits into A and B. An empty Prolog leaves the property
                    // unset.
                    string[] prologArray = Regex.Split(processDefn.Prolog.TrimEnd('\r', '\n').Replace(Environment.NewLine, "\n").Replace("\n", Environment.NewLine), lineSeparator, RegexOptions.Multiline);
                    List<IntPtr> prologLines = new List<IntPtr>();
                    for (int i = 0; i < prologArray.Length; i++)
                    {
                        // Only &lt; and &gt; are decoded in each line. Other entities, including
                        // &amp;, are left as they are.
                        string decodedStr = prologArray[i].Replace("&lt;", "<").Replace("&gt;", ">");
                        prologLines.Add(this.TM1ValString(valuePool, decodedStr));
                    }

                    // The line handles are sent as one array, in order, as the Prolog procedure.
                    IntPtr prologLinesArray = this.TM1ValArray(valuePool, prologLines.ToArray());
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessPrologProcedure(), prologLinesArray);
                }

                //MetaData
                if (!string.IsNullOrEmpty(processDefn.MetaData))
                {
                    // The MetaData text is split into lines and entity-decoded exactly as the
                    // Prolog is.
                    string[] metaDataArray = Regex.Split(processDefn.MetaData.TrimEnd('\r', '\n').Replace(Environment.NewLine, "\n").Replace("\n", Environment.NewLine), lineSeparator, RegexOptions.Multiline);
                    List<IntPtr> metaDataLines = new List<IntPtr>();
                    for (int i = 0; i < metaDataArray.Length; i++)
                    {
                        // As for the Prolog, only &lt; and &gt; are turned back into < and >.
                        string decodedStr = metaDataArray[i].Replace("&lt;", "<").Replace("&gt;", ">");
                        metaDataLines.Add(this.TM1ValString(valuePool, decodedStr));
                    }
                    IntPtr metaDataLinesArray = this.TM1ValArray(valuePool, metaDataLines.ToArray());
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessMetaDataProcedure(), metaDataLinesArray);
                }

                //Data
                if (!string.IsNullOrEmpty(processDefn.Data))
                {
                    // The Data procedure uses the same trimming, line splitting and &lt;/&gt;
                    // decoding as the Prolog.
                    string[] dataArray = Regex.Split(processDefn.Data.TrimEnd('\r', '\n').Replace(Environment.NewLine, "\n").Replace("\n", Environment.NewLine), lineSeparator, RegexOptions.Multiline);
                    List<IntPtr> dataLines = new List<IntPtr>();
                    for (int i = 0; i < dataArray.Length; i++)
                    {
                        string decodedStr = dataArray[i].Replace("&lt;", "<").Replace("&gt;", ">");
                        dataLines.Add(this.TM1ValString(valuePool, decodedStr));
                    }
                    IntPtr dataLinesArray = this.TM1ValArray(valuePool, dataLines.ToArray());
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessDataProcedure(), dataLinesArray);
                }

                //Epilog
                if (!string.IsNullOrEmpty(processDefn.Epilog))
                {
                    // The Epilog procedure uses the same trimming, line splitting and &lt;/&gt;
                    // decoding as the Prolog.
                    string[] epilogArray = Regex.Split(processDefn.Epilog.TrimEnd('\r', '\n').Replace(Environment.NewLine, "\n").Replace("\n", Environment.NewLine), lineSeparator, RegexOptions.Multiline);
                    List<IntPtr> epilogLines = new List<IntPtr>();
                    for (int i = 0; i < epilogArray.Length; i++)
                    {
                        string decodedStr = epilogArray[i].Replace("&lt;", "<").Replace("&gt;", ">");
                        epilogLines.Add(this.TM1ValString(valuePool, decodedStr));
                    }
                    IntPtr epilogLinesArray = this.TM1ValArray(valuePool, epilogLines.ToArray());
                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessEpilogProcedure(), epilogLinesArray);
                }

                //check process
                IntPtr result = TM1ProcessCheck(valuePool, processObject);

                // An exception from TM1ValArrayMaxSize is swallowed, and p_total stays 0. That
                // leaves message empty, so the process is treated as passing the check and goes
                // straight to registration.
                int p_total = 0;
                try
                {
                    p_total = TM1ValArrayMaxSize(result);
                }
                catch (Exception)
                {
                }
                int p_index = 0;
                int line = 0;
                string message = "";
                // The check result is read only when it is an array of exactly three items. The
                // items are read at positions 1, 2 and 3 as procedure index, line and message
                // text.
                if (p_total == 3)
                {
                    p_index = TM1ValIndexGet(TM1ValArrayGet(result, 1));
                    line = TM1ValIndexGet(TM1ValArrayGet(result, 2));
                    message = TM1ValStringGet(TM1ValArrayGet(result, 3));
                }

                // A compile error is assumed only when the message is non-empty and the procedure
                // index is non-zero. Any other result goes to the register-and-complete path.
                if (!string.IsNullOrEmpty(message) && p_index != 0)
                {
                    // With saveIfInvalid, the process is marked incomplete and registered before
                    // the exception below is thrown. The invalid process is therefore stored, and
                    // the caller still receives the error.
                    if (saveIfInvalid)
                    {
                        TM1ObjectPropertySet(valuePool, processObject, TM1ProcessComplete(), TM1ValBool(valuePool, false));

                        // Registration success is checked two ways: an IntPtr.Zero result, then a
                        // false boolean value. Both report the same message.
                        IntPtr registerResult0 = TM1ObjectRegister(valuePool, this.hServer, processObject, processName);
                        if (registerResult0 == IntPtr.Zero)
                        {
                            string errMsg = "Unable to register the process [" + processName + "].";
                            if (errorInfo != null)
                            {
                                errorInfo = new Error("", errMsg);
                                return;
                            }
                            else if (errorList != null)
                            {
                                errorList.List.Add(new Error("", errMsg));
                                return;
                            }
                            else
                            {
                                throw new Exception(errMsg);
                            }
                        }
                        if (TM1ValBoolGet(registerResult0) == false)
                        {
                            string errMsg = "Unable to register the process [" + processName + "].";
                            if (errorInfo != null)
                            {
                                errorInfo = new Error("", errMsg);
                                return;
                            }
                            else if (errorList != null)
                            {
                                errorList.List.Add(new Error("", errMsg));
                                return;
                            }
                            else
                            {
                                throw new Exception(errMsg);
                            }
                        }
                    }
                    // Procedure indexes 572 to 575 map to Prolog, MetaData, Data and Epilog. Any
                    // other index leaves the procedure name empty in the message.
                    string procedureType = "";

                    if (p_index == 572)
                    {
                        procedureType = "Prolog";
                    }
                    else if (p_index == 573)
                    {
                        procedureType = "MetaData";
                    }
                    else if (p_index == 574)
                    {
                        procedureType = "Data";
                    }
                    else if (p_index == 575)
                    {
                        procedureType = "Epilog";
                    }

                    throw new Exception("Error During Process Compilation. Procedure: " + procedureType + ", Line Number: " + (line + 2) + ", Error: " + message);
                }
                else
                {
                    // On a clean check the process is registered first. TM1ProcessComplete is then
                    // set to true on processObject, and only after that is the boolean result of
                    // registration tested.
                    IntPtr registerResult = TM1ObjectRegister(valuePool, this.hServer, processObject, processName);
                    if (registerResult == IntPtr.Zero)
                    {
                        string errMsg = "Unable to register the process [" + processName + "].";
                        if (errorInfo != null)
                        {
                            errorInfo = new Error("", errMsg);
                            return;
                        }
                        else if (errorList != null)
                        {
                            errorList.List.Add(new Error("", errMsg));
                            return;
                        }
                        else
                        {
                            throw new Exception(errMsg);
                        }
                    }

                    TM1ObjectPropertySet(valuePool, processObject, TM1ProcessComplete(), TM1ValBool(valuePool, true));

                    if (TM1ValBoolGet(registerResult) == false)
                    {
                        string errMsg = "Unable to register the process [" + processName + "].";
                        if (errorInfo != null)
                        {
                            errorInfo = new Error("", errMsg);
                            return;
                        }
                        else if (errorList != null)
                        {
                            errorList.List.Add(new Error("", errMsg));
                            return;
                        }
                        else
                        {
                            throw new Exception(errMsg);
                        }
                    }
                    // On success the method returns here, and the finally block still destroys the
                    // pool.
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the try, including the compile-error exception above and
                // failures inside API calls, is routed in the same errorInfo, errorList, throw
                // order. The Error gets an empty code and the exception's message, with the
                // exception itself attached.
                if (errorInfo != null)
                {
                    errorInfo = new RenneNia.Error("", ex.Message, ex);
                    return;
                }
                else if (errorList != null)
                {
                    errorList.List.Add(new RenneNia.Error("", ex.Message, ex));
                    return;
                }
                else
                {
                    // The exception is rethrown only when both errorInfo and errorList are null.
                    throw ex;
                }
            }
            finally
            {
                // This runs on every exit from the try: early returns, the success return, and any
                // rethrown exception.
                TM1ValPoolDestroy(valuePool);
            }
        }
        #endregion
    }
}
