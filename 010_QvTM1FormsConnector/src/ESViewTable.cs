/*
 * Builds one QVX table for a TM1 view and supplies its fields and rows. Construction either takes
 * a view definition or asks the web service to resolve one from a SQL query. CreateTable then
 * loads data, from the SQL result set when a query is held and otherwise from the view for the
 * definition, attaches GetRows and computes the fields. CreateFields and GetRows both use the data
 * table whenever one is set, so field positions line up with the values each row writes. All reads
 * go through the WebServiceManager given at construction.
 */
using QlikView.Qvx.QvxLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Parser;
using ESObjects;
using ServiceReference = QvTM1FormsConnector.WebRef;

namespace QvTM1FormsConnector
{
    internal class ESViewTable
    {
        /// <summary>
        /// Service session from the owning connection, used to resolve definitions and to fetch
        /// views or SQL results.
        /// </summary>
        private readonly WebServiceManager _es;
        /// <summary>
        /// Set once by a constructor; CreateTable reads it for the table name and, when no query is
        /// held, for the view to fetch.
        /// </summary>
        private readonly ESViewDefn _defn;

        private QvxTable _table;
        /// <summary>
        /// Read as nested string-keyed dictionaries: a Results entry holding RowSet, whose Rows
        /// entry is an object array of row dictionaries. When set, CreateFields takes field names
        /// from it before falling back to the regular view.
        /// </summary>
        private object _flattenedView;
        private ESView _view = null;
        private string _sql;

        /// <summary>
        /// Set only when a SQL response has results; while set, CreateFields and GetRows use the
        /// positional data-table path instead of _view.
        /// </summary>
        private ESDataTable _dataTable;

        /// <summary>
        /// With a definition the table is built at once; with none, nothing is fetched and GetTable
        /// returns null.
        /// </summary>
        public ESViewTable(WebServiceManager esWeb, ESViewDefn defn = null)
        {
            _es = esWeb;
            if (defn != null)
            {
                _defn = defn;
                CreateTable();
            }
        }

        /// <summary>
        /// Keeps the query so that CreateTable takes the SQL path; the definition resolved from it
        /// supplies only the table name, since the data comes from ESViewBySql.
        /// </summary>
        public ESViewTable(WebServiceManager esWeb, string query)
        {
            _es = esWeb;
            _sql = query;
            ESManager.ESTraceLog.AddItem("Parsing Query", System.Diagnostics.EventLogEntryType.Information);
            // A null definition is logged and reported as an error before any table is built.
            _defn = _es.ViewDefnBySqlGet(_sql);
            if (_defn == null)
            {
                ESManager.ESTraceLog.AddItem("View defn is null", System.Diagnostics.EventLogEntryType.Information);
                throw new Exception("No view definition was found for the query.");
            }
            else
            {
                ESManager.ESTraceLog.AddItem("View defn is not null", System.Diagnostics.EventLogEntryType.Information);
            }
            CreateTable();
        }

        /// <summary>
        /// Returns the table built by the latest CreateTable, or null when the first constructor
        /// got no definition.
        /// </summary>
        public QvxTable GetTable()
        {
            return _table;
        }

