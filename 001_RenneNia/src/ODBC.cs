using System;
using System.Data;
using System.Data.Odbc;

namespace RenneNia
{
    /// <summary>
    /// Queries an ODBC data source, named by its DSN or by a full connection string.
    /// </summary>
    public class ODBC
    {
        private readonly string _connectionString;

        public ODBC(string dsn)
        {
            _connectionString = dsn.Contains("=") ? dsn : "DSN=" + dsn;
        }

        /// <summary>
        /// Runs a query; closing the reader closes its connection.
        /// </summary>
        public IDataReader this[string sql]
        {
            get
            {
                var connection = new OdbcConnection(_connectionString);
                connection.Open();
                try
                {
                    return new OdbcCommand(sql, connection).ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch
                {
                    connection.Dispose();
                    throw;
                }
            }
        }
    }
}
