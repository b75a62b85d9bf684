/*
 * Reads a TM1 process definition into an ESProcessDefn, either from the OData client or by walking
 * the process's properties through the TM1 value-pool API. When walking the API, the data-source
 * type string picks which datasource fields are read. Variables are then built by merging
 * per-variable UI data strings with parallel name, type, position and byte arrays, each with its
 * own cursor. Process UI data, parameters and the four procedure tabs are read after that. Every
 * handle belongs to one pool, which is destroyed on the early not-found return or in the finally
 * block. The three TM1ProcessCreateByDefn overloads supply the error arguments they lack and
 * forward to the five-argument overload.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using RenneNia;
using ESObjects;

#endregion

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region TM1APINet Functions
        /// <summary>
        /// Returns a process definition from the TM1 server.
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="errorInfo"></param>        
        /// <returns>Process definition</returns>
        protected ESProcessDefn TM1ProcessDefnGet(string processName, ref Error errorInfo)
        {
            // When the OData flag is set, the whole result comes from the OData client, errorInfo
            // is left untouched and no value pool is created.
            if (_use_OData)
            {
                return _oDataNet.TM1ProcessDefnGet(processName);
            }


            // Initialize a blank process to return 
            ESProcessDefn processDefn = new ESProcessDefn();
            // Name and an empty Datasource are set before any API call, so the not-found return
            // and a caught exception still give back an object carrying the requested name.
            processDefn.Name = processName;
            processDefn.Datasource = new ESProcessDatasource();
        
            // Handles start at IntPtr.Zero so the finally block can tell whether a pool still
            // needs destroying.
            IntPtr hVal = IntPtr.Zero;
            IntPtr hDataSourceType = IntPtr.Zero;
            IntPtr hProcess = IntPtr.Zero;

            // Reused as the element count for each array walk below.
            int maxElements = 0;

            // These are captured inside the data-source switch and used after the variable
            // properties are fetched, to check that the source view exists.
            bool isViewSource = false;
            string viewCubeName = "";
            string viewSourceName = "";

            try
            {
                // Every property handle fetched below lives in this pool, so releasing the pool
                // frees them all together, and no handle may be used after it is destroyed.
                hVal = TM1ValPoolCreate();

                // Get handle to the process 
                hProcess = TM1ObjectListHandleByNameGet(hVal, hServer, TM1ServerProcesses(), processName);

                // Check if the process can be accessed 
                if (hProcess == IntPtr.Zero || TM1IsError(hProcess))
                {
                    // The pool is destroyed and the handle zeroed here, so the finally block,
                    // which still runs after this return, does not destroy it again.
                    TM1ValPoolDestroy(hVal);
                    hVal = IntPtr.Zero;

                    // errorInfo is only replaced when the caller passed a non-null instance, so a
                    // caller holding null gets no message, only the blank definition.
                    if (errorInfo != null)
                    {
                        errorInfo = new Error("", "Process [" + processName + "] does not exist or could not be accessed.");
                    }
                    return processDefn;
                }

                // Get the process' data source type 
                hDataSourceType = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceType());
                
                #region Identify Data Source

                // The type string is compared in lower case below, and a null value becomes empty,
                // so it falls to the default branch and yields type None.
                string sDataSource = TM1ValStringGet(hDataSourceType);
                if (sDataSource == null)
                {
                    sDataSource = "";
                }
                switch (sDataSource.ToLower())
                {
                    case "odbc":
                        processDefn.Datasource.Name = "ODBC";
                        processDefn.Datasource.Type = ESProcessDatasourceType.ODBC;

                        // For ODBC, the client-side data source name property is read as the DSN.
                        IntPtr hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceNameForClient());
                        processDefn.Datasource.DSN = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceUserName());
                        processDefn.Datasource.Username = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourcePassword());
                        processDefn.Datasource.Password = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessODBCInterfaceUsesUnicode());
                        // Unicode is true only when the index value prints as exactly "1".
                        processDefn.Datasource.Unicode = TM1ValIndexGet(hDatasource).ToString() == "1" ? true : false;

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceQuery());
                        // The query is stored as a 1-based array of lines, joined with
                        // Environment.NewLine between lines but not after the last, e.g. ["SELECT
                        // *", "FROM t"] becomes "SELECT *" + newline + "FROM t".
                        maxElements = TM1ValArrayMaxSize(hDatasource);
                        for (int i = 0; i < maxElements; i++)
                        {
                            processDefn.Datasource.Query += TM1ValStringGet(TM1ValArrayGet(hDatasource, i + 1));
                            if (i < (maxElements - 1))
                            {
                                processDefn.Datasource.Query += Environment.NewLine;
                            }
                        }
                        // Trim strips leading and trailing whitespace, including line breaks, and
                        // TrimEnd then drops any carriage returns or line feeds still at the end.
                        processDefn.Datasource.Query = processDefn.Datasource.Query.Trim();
                        processDefn.Datasource.Query = processDefn.Datasource.Query.TrimEnd('\n', '\r');
                        break;

                    case "characterdelimited":
                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIDelimiter());
                        // The delimiter string chooses the character-delimited subtype, and a null
                        // delimiter falls back to the space subtype.
                        String d = TM1ValStringGet(hDatasource);
                        if (d != null)
                        {
                            // Any delimiter not listed here also maps to the space subtype.
                            switch (d)
                            {
                                case "\t":
                                    processDefn.Datasource.Type = ESProcessDatasourceType.CharacterDelimitedTab;
                                    break;
                                case ",":
                                    processDefn.Datasource.Type = ESProcessDatasourceType.CharacterDelimitedComma;
                                    break;
                                case ";":
                                    processDefn.Datasource.Type = ESProcessDatasourceType.CharacterDelimitedComma;
                                    break;
                                case " ":
                                    processDefn.Datasource.Type = ESProcessDatasourceType.CharacterDelimitedSpace;
                                    break;
                                default:
                                    processDefn.Datasource.Type = ESProcessDatasourceType.CharacterDelimitedSpace;
                                    break;
                            }
                        }
                        else
                        {
                            processDefn.Datasource.Type = ESProcessDatasourceType.CharacterDelimitedSpace;
                        }

                        // The raw delimiter is kept as read, even when it is null. Name "Text" is
                        // shared with the fixed-width case, and DelimiterType tells the two apart.
                        processDefn.Datasource.Name = "Text";
                        processDefn.Datasource.Delimiter = d;

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceNameForClient());
                        // LocalFilename comes from the client-side name property and Filename from
                        // the server-side name property.
                        processDefn.Datasource.LocalFilename = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceNameForServer());
                        processDefn.Datasource.Filename = TM1ValStringGet(hDatasource);

                        processDefn.Datasource.DelimiterType = "Character";

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIQuoteCharacter());
                        processDefn.Datasource.Quote = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIHeaderRecords());
                        // Header records are read as an integer index value, not as a string.
                        processDefn.Datasource.HeaderRecords = TM1ValIndexGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIThousandSeparator());
                        processDefn.Datasource.ThousandsSeparator = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIDecimalSeparator());
                        processDefn.Datasource.DecimalSeparator = TM1ValStringGet(hDatasource);
                        break;

                    case "positiondelimited":
                        // Start and end bytes for fixed-width columns are read later in the
                        // variable loop, which tests the same sDataSource value.
                        processDefn.Datasource.Type = ESProcessDatasourceType.PositionDelimitedFixedWidth;
                        
                        processDefn.Datasource.Name = "Text";

                        processDefn.Datasource.DelimiterType = "Fixed";

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceNameForClient());
                        processDefn.Datasource.LocalFilename = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceNameForServer());
                        processDefn.Datasource.Filename = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIHeaderRecords());
                        processDefn.Datasource.HeaderRecords = TM1ValIndexGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIThousandSeparator());
                        processDefn.Datasource.ThousandsSeparator = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIDecimalSeparator());
                        processDefn.Datasource.DecimalSeparator = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIQuoteCharacter());
                        processDefn.Datasource.Quote = TM1ValStringGet(hDatasource);
                        break;

                    // The three ODBO source kinds read the same properties, and only the Source
                    // label differs.
                    case "odbocube":
                    case "odbodimension":
                    case "odbomdxquery":
                        processDefn.Datasource.Name = "ODBO";
                        processDefn.Datasource.Type = ESProcessDatasourceType.ODBO;

                        // The lowercased type string is compared again here to pick the Source
                        // label.
                        if (sDataSource.ToLower() == "odbocube")
                        {
                            processDefn.Datasource.Source = "Cube";
                        }
                        else if (sDataSource.ToLower() == "odbodimension")
                        {
                            processDefn.Datasource.Source = "Dimension";
                        }
                        else if (sDataSource.ToLower() == "odbomdxquery")
                        {
                            processDefn.Datasource.Source = "Query";
                        }

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceODBOProvider());
                        processDefn.Datasource.Provider = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceODBOLocation());
                        processDefn.Datasource.Location = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceNameForClient());
                        // For ODBO, the client-side data source name property is stored as Server.
                        processDefn.Datasource.Server = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceODBOCatalog());
                        processDefn.Datasource.Catalog = TM1ValStringGet(hDatasource);
 

                        String sODBODatasource = "";

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceQuery());
                        maxElements = TM1ValArrayMaxSize(hDatasource);
                        // Unlike the ODBC query, these elements are concatenated with no separator
                        // and no trimming, e.g. "SELECT {" and "[x]} ON 0" become "SELECT {[x]} ON
                        // 0".
                        for (int i = 0; i < maxElements; i++)
                        {
                            IntPtr hMDX = TM1ValArrayGet(hDatasource, i + 1);
                            sODBODatasource += TM1ValStringGet(hMDX);
                        }

                        processDefn.Datasource.Query = sODBODatasource;

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceUserName());
                        processDefn.Datasource.Username = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourcePassword());
                        processDefn.Datasource.Password = TM1ValStringGet(hDatasource);

                        hDatasource = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceASCIIDelimiter());
                        processDefn.Datasource.Delimiter = TM1ValStringGet(hDatasource);
                        break;


                    case "view":

                        // Setting this flag defers the view existence check until after the
                        // variable handles are fetched.
                        isViewSource = true;

                        processDefn.Datasource.Name = "TM1";
                        processDefn.Datasource.Type = ESProcessDatasourceType.TM1;

                        // For a view source, the server-side name property holds the cube name.
                        IntPtr hCubeName = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceNameForServer());
                        processDefn.Datasource.Cube = TM1ValStringGet(hCubeName);

                        IntPtr hViewName = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceCubeView());
                        processDefn.Datasource.View = TM1ValStringGet(hViewName);

                        viewCubeName = processDefn.Datasource.Cube;
                        viewSourceName = processDefn.Datasource.View;

                        break;

                    case "subset":
                        processDefn.Datasource.Name = "TM1";
                        processDefn.Datasource.Type = ESProcessDatasourceType.TM1Subset;

                        // For a subset source, the same server-side name property holds the
                        // dimension name.
                        IntPtr hDimName = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceNameForServer());
                        processDefn.Datasource.Dimension = TM1ValStringGet(hDimName);

                        IntPtr hSubsetName = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataSourceDimensionSubset());
                        processDefn.Datasource.Subset = TM1ValStringGet(hSubsetName);

                        break;

                    // An explicit "null" type and any unrecognised type both give None, with no
                    // further datasource fields read.
                    case "null":
                        processDefn.Datasource.Type = ESProcessDatasourceType.None;

                        break;
                    default:
                        processDefn.Datasource.Type = ESProcessDatasourceType.None;

                        break;
                }

                #endregion
                #region Variables

                //Process Variables
                IntPtr hVariableNames = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessVariablesNames());
                // These arrays are 1-based and parallel, but each is read with its own cursor
                // rather than the loop counter, because some variables consume only some of them.
                IntPtr hVariableTypes = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessVariablesTypes());
                IntPtr hVariableStartingBytes = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessVariablesStartingBytes());
                IntPtr hVariableEndingBytes = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessVariablesEndingBytes());
                IntPtr hVariablePositions = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessVariablesPositions());
                IntPtr hVariablesUIData = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessVariablesUIData());
                // Process-level UI data is read here and parsed into WizardData after the variable
                // loop.
                IntPtr hUIData = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessUIData());

                if (isViewSource)
                {
                    //Check the view exists
                    try
                    {
                        // The result is discarded, because only whether the call throws matters.
                        // On failure a warning is stored and reading continues, and a later
                        // exception caught below would overwrite it.
                        TM1ViewDefnGet(viewCubeName, viewSourceName);
                    }
                    catch (Exception e)
                    {
                        if (errorInfo != null)
                        {
                            errorInfo = new Error("W-ESAPI-PROC-0001", "Error occured while trying to access source view for process [" + processName + "]. Source view name: " + viewSourceName + ", cube name: " + viewCubeName + ".", e);
                        }
                    }
                }

                // Cursors start at 0 and are pre-incremented or offset by one, so every array read
                // is 1-based. Names advance for named or skipped variables, types advance only
                // when UI data gave no type, and positions and bytes advance only for non-ignored
                // variables.
                int iVariableNamesIndex = 0;
                int iVariableTypesIndex = 0;
                int iVariablePositionsIndex = 0;
                int iVariableStartingBytesIndex = 0;
                int iVariableEndingBytesIndex = 0;
                // The UI data array drives the loop, so there is one iteration per UI data entry,
                // and the other arrays are consumed through their cursors.
                for (int i = 0, maxElement = TM1ValArrayMaxSize(hVariablesUIData); i < maxElement; i++)
                {
                    IntPtr hVariablesUIData_Value = TM1ValArrayGet(hVariablesUIData, i + 1);
                    String UIDataValue = TM1ValStringGet(hVariablesUIData_Value);
                    // A null UI data string is treated as empty, so the name then comes from the
                    // names array.
                    if (UIDataValue == null) { UIDataValue = ""; }
                    ESProcessColumn column = new ESProcessColumn();

                    if (processDefn.Datasource.Columns == null)
                    {
                        processDefn.Datasource.Columns = new List<ESProcessColumn>();
                    }
                    processDefn.Datasource.Columns.Add(column);

                    String varName = "";

                    // The name is cut from "VarName" up to the next character with code 12 and
                    // split on '='. Only exactly two parts are accepted, so a name containing '='
                    // stays empty. E.g. "VarType=32", then character 12, then "VarName=vYear",
                    // then character 12, gives "vYear".
                    if (UIDataValue.ToLower().Contains("varname="))
                    {
                        String sub = UIDataValue.Substring(UIDataValue.IndexOf("VarName"));
                        sub = sub.Substring(0, sub.IndexOfAny(new char[] { Convert.ToChar(12) }));
                        String[] parts = sub.Split(new Char[] { '=' });
                        if (parts.Length == 2)
                        {
                            varName = parts[1];
                        }
                    }
                    else
                    {
                        // Without a VarName entry, the name is read from the names array at the
                        // current names cursor.
                        IntPtr hVariableName = TM1ValArrayGet(hVariableNames, iVariableNamesIndex + 1);
                        varName = TM1ValStringGet(hVariableName);
                    }


                    // These three names are skipped. Only the names cursor advances, so the next
                    // variable reads the following name while the type and position cursors stay
                    // put.
                    if (varName == "SVALUE" || varName == "NVALUE" || varName == "VALUE_IS_STRING")
                    {
                        iVariableNamesIndex++;

                        continue;
                    }
                    else
                    {
                        column.Name = varName;
                    }



                    // These flags record whether UI data supplied the type and whether the
                    // variable is marked as ignored input. They decide which cursors advance after
                    // parsing.
                    bool typeDerivedfromUIData = false;
                    bool ignoredInputVarName = false;
                    // UI data is a run of key=value entries separated by the character with code
                    // 12. Empty pieces from repeated or trailing separators are skipped.
                    String[] allUIDataValue = UIDataValue.Split(new Char[] { Convert.ToChar(12) });
                    foreach (String item in allUIDataValue)
                    {
                        if (!String.IsNullOrEmpty(item))
                        {

                            if (item.ToLower().StartsWith("vartype="))
                            {
                                // 8 is the length of "VarType=". A value that does not parse
                                // leaves the default 32, and only 33 gives Numeric, e.g.
                                // "VarType=33" gives Numeric, and "VarType=x" gives 32, which
                                // gives String.
                                int typeInt = 32;
                                int intOut = 0;
                                if (Int32.TryParse(item.Substring(8), out intOut))
                                {
                                    typeInt = intOut;
                                }

                                ESProcessVarType type = ESProcessVarType.String;
                                if (typeInt == 33)
                                {
                                    type = ESProcessVarType.Numeric;
                                }
                                column.Type = type;
                                typeDerivedfromUIData = true;
                            }

                            else
                            {
                                // An ignored-input entry blanks the name. This stops the names
                                // cursor from advancing and skips position and byte reads. The
                                // entry still falls through to the generic key/value branch below.
                                if (item.ToLower().Contains("ignoredinputvarname="))
                                {
                                    column.Name = "";
                                    ignoredInputVarName = true;
                                }

                                if (item.ToLower().StartsWith("coltype="))
                                {
                                    ESProcessColType colType = ESProcessColType.None;

                                    // The code is compared as a string after the prefix is
                                    // removed. Listed codes map to their enum values, and 1165 or
                                    // any unknown code gives None.
                                    switch (item.ToLower().Replace("coltype=", ""))
                                    {
                                        case "827":
                                            colType = ESProcessColType.Label;
                                            break;
                                        case "825":
                                            colType = ESProcessColType.ColElements;
                                            break;
                                        case "858":
                                            colType = ESProcessColType.Hierarchy;
                                            break;
                                        case "841":
                                            colType = ESProcessColType.Attribute;
                                            break;
                                        case "826":
                                            colType = ESProcessColType.RowElements;
                                            break;
                                        case "1165":
                                            colType = ESProcessColType.None;
                                            break;
                                        default:
                                            colType = ESProcessColType.None;
                                            break;
                                    }


                                    column.ColType = colType;
                                }

                                else if (item.ToLower().StartsWith("varformula="))
                                {
                                    // 11 is the length of "VarFormula=". The rest is kept
                                    // verbatim, including any further '=' characters.
                                    column.VarFormula = item.Substring(11);
                                }

                                else
                                {
                                    //generic type
                                    String[] genericType = item.Split(new Char[] { '=' });
                                    // Any other entry, including VarName and ignored-input
                                    // entries, is kept as a key/value pair only when it holds
                                    // exactly one '='. Entries with none or with several are
                                    // dropped.
                                    if (genericType.Length == 2)
                                    {
                                        if (column.AdditionalValues == null)
                                        {
                                            column.AdditionalValues = new List<SerializableTuple>();
                                        }
                                        column.AdditionalValues.Add(new SerializableTuple(genericType[0], genericType[1]));
                                    }
                                }

                            }


                        }
                    }

                    if (!typeDerivedfromUIData)
                    {
                        // The types cursor moves only when UI data gave no type. The same rule
                        // applies as above: 33 is Numeric and anything else is String.
                        IntPtr hVariableType = TM1ValArrayGet(hVariableTypes, ++iVariableTypesIndex);
                        if (TM1ValIndexGet(hVariableType) == 33)
                        {
                            column.Type = ESProcessVarType.Numeric;
                        }
                        else
                        {
                            column.Type = ESProcessVarType.String;                            
                        }
                    }

                    // Ignored-input variables have a blank name here, so they do not consume an
                    // entry from the names array.
                    if (!String.IsNullOrEmpty(column.Name))
                    {
                        iVariableNamesIndex++;
                    }


                    if (!ignoredInputVarName)
                    {
                        // A failed position read is swallowed and leaves VarPosition unchanged,
                        // but the positions cursor has already advanced.
                        try
                        {
                            IntPtr hVariablePosition = TM1ValArrayGet(hVariablePositions, ++iVariablePositionsIndex);
                            column.VarPosition = TM1ValIndexGet(hVariablePosition);
                        }
                        catch (Exception)
                        {

                        }
                        // Byte ranges are read only for fixed-width sources. Length is end minus
                        // start, e.g. start 5 and end 12 give Position 5 and Length 7.
                        if (sDataSource.ToLower() == "positiondelimited")
                        {
                            IntPtr hVariableStartingByte = TM1ValArrayGet(hVariableStartingBytes, ++iVariableStartingBytesIndex);
                            int startingByte = TM1ValIndexGet(hVariableStartingByte);

                            IntPtr hVariableEndingByte = TM1ValArrayGet(hVariableEndingBytes, ++iVariableEndingBytesIndex);
                            int endingByte = TM1ValIndexGet(hVariableEndingByte);

                            int length = endingByte - startingByte;

                            column.Position = startingByte;
                            column.Length = length;

                        }
                    }
                }

                //UIData
                if (hUIData != IntPtr.Zero)
                {
                    // Process UI data uses the same character-12-separated key=value form.
                    // WizardData is created only for a non-empty string, and each pair with
                    // exactly one '=' is stored.
                    String uiData = TM1ValStringGet(hUIData);
                    if (!string.IsNullOrEmpty(uiData))
                    {
                        processDefn.WizardData = new ESProcessWizardData();

                        String[] allUIData = uiData.Split(new Char[] { Convert.ToChar(12) });
                        foreach (String item in allUIData)
                        {
                            if (!String.IsNullOrEmpty(item))
                            {

                                //generic type
                                String[] genericType = item.Split(new Char[] { '=' });
                                if (genericType.Length == 2)
                                {
                                    if (processDefn.WizardData.AdditionalValues == null)
                                    {
                                        processDefn.WizardData.AdditionalValues = new List<SerializableTuple>();
                                    }
                                    processDefn.WizardData.AdditionalValues.Add(new SerializableTuple(genericType[0], genericType[1]));
                                }
                            }
                        }
                    }
                }

                //Process Parameters
                if (processDefn.Parameters == null)
                {
                    // A new list is created only when the definition does not already hold one.
                    processDefn.Parameters = new List<ESProcessParameter>();
                }
                IntPtr hParameterNames = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessParametersNames());
                IntPtr hParameterTypes = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessParametersTypes());
                IntPtr hParameterDefaultValues = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessParametersDefaultValues());
                IntPtr hParameterPromptStrings = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessParametersPromptStrings());
                // The parameter arrays are parallel and share the loop index, read 1-based.
                maxElements = TM1ValArrayMaxSize(hParameterNames);
                for (int i = 0; i < maxElements; i++)
                {
                    ESProcessParameter parameter = new ESProcessParameter();

                    IntPtr hParameter = TM1ValArrayGet(hParameterNames, i + 1);
                    parameter.Name = TM1ValStringGet(hParameter);
                    IntPtr hParameterType = TM1ValArrayGet(hParameterTypes, i + 1);
                    int paramTypeInt = TM1ValIndexGet(hParameterType);
                    // The type code is compared with the API's numeric and string variable codes,
                    // and any other code gives Any.
                    if (paramTypeInt == TM1TypeVariableNumeric())
                    {
                        parameter.Type = ESProcessParameterType.Numeric;
                    }
                    else if (paramTypeInt == TM1TypeVariableString())
                    {
                        parameter.Type = ESProcessParameterType.String;
                    }
                    else
                    {
                        parameter.Type = ESProcessParameterType.Any;
                    }
                    IntPtr hParameterDefaultValue = TM1ValArrayGet(hParameterDefaultValues, i + 1);
                    // A numeric default is read as a real and formatted with ToString in the
                    // current culture, e.g. 0.5 may come out as "0.5" or "0,5". A default of any
                    // other type is read as a string.
                    parameter.Default = parameter.Type == ESProcessParameterType.Numeric ? TM1ValRealGet(hParameterDefaultValue).ToString() : TM1ValStringGet(hParameterDefaultValue);
                    IntPtr hParameterPromptString = TM1ValArrayGet(hParameterPromptStrings, i + 1);
                    parameter.Prompt = TM1ValStringGet(hParameterPromptString);

                    processDefn.Parameters.Add(parameter);
                }

                //Prolog
                IntPtr hPrologProcedure = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessPrologProcedure());
                // Each procedure tab is a 1-based array of lines, joined with Environment.NewLine
                // between lines and not after the last.
                maxElements = TM1ValArrayMaxSize(hPrologProcedure);
                //Clean new line off end of prologue:
                for (int i = 0; i < maxElements; i++)
                {
                    processDefn.Prolog += TM1ValStringGet(TM1ValArrayGet(hPrologProcedure, i + 1));
                    if (i < (maxElements - 1))
                    {
                        processDefn.Prolog += Environment.NewLine;
                    }
                }
                // Trim removes surrounding whitespace, and TrimEnd then drops any trailing tab,
                // line-break, form-feed or vertical-tab characters.
                processDefn.Prolog = processDefn.Prolog.Trim().TrimEnd('\t', '\n', '\r', '\f', '\v');

                //MetaData
                IntPtr hMetaDataProcedure = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessMetaDataProcedure());
                // The metadata tab is read and joined the same way as the prolog.
                maxElements = TM1ValArrayMaxSize(hMetaDataProcedure);
                //Clean new line off end of metadata:      
                for (int i = 0; i < maxElements; i++)
                {
                    processDefn.MetaData += TM1ValStringGet(TM1ValArrayGet(hMetaDataProcedure, i + 1));
                    if (i < (maxElements - 1))
                    {
                        processDefn.MetaData += Environment.NewLine;
                    }
                }
                // Trimming is the same as for the prolog.
                processDefn.MetaData = processDefn.MetaData.Trim().TrimEnd('\t', '\n', '\r', '\f', '\v');

                //Data
                IntPtr hDataProcedure = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessDataProcedure());
                // The data tab is read and joined the same way as the prolog.
                maxElements = TM1ValArrayMaxSize(hDataProcedure);
                //Clean new line off end of data tab:
                for (int i = 0; i < maxElements; i++)
                {
                    processDefn.Data += TM1ValStringGet(TM1ValArrayGet(hDataProcedure, i + 1));
                    if (i < (maxElements - 1))
                    {
                        processDefn.Data += Environment.NewLine;
                    }
                }
                // Trimming is the same as for the prolog.
                processDefn.Data = processDefn.Data.Trim().TrimEnd('\t', '\n', '\r', '\f', '\v');

                //Epilog
                IntPtr hEpilogProcedure = TM1ObjectPropertyGet(hVal, hProcess, TM1ProcessEpilogProcedure());
                // The epilog tab is read and joined the same way as the prolog.
                maxElements = TM1ValArrayMaxSize(hEpilogProcedure);
                //Clean new line off end of epilogue:
                for (int i = 0; i < maxElements; i++)
                {
                    processDefn.Epilog += TM1ValStringGet(TM1ValArrayGet(hEpilogProcedure, i + 1));
                    if (i < (maxElements - 1))
                    {
                        processDefn.Epilog += Environment.NewLine;
                    }
                }
                // Trimming is the same as for the prolog.
                processDefn.Epilog = processDefn.Epilog.Trim().TrimEnd('\t', '\n', '\r', '\f', '\v');                
                #endregion
            }
            catch (Exception e)
            {
                // A caught exception replaces any earlier warning, and the returned definition
                // keeps whatever was filled in before the failure.
                if (errorInfo != null)
                {
                    errorInfo = new Error("W-ESAPI-PROC-0001", e.Message, e);
                }
            }
            finally
            {
                // The pool is destroyed here unless the not-found path already destroyed it and
                // zeroed the handle.
                if (hVal != IntPtr.Zero)
                {
                    TM1ValPoolDestroy(hVal);
                }
            }

            // A definition is returned whether reading completed, failed part way or found no
            // process.
            return processDefn;
        }

        /// <summary>
        /// Create or modify an existing process on the TM1 server.
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="processDefn"></param>
        /// <param name="saveIfInvalid"></param>
        public void TM1ProcessCreateByDefn(string processName, ESProcessDefn processDefn, bool saveIfInvalid)
        {
            // A local null Error is passed and dropped after the call, so nothing the callee sets
            // in it reaches this caller.
            Error errorInfo = null;
            TM1ProcessCreateByDefn(processName, processDefn, saveIfInvalid, ref errorInfo);
        }

        /// <summary>
        /// Create or modify an existing process on the TM1 server.
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="processDefn"></param>
        /// <param name="saveIfInvalid"></param>
        /// <param name="errorInfo"></param>
        public void TM1ProcessCreateByDefn(string processName, ESProcessDefn processDefn, bool saveIfInvalid, ref Error errorInfo)
        {
            // A null ErrorList is forwarded, and any list the callee assigns is dropped when this
            // method returns.
            ErrorList errorList = null;
            TM1ProcessCreateByDefn(processName, processDefn, saveIfInvalid, ref errorList, ref errorInfo);      
        }

        /// <summary>
        /// Create or modify an existing process on the TM1 server.
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="processDefn"></param>
        /// <param name="saveIfInvalid"></param>
        /// <param name="errorList"></param>
        public void TM1ProcessCreateByDefn(string processName, ESProcessDefn processDefn, bool saveIfInvalid, ref ErrorList errorList)
        {
            // A local null Error is forwarded, so only errorList carries results back to the
            // caller.
            Error errorInfo = null;
            TM1ProcessCreateByDefn(processName, processDefn, saveIfInvalid, ref errorList, ref errorInfo);     
        }
        #endregion
    }
}