        /// <summary>
        /// Each call replaces _table with a new QvxTable named by the definition. Failures inside
        /// the try come from the fetch, an empty SQL response or missing fields. They are rethrown
        /// as a new exception whose message is a fixed prefix followed by the inner message, and
        /// that text is what ExtractQuery logs and passes on.
        /// </summary>
        private void CreateTable()
        {
            _table = new QvxTable();
            _table.TableName = _defn.GetMethodName();
            try
            {
                // A query fills the table from the SQL results; without one, the table holds
                // the view that the definition gives.
                if (_sql == null)
                {
                    _view = _es.ViewByDefnGet(_defn);
                }
                else
                {
                    ESResponses.ESViewBySqlResponse viewResponse = _es.WebService.ESViewBySql(_sql);
                    if (viewResponse == null || viewResponse.Results == null)
                    {
                        throw new Exception("Data table is empty");
                    }

                    _dataTable = viewResponse.Results;
                }
                // No rows are read here: GetRows is attached as the table's row source and reads
                // _dataTable or _view, plus the finished Fields, only when that handler runs.
                _table.GetRows += GetRows;
                _table.Fields = CreateFields();

                // CreateFields logs and swallows its own errors and then returns null, as does the
                // regular-view path when no view loaded. This check is what turns either case into
                // an exception.
                if (_table.Fields == null)
                {
                    throw new Exception("Table fields are empty");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while obtaining view results." + System.Environment.NewLine + "Message : " + ex.Message);
            }
        }

        /// <summary>
        /// Chooses the field source in order: SQL data table, then flattened view, then regular
        /// view. Any exception is logged and null is returned instead of being thrown, which leaves
        /// CreateTable to report it.
        /// </summary>
        public QvxField[] CreateFields()
        {
            ESManager.ESTraceLog.AddItem("Create Fields Enter", System.Diagnostics.EventLogEntryType.Information);
            try
            {
                if (_dataTable != null)
                {
                    return AllFieldsFromDataTable();
                }
                else if (_flattenedView != null)
                {
                    return AllFieldsFromFlattenedView();
                }
                else
                {
                    return AllFieldsFromRegularView();
                }
            }
            catch (Exception ex)
            {
                ESManager.ESTraceLog.AddItem(ex, "Create Fields Failed: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return null;
        }

        /// <summary>
        /// 获取TM1数据
        /// </summary>
        /// <returns></returns>
        private IEnumerable<QvxDataRow> GetRows()
        {
            // A SQL result is handed to GetRowsFromDataTable. Otherwise each view row becomes one
            // QvxDataRow whose values are placed by position, row dimension names first and then
            // column values, using one running index into the table's fields.
            ESManager.ESTraceLog.AddItem("Enter GetViewRows",
                System.Diagnostics.EventLogEntryType.Information);
            if (_dataTable != null)
            {
                return GetRowsFromDataTable();
            }

            var rows = new List<QvxDataRow>();
            var view = _view;
            var viewFields = _table.Fields;
            try
            {
                if (view != null)
                {
                    ESManager.ESTraceLog.AddItem("IsInit = true rowcount = " + view.RowSet.Rows.Count,
                        System.Diagnostics.EventLogEntryType.Information);
                    foreach (var row in view.RowSet.Rows)
                    {
                        ESManager.ESTraceLog.AddItem("ViewRow found",
                            System.Diagnostics.EventLogEntryType.Information);
                        int fieldIdx = 0;
                        var qvRow = new QvxDataRow();
                        QvxField field = null;
                        if(row.RowDimensions != null)
                        {
                            foreach (var rowDim in row.RowDimensions)
                            {
                                ESManager.ESTraceLog.AddItem("Rowdim found",
                                    System.Diagnostics.EventLogEntryType.Information);
                                // fieldIdx is shared between dimensions and columns. A row with 2
                                // row dimensions writes fields 0 and 1, and its first distinct
                                // column goes to field 2. An index past the end of Fields throws,
                                // and the outer catch then returns only the rows completed before
                                // it.
                                field = viewFields[fieldIdx++];
                                if (field == null)
                                {
                                    throw new Exception("Row field mismatch : Count");
                                }

                                // An unnamed member is shown by its ID, and that ID is written
                                // back onto the row dimension object itself.
                                if (string.IsNullOrEmpty(rowDim.Name))
                                {
                                    rowDim.Name = rowDim.ID;
                                }

                                qvRow[field] = rowDim.Name;
                                ESManager.ESTraceLog.AddItem("Rowdim name = " + rowDim.Name, System.Diagnostics.EventLogEntryType.Information);
                            }
                        }

                        // Add the column values
                        var addedIDs = new List<string>();
                        if (row.Columns != null)
                        {
                            foreach (var column in row.Columns)
                            {
                                // Columns are kept once per ID within a row. For IDs A, A, B, the
                                // first A and B fill the next two positions and the second A is
                                // dropped.
                                if (!addedIDs.Contains(column.ID))
                                {
                                    field = viewFields[fieldIdx++];

                                    if (field == null)
                                    {
                                        throw new Exception("Column field mismatch : Count");
                                    }

                                    if (string.IsNullOrEmpty(column.Name))
                                    {
                                        column.Name = column.ID;
                                    }
                                    qvRow[field] = column.Value.ToString();
                                    addedIDs.Add(column.ID);
                                }
                            }
                        }
                        rows.Add(qvRow);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error ends the whole read. It is logged and the rows finished so far are
                // returned instead of the error propagating.
                ESManager.ESTraceLog.AddItem(ex, "GetViewRows Failed", System.Diagnostics.EventLogEntryType.Error);
            }
            return rows;
        }

        /// <summary>
        /// Maps each result row to fields purely by position, which matches AllFieldsFromDataTable
        /// building one field per column in the same order. Example: for columns Region and Amount,
        /// a row with cells East and null gives Region = East and Amount = an empty string.
        /// </summary>
        private IEnumerable<QvxDataRow> GetRowsFromDataTable()
        {
            var rows = new List<QvxDataRow>();
            var viewFields = _table.Fields;
            try
            {
                if (_dataTable != null)
                {
                    foreach (var row in _dataTable.Rows)
                    {
                        int fieldIdx = 0;
                        var qvRow = new QvxDataRow();
                        QvxField field = null;

                        // Add the column values
                        foreach (var column in row)
                        {
                            field = viewFields[fieldIdx++];

                            if (field == null)
                            {
                                throw new Exception("Row field mismatch : Count");
                            }

                            qvRow[field] = column.Value != null ? column.Value.ToString() : "";
                        }
                        rows.Add(qvRow);
                    }
                }
            }
            catch (Exception ex)
            {
                ESManager.ESTraceLog.AddItem(ex, "GetRowsFromDataTable Failed", System.Diagnostics.EventLogEntryType.Error);
            }
            return rows;

        }


        /// <summary>
        /// Stores a new query and rebuilds. CreateTable makes a new QvxTable, so a table obtained
        /// earlier from GetTable is not updated; with a non-null query the data comes from
        /// ESViewBySql.
        /// </summary>
        public void FilterBySQL(string query)
        {
            _sql = query;
            CreateTable();
        }

        private QvxField[] CreateFieldsSQL(string query)
        {
            ESManager.ESTraceLog.AddItem("Enter CreateFieldsSQL", System.Diagnostics.EventLogEntryType.Information);
            var fields = new List<QvxField>();
            var parser = new SqlParser();
            parser.Parse(query);
            foreach (string clause in parser.SelectClauseToColumnNames())
            {
                if (clause == "*")
                {
                    if (_flattenedView != null)
                    {
                        return AllFieldsFromFlattenedView();
                    }
                    else
                    {
                        return AllFieldsFromRegularView();
                    }
                }
                else
                {
                    fields.Add(new QvxField(clause, QvxFieldType.QVX_TEXT, QvxNullRepresentation.QVX_NULL_FLAGGED_SUFFIX,
                        FieldAttrType.ASCII));
                }
            }
            ESManager.ESTraceLog.AddItem("Leave CreateFieldsSQL : View Columns Created = " + fields.Count,
                System.Diagnostics.EventLogEntryType.Information);
            return fields.ToArray();
        }

        private IEnumerable<QvxDataRow> GetRowsFlattened()
        {
            ESManager.ESTraceLog.AddItem("Enter GetViewRowsSQL",
                System.Diagnostics.EventLogEntryType.Information);
            var rows = new List<QvxDataRow>();
            var viewFields = _table.Fields;
            try
            {
                var flattenedView = GetFlattenedRowset();
                if (flattenedView != null)
                {
                    var flatViewDictionary = (IDictionary<string, object>) flattenedView;
                    if (flatViewDictionary.ContainsKey("Rows"))
                    {
                        var rows0 = (object[]) flatViewDictionary["Rows"];
                        if (rows0 != null)
                        {
                            foreach (object row in rows0)
                            {
                                var qvRow = new QvxDataRow();
                                var viewRow = (IDictionary<string, object>) row;
                                for (int i = 0; i < viewFields.Count(); i++)
                                {
                                    QvxField field = null;
                                    try
                                    {
                                        field = viewFields[i];

                                        if (field == null)
                                        {
                                            throw new Exception("Row field mismatch : Count");
                                        }
                                        object test = viewRow[field.FieldName];
                                        qvRow[field] = test != null ? test.ToString() : "";
                                    }
                                    catch (Exception ex)
                                    {
                                        ESManager.ESTraceLog.AddItem(ex, "Row field mismatch", System.Diagnostics.EventLogEntryType.Error);
                                    }
                                }
                                rows.Add(qvRow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ESManager.ESTraceLog.AddItem(ex, "GetViewRowsSQL Failed", System.Diagnostics.EventLogEntryType.Error);
            }
            return rows;
        }

        /// <summary>
        /// Returns the first entry of the flattened row set's Rows array. It returns null when
        /// there is no row set, no Rows key or an empty array, or when a cast fails, which is also
        /// logged.
        /// </summary>
        private object GetFirstFlattenedRow()
        {
            object flattenedView = GetFlattenedRowset();
            try
            {
                if (flattenedView != null)
                {
                    var flatViewDictionary = (IDictionary<string, object>) flattenedView;
                    if (flatViewDictionary.ContainsKey("Rows"))
                    {
                        return ((object[]) flatViewDictionary["Rows"]).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                ESManager.ESTraceLog.AddItem(ex, "GetFirstFlattenedRow Failed",
                    System.Diagnostics.EventLogEntryType.Error);
            }
            return null;
        }



        /// <summary>
        /// Walks _flattenedView as dictionaries, taking the value under Results and then the value
        /// under RowSet. A missing Results key or a value of the wrong type throws inside the try,
        /// is logged and gives null; a Results without RowSet also gives null.
        /// </summary>
        private object GetFlattenedRowset()
        {
            if (_flattenedView != null)
            {
                try
                {
                    var flattenedView = (IDictionary<string, object>) _flattenedView;
                    flattenedView = (IDictionary<string, object>) flattenedView["Results"];
                    if (flattenedView != null)
                    {
                        ESManager.ESTraceLog.AddItem(
                            "Contains Rowset = " + (flattenedView.ContainsKey("RowSet") ? "SUCCESS" : "FAILURE"),
                            System.Diagnostics.EventLogEntryType.Information);
                        if (flattenedView.ContainsKey("RowSet"))
                        {
                            return flattenedView["RowSet"];
                        }
                    }
                }
                catch (Exception ex)
                {
                    ESManager.ESTraceLog.AddItem(ex, "GetFlattenedRowset Failed",
                        System.Diagnostics.EventLogEntryType.Error);
                }
            }
            return null;
        }

        /// <summary>
        /// Creates one text field per column of the SQL result, named after the column and kept in
        /// column order; GetRowsFromDataTable depends on that order.
        /// </summary>
        private QvxField[] AllFieldsFromDataTable()
        {
            var fields = new List<QvxField>();
            if (_dataTable != null)
            {
                foreach (ESDataColumnInfo column in _dataTable.Columns)
                {
                    fields.Add(new QvxField(column.Name, QvxFieldType.QVX_TEXT, QvxNullRepresentation.QVX_NULL_FLAGGED_SUFFIX, FieldAttrType.UNKNOWN));
                }
            }

            return fields.ToArray();
        }

        /// <summary>
        /// Takes field names from the first flattened row only. A row with a RowDimensions array
        /// yields, for each dimension, one field per hierarchy level and then one for the dimension
        /// itself; otherwise each key of the row becomes a field.
        /// </summary>
        private QvxField[] AllFieldsFromFlattenedView()
        {
            ESManager.ESTraceLog.AddItem("AllFieldsFromFlattenedView Enter",
                System.Diagnostics.EventLogEntryType.Information);
            var fields = new List<QvxField>();
            var firstRow = GetFirstFlattenedRow();

            ESManager.ESTraceLog.AddItem("GetFirstFlattenedRow = " + (firstRow == null ? "IsNULL" : "SUCCESS"),
                System.Diagnostics.EventLogEntryType.Information);

            if (firstRow != null)
            {
                var row = (IDictionary<string, object>) firstRow;
                if (row.Keys != null)
                {
                    if (row.Keys.Contains("RowDimensions"))
                    {
                        var rowDims = (object[]) row["RowDimensions"];
                        if (rowDims != null)
                        {
                            foreach (var dims in rowDims)
                            {
                                if (dims != null)
                                {
                                    // Each dimension entry needs DimName and Hierarchy keys. A
                                    // missing key throws here, and CreateFields catches it and
                                    // returns null for the whole field set.
                                    var rowDim = (IDictionary<string, object>) dims;
                                    string dimName = (string) rowDim["DimName"];
                                    var hierlevels = (object[]) rowDim["Hierarchy"];
                                    if (hierlevels != null)
                                    {
                                        int lvl = 1;
                                        foreach (var hier in hierlevels)
                                        {
                                            fields.Add(new QvxField(dimName + ".L" + lvl++,
                                                QvxFieldType.QVX_TEXT,
                                                QvxNullRepresentation.QVX_NULL_FLAGGED_SUFFIX,
                                                FieldAttrType.UNKNOWN));
                                        }
                                    }

                                    fields.Add(new QvxField(dimName, QvxFieldType.QVX_TEXT,
                                        QvxNullRepresentation.QVX_NULL_FLAGGED_SUFFIX,
                                        FieldAttrType.UNKNOWN));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without RowDimensions, every key of the first row becomes a field, in
                        // the dictionary's key order.
                        foreach (string key1 in row.Keys)
                        {
                            fields.Add(new QvxField(key1, QvxFieldType.QVX_TEXT,
                                QvxNullRepresentation.QVX_NULL_FLAGGED_SUFFIX,
                                FieldAttrType.UNKNOWN));
                        }
                    }
                }
            }
            ESManager.ESTraceLog.AddItem("Leave AllFieldsFromFlattenedView : View Columns Created = " + fields.Count,
                System.Diagnostics.EventLogEntryType.Information);
            return fields.ToArray();
        }

        /// <summary>
        /// Builds fields from the view's row template. For each row dimension it adds one field per
        /// hierarchy member, named with a level suffix, and then the dimension's own field; after
        /// that it adds one field per distinct column name. A missing view returns null, which
        /// CreateTable turns into an error.
        /// </summary>
        private QvxField[] AllFieldsFromRegularView()
        {
            ESManager.ESTraceLog.AddItem("AllFieldsFromRegularView Enter",
                System.Diagnostics.EventLogEntryType.Information);
            var fields = new List<QvxField>();
            ESView view = _view;

            if (view == null)
            {
                ESManager.ESTraceLog.AddItem("View Failed to Load",
                    System.Diagnostics.EventLogEntryType.Error);
                return null;
            }

            // Example: dimension Region whose Hierarchy has 2 members gives Region.L1, Region.L2
            // and then Region. A null Hierarchy gives only Region, and a null DimName gives names
            // such as .L1 and an empty field name.
            foreach (ESRowDimension rowDim in view.RowTemplate.RowDimensions)
            {
                string dimName = rowDim.DimName ?? "";
                if (rowDim.Hierarchy != null)
                {
                    int lvl = 1;
                    foreach (ESMember hier in rowDim.Hierarchy)
                    {
                        fields.Add(new QvxField(dimName + ".L" + lvl++, QvxFieldType.QVX_TEXT,
                            QvxNullRepresentation.QVX_NULL_FLAGGED_SUFFIX, FieldAttrType.UNKNOWN));
                    }
                }
                ESManager.ESTraceLog.AddItem("Add Row Column : " + dimName, System.Diagnostics.EventLogEntryType.Information);
                fields.Add(new QvxField(dimName, QvxFieldType.QVX_TEXT,
                    QvxNullRepresentation.QVX_NULL_FLAGGED_SUFFIX, FieldAttrType.ASCII));
            }

            // An unnamed column takes its ID as its name, written back onto the template column,
            // and names already added are skipped. Columns named Sales, Sales, Cost therefore give
            // two fields.
            var addedCols = new List<string>();
            foreach (ESColumn column in view.RowTemplate.Columns)
            {
                if (string.IsNullOrEmpty(column.Name))
                {
                    column.Name = column.ID;
                }
                if (!addedCols.Contains(column.Name))
                {
                    ESManager.ESTraceLog.AddItem("Add Data Column : " + column.Name, System.Diagnostics.EventLogEntryType.Information);

                    fields.Add(new QvxField(column.Name ?? "", QvxFieldType.QVX_TEXT,
                        QvxNullRepresentation.QVX_NULL_FLAGGED_SUFFIX, FieldAttrType.ASCII));
                    addedCols.Add(column.Name);
                }
            }
            ESManager.ESTraceLog.AddItem("Leaving AllFieldsFromRegularView : View Columns Created = " + fields.Count,
                System.Diagnostics.EventLogEntryType.Information);
            return fields.ToArray();
        }

        private object GetValue(object instance, MemberInfo memberInfo)
        {
            object value = null;

            if (memberInfo is FieldInfo)
            {
                value = (memberInfo as FieldInfo).GetValue(instance);
            }
            if (memberInfo is PropertyInfo)
            {
                value = (memberInfo as PropertyInfo).GetValue(instance, null);
            }
            return value;
        }
    }
}
