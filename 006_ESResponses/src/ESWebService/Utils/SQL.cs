/*
 * Runs queries and stored procedures and reads schema metadata through any ADO.NET provider picked
 * by the type argument T, which needs a parameterless constructor; the schema methods also cast it
 * to DbConnection. Every method opens its own connection from the given connection string and
 * disposes it before returning. Schema rows are read by position, taking the third column as the
 * object name and the fourth as the table type.
 */
using ESObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.Security;

namespace ESWebService.Utils
{
    /// <summary>
    /// Two rows are equal when they have the same length and each position is either null in both
    /// or has matching ToString text.
    /// </summary>
    class SqlRowComparer : IEqualityComparer<List<ESDataColumn>>
    {
        public Boolean Equals(List<ESDataColumn> x, List<ESDataColumn> y)
        {
            if (x.Count != y.Count)
                return false;
            for (int i = 0; i < x.Count; i++)
            {
                if (x[i] == null || y[i] == null)
                {
                    // At least one is null; equal only if both are
                    if (!(x[i] == null && y[i] == null))
                        return false;
                }
                else
                {
                    // x and y both have a value
                    if (!x[i].ToString().Equals(y[i].ToString()))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The hash joins the text of each non-null Value, skipping null columns and null values,
        /// so rows a|bc and ab|c share a hash and Equals decides between them.
        /// </summary>
        public int GetHashCode(List<ESDataColumn> row)
        {
            String hashCode = "";
            foreach (var column in row)
            {
                if (column != null && column.Value != null)
                    hashCode += column.Value.ToString();
            }
            return hashCode.GetHashCode();
        }
    }

    public class SQL
    {
        public static DataTable RunQuery<T>(String connString, String query) where T : IDbConnection, new()
        {
            using (IDbConnection conn = new T())
            {
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = query;
                    // The command's Connection is the conn created above, so the connection string
                    // is set and the connection opened through it before the reader runs;
                    // DataTable.Load pulls every row into memory.
                    command.Connection.ConnectionString = connString;
                    command.Connection.Open();
                    DataTable dt = new DataTable();
                    dt.Load(command.ExecuteReader());
                    return dt;
                }
            }
        }
        public static DataTable StoredProcedureExecute<T>(String connString, String procedureName, List<ESWebMethodParameter> parameters) where T : IDbConnection, new()
        {
            using (IDbConnection conn = new T())
            {
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = procedureName;
                    command.CommandType = CommandType.StoredProcedure;
                    command.Connection.ConnectionString = connString;
                    command.Connection.Open();

                    foreach (var param in parameters)
                    {
                        var currentParam = command.CreateParameter();
                        currentParam.ParameterName = param.Name;
                        // Each parameter is bound by name with its DefaultValue as the value;
                        // StoredProcedureParametersGet fills only Name, so those parameters pass
                        // whatever DefaultValue they start with unless the caller sets it.
                        currentParam.Value = param.DefaultValue;
                        command.Parameters.Add(currentParam);
                    }
                    DataTable dt = new DataTable();
                    dt.Load(command.ExecuteReader());
                    return dt;
                }
            }
        }
        public static ESList ViewNamesGet<T>(String connString, List<ESPublishedSQL> publishedODBCs) where T : IDbConnection, new()
        {
            return TableNamesGet<T>(connString, publishedODBCs, true);
        }
        public static ESList TableNamesGet<T>(String connString, List<ESPublishedSQL> publishedODBCs) where T : IDbConnection, new()
        {
            return TableNamesGet<T>(connString, publishedODBCs, false);
        }
        /// <summary>
        /// Lists either only views or only non-views, meaning base and any other table types, from
        /// the Tables schema, each as an SQLTable item whose HasChildren marks a published
        /// non-library ODBC definition naming it as parent, compared case-insensitively.
        /// </summary>
        private static ESList TableNamesGet<T>(String connString, List<ESPublishedSQL> publishedODBCs, bool returnViews) where T : IDbConnection, new()
        {
            ESList tables = new ESList();
            using (IDbConnection conn = new T())
            {
                DbConnection dbConn = conn as DbConnection;
                dbConn.ConnectionString = connString;
                dbConn.Open();

                DataTable schemaTable = dbConn.GetSchema("Tables");

                foreach (DataRow row in schemaTable.Rows)
                {
                    string tableName = (string)row[2];
                    bool HasChildren = false;

                    // TABLE_TYPE (Tables = BASE TABLE, Views = VIEW)
                    var isView = row[3].ToString().ToLower() == "view";

                    // The test reduces to isView == returnViews: with returnViews true a VIEW row
                    // passes both halves and a BASE TABLE row fails the first, and with false the
                    // reverse holds.
                    if ((isView || !returnViews) && ((!isView) || returnViews))
                    {
                        if (publishedODBCs != null && publishedODBCs.Exists(x => x.ODBCDefn != null && !x.ODBCDefn.IsSqlLibrary && !String.IsNullOrEmpty(x.ODBCDefn.ParentName) && x.ODBCDefn.ParentName.ToLower() == tableName.ToLower()))
                            HasChildren = true;
                        tables.Items.Add(new ESListItem()
                        {
                            Name = tableName,
                            Type = ESObjectType.SQLTable,
                            HasChildren = HasChildren
                        });
                    }
                }
            }
            return tables;
        }

        /// <summary>
        /// Every procedure in the Procedures schema is listed as an SQLTable item, flagged
        /// HasChildren when a published stored procedure definition has the same name ignoring
        /// case.
        /// </summary>
        public static ESList StoredProcedureNamesGet<T>(String connString, List<ESPublishedStoredProc> publishedStoredProcs) where T : IDbConnection, new()
        {
            ESList tables = new ESList();
            using (IDbConnection conn = new T())
            {
                DbConnection dbConn = conn as DbConnection;
                dbConn.ConnectionString = connString;
                dbConn.Open();

                DataTable schemaTable = dbConn.GetSchema("Procedures");

                foreach (DataRow row in schemaTable.Rows)
                {
                    string procName = (string)row[2];
                    bool HasChildren = false;

                    if (publishedStoredProcs != null && publishedStoredProcs.Exists(x => x.StoredProcDefn != null && !String.IsNullOrEmpty(x.StoredProcDefn.Name) && x.StoredProcDefn.Name.ToLower() == procName.ToLower()))
                        HasChildren = true;

                    tables.Items.Add(new ESListItem()
                    {
                        Name = procName,
                        Type = ESObjectType.SQLTable,
                        HasChildren = HasChildren
                    });
                }
            }
            return tables;
        }
        public static List<string> ColumnNamesGet<T>(String connString, String parentName) where T : IDbConnection, new()
        {
            List<string> columns = new List<string>();
            using (IDbConnection conn = new T())
            {
                //Create array of restrictions 
                String[] restrictions = { null, null, parentName, null };

                //Get information about table's columns and return as a collection
                DbConnection dbConn = conn as DbConnection;
                dbConn.ConnectionString = connString;
                dbConn.Open();
                columns = dbConn.GetSchema("Columns", restrictions)
                    .AsEnumerable()
                    .Select(s => s.Field<string>("Column_Name")).ToList();
            }
            return columns;
        }
        public static List<ESWebMethodParameter> StoredProcedureParametersGet<T>(String connString, String storedProcName) where T : IDbConnection, new()
        {
            List<ESWebMethodParameter> parameters = new List<ESWebMethodParameter>();
            using (IDbConnection conn = new T())
            {
                //Create array of restrictions 
                String[] restrictions = { null, null, storedProcName, null };

                //Get information about the procedure's parameters
                DbConnection dbConn = conn as DbConnection;
                dbConn.ConnectionString = connString;
                dbConn.Open();
                foreach (DataRow row in dbConn.GetSchema("ProcedureParameters", restrictions).Rows)
                {
                    var param = new ESWebMethodParameter();
                    // The eighth column of each ProcedureParameters row is taken as the parameter
                    // name, and no other field is copied.
                    param.Name = (String)row[7];
                    // All values are defaulted to null apparently
                    parameters.Add(param);
                }
            }
            return parameters;
        }
        public static SQLObjectType ObjectTypeGet<T>(String connString, String objectName) where T : IDbConnection, new()
        {
            // A null or empty name returns None without opening a connection. Otherwise tables and
            // views are searched first and procedures second, so a name shared by both reports the
            // table or view, and no match gives None.
            if (String.IsNullOrEmpty(objectName))
                return SQLObjectType.None;
            using (IDbConnection conn = new T())
            {
                DbConnection dbConn = conn as DbConnection;
                dbConn.ConnectionString = connString;
                dbConn.Open();

                DataTable schemaTable;
                try
                {
                    schemaTable = dbConn.GetSchema("Tables");
                }
                catch (ArgumentNullException)
                {
                    // Mono's ODBC provider has no schema collections; there the type stays unknown.
                    return SQLObjectType.None;
                }

                foreach (DataRow row in schemaTable.Rows)
                {
                    if (((String)row[2]).ToLower() == objectName.ToLower())
                    {
                        // TABLE_TYPE (Tables = BASE TABLE, Views = VIEW)
                        var isView = row[3].ToString().ToLower() == "view";
                        if (isView)
                            return SQLObjectType.View;
                        else
                            return SQLObjectType.Table;
                    }
                }

                foreach (DataRow row in dbConn.GetSchema("Procedures").Rows)
                {
                    if (((String)row[2]).ToLower() == objectName.ToLower())
                        return SQLObjectType.StoredProc;
                }
            }
            return SQLObjectType.None;
        }
    }
}
