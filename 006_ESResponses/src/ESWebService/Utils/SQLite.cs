/*
 * Manages one shared SQLite connection to an es.db file and offers table helpers on it: listing,
 * creating, renaming and dropping tables, running raw queries and reading column info. Most
 * helpers take an optional mutex; when it is given, the call runs under a lock on that object. A
 * per-table reference count tracks which tables are in use. Plain rows are queued per thread and
 * written in batches inside one transaction. View rows are instead written one at a time through a
 * caller-supplied command whose parameters are rebuilt on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using ESObjects;

namespace ESWebService.Utils
{
    public class SQLite
    {
        /// <summary>
        /// Guards every read and write of _tablesInUse, since a Hashtable is not safe for
        /// concurrent writers.
        /// </summary>
        private static object _tablesInUseLock;
        /// <summary>
        /// Maps a table name to a boxed int use count; an entry exists only while its count is
        /// above zero.
        /// </summary>
        private static Hashtable _tablesInUse;
        private static SQLiteConnection _sharedConnection;

        public static SQLiteConnection SharedConnection
        {
            // Creates the connection lazily if the static constructor failed or left it null, and
            // reopens it if it was closed, so callers always receive an open connection.
            get
            {
                if (_sharedConnection == null)
                {
                    try
                    {
                        _sharedConnection = ConnectionCreate(true);
                    }
                    catch (Exception ex)
                    {
                        // Only the inner message is kept; the original exception and its stack
                        // trace are not attached.
                        throw new Exception($"Unable to create shared connection. {ex.Message}");
                    }
                }

                if (_sharedConnection.State != ConnectionState.Open)
                {   
                    _sharedConnection.Open();
                }

                return _sharedConnection;
            }
        }

        static SQLite()
        {
            _tablesInUseLock = new object();
            _tablesInUse = new Hashtable();
            _sharedConnection = null;
            // Errors are swallowed here so that type initialization does not fail; the
            // SharedConnection getter tries again on first use and reports the error then.
            try
            {
                _sharedConnection = ConnectionCreate(true);
            }
            catch 
            {
            }
        }

        public static void Shutdown()
        {
            // Any error is ignored, including the case where no connection was ever created and
            // the field is null.
            try
            {
                _sharedConnection.Close();
                _sharedConnection.Dispose();
            }
            catch
            {
            }
        }

        public static bool IsTableInUse(string tableName)
        {
            // A name that has no entry counts as not in use; because Decrement removes entries at
            // zero, the count check only matters for stored values.
            lock (_tablesInUseLock)
            {
                if (_tablesInUse.ContainsKey(tableName))
                {
                    return (int) _tablesInUse[tableName] > 0;
                }
            }

            return false;
        }

        public static void IncrementTableRefCount(string tableName)
        {
            // Every Increment should be paired with a Decrement so that the entry is removed
            // again.
            lock (_tablesInUseLock)
            {
                if (_tablesInUse.ContainsKey(tableName))
                {
                    var ui = (int) _tablesInUse[tableName];
                    ui++;
                    _tablesInUse[tableName] = ui;
                }
                else
                {
                    _tablesInUse[tableName] = 1;
                }
            }
        }

        public static void DecrementTableRefCount(string tableName)
        {
            lock (_tablesInUseLock)
            {
                // Decrementing a name that has no entry does nothing, so the count never goes
                // below zero.
                if (_tablesInUse.ContainsKey(tableName))
                {
                    var ui = (int)_tablesInUse[tableName];
                    ui--;
                    // Removing the entry at zero keeps the table small and makes ContainsKey mean
                    // "in use".
                    if (ui <= 0)
                    {
                        _tablesInUse.Remove(tableName);
                    }
                    else
                    {
                        _tablesInUse[tableName] = ui;
                    }
                }
            }
        }

        /// <summary>
        /// The match ignores case, so "Orders" finds "orders"; null or empty names in the list are
        /// skipped.
        /// </summary>
        public static bool TableExists(string name, object mutex = null)
        {
            var tableNames = TableNamesGet(mutex);
            bool result;
            if (mutex != null)
            {
                lock (mutex)
                {
                    result = tableNames.Exists(x => !String.IsNullOrEmpty(x) && x.ToLower() == name.ToLower());
                }
            }
            else
            {
                result = tableNames.Exists(x => !String.IsNullOrEmpty(x) && x.ToLower() == name.ToLower());
            }
            return result;
        }

        private static List<String> tableNamesGet()
        {
            var tableNames = new List<string>();
            var dataTable = new DataTable();
            // sqlite_master lists each table once; ORDER BY 1 sorts the result by name.
            string strCmd = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY 1";

            // The read runs in a short transaction on the shared connection and is committed once
            // every name has been copied.
            using (SQLiteTransaction dbTransaction = SharedConnection.BeginTransaction())
            {
                using (SQLiteCommand sqLiteCommand = new SQLiteCommand(strCmd, SharedConnection, dbTransaction))
                {
                    using (SQLiteDataReader dataReader = sqLiteCommand.ExecuteReader())
                    {
                        dataTable.Load(dataReader);
                        foreach (DataRow row in dataTable.Rows)
                        {
                            // Column 0 is the only selected column, name.
                            tableNames.Add(row.ItemArray[0].ToString());
                        }
                    }
                }
                dbTransaction.Commit();
            }

                return tableNames;
        }

        public static List<string> TableNamesGet(object mutex = null)
        {
            if (mutex != null)
            {
                lock (mutex)
                {
                    var tableNames = tableNamesGet();
                    return tableNames;
                }
            }
            else
            {
                return tableNamesGet();
            }
        }

        private static void runCmd(string command)
        {
            using (var dbCommand = new SQLiteCommand(command, SharedConnection))
            {
                dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any inner quote, so a"b becomes "a""b"; this
        /// lets names with spaces or keywords be used as identifiers.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static void DropTable(string tableName, object mutex = null)
        {
            RunCommand("DROP TABLE IF EXISTS " + QuoteIdentifier(tableName), mutex);
        }

        /// <summary>
        /// The statement comes complete from the caller; tableName is not used to build it.
        /// </summary>
        public static void CreateTable(string command, string tableName, object mutex = null)
        {
            RunCommand(command, mutex);
        }

        public static void RenameTable(string oldName, string newName, object mutex = null)
        {
            // When newName already exists the call does nothing and raises no error, so the caller
            // cannot tell whether the rename happened.
            if (!TableExists(newName, mutex))
            {
                RunCommand("alter table " + QuoteIdentifier(oldName) + " rename to " + QuoteIdentifier(newName), mutex);
            }
        }

        public static void RunCommand(string command, object mutex = null)
        {
            if (mutex != null)
            {
                lock (mutex)
                {
                    runCmd(command);
                }
            }
            else
            {
                runCmd(command);
            }
        }

        public static List<ESDataColumnInfo> GetTableInfo(string tableName)
        {
            var tableInfo = new List<ESDataColumnInfo>();
            var dt = RunQuery("PRAGMA table_info(" + QuoteIdentifier(tableName) + ");");
            foreach (DataRow row in dt.Rows)
            {
                // get the column info
                if (row.ItemArray.Length == 6)
                {
                    var tmp = new ESDataColumnInfo();
                    tmp.ColumnType = "Column";
                    // The declared type is compared exactly with "int", so a column declared
                    // "INTEGER" or "INT" is reported as "String".
                    tmp.DataType = row.ItemArray[2].ToString() == "int" ? "Numeric" : "String";
                    tmp.Name = row.ItemArray[1].ToString();
                    tableInfo.Add(tmp);
                }
            }

            return tableInfo;
        }

        public static DataTable RunQuery(string query)
        {
            var tbl = new DataTable();
            // Runs on the shared connection with no lock and no transaction; the full result is
            // loaded into memory before the reader is disposed.
            using (var command = new SQLiteCommand(query, SharedConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    tbl.Load(reader);
                }
            }

            return tbl;
        }

        public static SQLiteConnection ConnectionCreate(bool open=false)
        {
            // The database always lives in es.db under the web data path; the file is created
            // empty if it is missing.
            var file = Path.Combine(PathUtils.ESWebDataPath, "es.db");
            if (!File.Exists(file))
            {
                SQLiteConnection.CreateFile(file);
            }
            // Create an instance of the SQLiteConnectionStringBuilder
            var connectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = file,
                JournalMode = SQLiteJournalModeEnum.Wal,
                Pooling = true,
                PrepareRetries = 3,
                ReadOnly = false
            };
            SQLiteConnection sqliteConnection = new SQLiteConnection(connectionStringBuilder.ConnectionString);
            if (open)
            {
                sqliteConnection.Open();
            }
            return sqliteConnection;
            }

        public static void CreateViewTable(string viewName, List<ESDataColumnInfo> viewColumns, List<String> viewTitles)
        {
            // Each column becomes TEXT for String or Date and REAL otherwise. For example, Name
            // (String), Age (Numeric) and titles [Age, Region] produce CREATE TABLE "v" ("Name"
            // TEXT,"Age" REAL,"Region" TEXT).
            string command = "CREATE TABLE " + QuoteIdentifier(viewName) + " (";
            foreach (var column in viewColumns)
            {
                command += QuoteIdentifier(column.Name) + " ";
                command += (column.DataType == "String" || column.DataType == "Date") ? "TEXT" : "REAL";
                command += ",";
            }

            {
                var unusedSub = new List<string>();

                foreach (var title in viewTitles)
                {
                    // The title check is case sensitive, so a title "age" next to a column "Age"
                    // would add a second column that differs only in case.
                    if (!viewColumns.Exists(x => x.Name.Equals(title)))
                    {
                        command += QuoteIdentifier(title) + " ";
                        command += "TEXT";
                        command += ",";
                    }
                }

                // Removes the trailing comma left by the last column before closing the list.
                command = command.TrimEnd(new[] { ',' });
                command += ")";

                foreach (var title in unusedSub)
                {
                    viewTitles.Remove(title);
                }

                // Create the table
                CreateTable(command, viewName);
            }
        }

        /// <summary>
        /// Each thread keeps its own queue, so rows from parallel loaders do not mix. The field is
        /// created lazily, because a ThreadStatic field starts out null on every thread.
        /// </summary>
        [ThreadStatic]
        private static List<KeyValuePair<string, List<KeyValuePair<string, object>>>> _pendingRows;
        /// <summary>
        /// Sets how many queued rows trigger a write; larger batches mean fewer transactions but
        /// more rows held in memory.
        /// </summary>
        private const int InsertBatchSize = 500;

        /// <summary>
        /// Queues a row of column values for a table and writes the queue every InsertBatchSize
        /// rows; returns the number of rows queued so far. InsertTableValuesFinalize writes the
        /// rest.
        /// </summary>
        public static int InsertTableValues(string tableName, List<KeyValuePair<string, object>> values, int rowIdx)
        {
            if (_pendingRows == null)
            {
                _pendingRows = new List<KeyValuePair<string, List<KeyValuePair<string, object>>>>();
            }
            _pendingRows.Add(new KeyValuePair<string, List<KeyValuePair<string, object>>>(tableName, values));
            // For example, the 500th queued row reaches the limit and flushes all 500 rows at
            // once, leaving an empty queue for the next call.
            if (_pendingRows.Count >= InsertBatchSize)
            {
                InsertTableValuesFinalize(rowIdx + 1);
            }
            return rowIdx + 1;
        }

        /// <summary>
        /// Writes the rows this thread has queued, in one transaction.
        /// </summary>
        public static void InsertTableValuesFinalize(int rowIdx)
        {
            if (_pendingRows == null || _pendingRows.Count == 0)
            {
                return;
            }
            // The lock is taken on the connection object itself, so two threads flushing at the
            // same time write their batches one after another.
            lock (SharedConnection)
            {
                using (var transaction = SharedConnection.BeginTransaction())
                {
                    foreach (var row in _pendingRows)
                    {
                        // Each row gets its own command because rows may target different tables
                        // and use different column sets.
                        using (var command = new SQLiteCommand(SharedConnection))
                        {
                            command.Transaction = transaction;
                            var names = new List<string>();
                            var parameters = new List<string>();
                            foreach (var column in row.Value)
                            {
                                names.Add(QuoteIdentifier(column.Key));
                                // Parameter names are positional (@p0, @p1, …), so values are
                                // bound rather than pasted into the SQL, while names are quoted.
                                parameters.Add("@p" + parameters.Count);
                                command.Parameters.AddWithValue(parameters.Last(), column.Value);
                            }
                            command.CommandText = "insert into " + QuoteIdentifier(row.Key) + " (" + String.Join(",", names) + ") values (" + String.Join(",", parameters) + ")";
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            // The queue is emptied only after the commit; if an insert throws, the rows stay
            // queued for a later flush.
            _pendingRows.Clear();
        }

        public static void InsertViewRow(string viewName, object row, List<ESDataColumnInfo> viewColumns, Hashtable viewTitles, SQLiteCommand insertCommand)
        {
            // write the upsert
            var upsert = "insert into " + QuoteIdentifier(viewName) + " (";
            // Every public property of the row object becomes a column, so the view table must
            // have a column for each one.
            var properties = row.GetType().GetProperties();
            var paramIndex = 0;
            // The caller's command is reused from row to row, so parameters from the previous row
            // must be cleared first.
            insertCommand.Parameters.Clear();

            // Columns first
            foreach (var property in properties)
            {
                upsert += QuoteIdentifier(property.Name);
                upsert += ",";
            }

            // The column list and the value list both enumerate viewTitles.Keys; the Hashtable is
            // not changed in between, so both pass through the keys in the same order.
            foreach (string title in viewTitles.Keys)
            {
                upsert += QuoteIdentifier(title);
                upsert += ",";
            }

            upsert = upsert.TrimEnd(new[] { ',' });
            upsert += ") values (";

            // Column values

            foreach (var property in properties)
            {
                object obj = property.GetValue(row);
                // The property is matched to its column info by name, ignoring case.
                ESDataColumnInfo columnInfo = viewColumns.FirstOrDefault(x => x.Name.ToLower() == property.Name.ToLower());
                string val = obj != null ? obj.ToString() : null;

                // A null value in a non-Numeric column is stored as "0". In a Numeric column, or a
                // property with no column info, null or empty becomes "".
                if (columnInfo != null && columnInfo.DataType != "Numeric")
                {
                    if (val == null)
                    {
                        val = "0";
                    }
                }
                else if (string.IsNullOrEmpty(val))
                {
                    val = "";
                }

                var paramName = "@p" + paramIndex++;
                insertCommand.Parameters.AddWithValue(paramName, val);
                upsert += paramName;
                upsert += ",";
            }

            // Subs followed by
            foreach (string title in viewTitles.Keys)
            {
                // A null title value is stored as an empty string.
                object obj = viewTitles[title];
                string sub = "";
                if (obj != null)
                {
                    sub = obj.ToString();
                }

                var paramName = "@p" + paramIndex++;
                insertCommand.Parameters.AddWithValue(paramName, sub);
                upsert += paramName;
                upsert += ",";
            }

            upsert = upsert.TrimEnd(new[] { ',' });
            upsert += ")";

            insertCommand.CommandText = upsert;
            // Runs with whatever transaction the caller has set on insertCommand; this method does
            // not take a lock.
            insertCommand.ExecuteNonQuery();
        }
    }
}
