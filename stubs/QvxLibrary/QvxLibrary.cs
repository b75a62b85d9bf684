// Stand-in for QlikView's QVX SDK (QlikView.Qvx.QvxLibrary), which can't be had. Only the members
// the connector calls are here. QlikView is the host and is not rebuilt: Run(parent, pipe) only
// records that the host started the connector. RunStandalone does a standalone run for real: it
// asks for a connection string and a SELECT when none is given, opens the connection, extracts
// the query and writes the rows to a QVX file through 005's writer.
using System;
using System.Collections.Generic;
using System.Linq;
using DrameVel;

namespace QlikView.Qvx.QvxLibrary
{
    public enum QvxFieldType
    {
        QVX_TEXT = 5
    }

    public enum QvxNullRepresentation
    {
        QVX_NULL_FLAGGED_SUFFIX = 1
    }

    public enum FieldAttrType
    {
        UNKNOWN,
        ASCII
    }

    public class QvxField
    {
        public QvxField(string fieldName, QvxFieldType type, QvxNullRepresentation nullRepresentation, FieldAttrType attributeType)
        {
            FieldName = fieldName;
            Type = type;
            NullRepresentation = nullRepresentation;
            AttributeType = attributeType;
        }

        public string FieldName { get; private set; }
        public QvxFieldType Type { get; private set; }
        public QvxNullRepresentation NullRepresentation { get; private set; }
        public FieldAttrType AttributeType { get; private set; }
    }

    /// <summary>One row: a value for each field.</summary>
    public class QvxDataRow
    {
        private readonly Dictionary<QvxField, object> _values = new Dictionary<QvxField, object>();

        public object this[QvxField field]
        {
            get { object value; return _values.TryGetValue(field, out value) ? value : null; }
            set { _values[field] = value; }
        }
    }

    public class QvxTable
    {
        public delegate IEnumerable<QvxDataRow> GetRowsHandler();

        public string TableName { get; set; }
        public QvxField[] Fields { get; set; }
        public GetRowsHandler GetRows { get; set; }
    }

    /// <summary>The table an extraction answers with.</summary>
    public class QvxDataTable
    {
        public QvxDataTable(QvxTable table)
        {
            Table = table;
        }

        public QvxTable Table { get; private set; }
    }

    public abstract class QvxConnection
    {
        /// <summary>The connection string's "key=value" pairs.</summary>
        public Dictionary<string, string> MParameters { get; set; } = new Dictionary<string, string>();

        public List<QvxTable> MTables { get; set; }

        public abstract void Init();

        public abstract QvxDataTable ExtractQuery(string query, List<QvxTable> tables);
    }

    public abstract class QvxServer
    {
        /// <summary>The host's window, that dialogs are owned by.</summary>
        public IntPtr MParentWindow { get; set; }

        public abstract QvxConnection CreateConnection();

        public abstract string CreateConnectionString();

        public abstract string CreateSelectStatement();

        public virtual string CustomCaption
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Started by QlikView with its window and pipe: the pipe protocol belongs to the host and
        /// is not rebuilt.
        /// </summary>
        public void Run(string parentWindow, string pipeName)
        {
            long handle;
            MParentWindow = long.TryParse(parentWindow, out handle) ? new IntPtr(handle) : IntPtr.Zero;
            Console.Error.WriteLine("QVX host pipe [" + pipeName + "] is not served by this stand-in.");
        }

        /// <summary>
        /// A run without the host: the rows of the query over the connection are written to the
        /// QVX file. A connection string or query that is not given is asked for; a cancelled
        /// request ends the run.
        /// </summary>
        public void RunStandalone(string connectionString, string pipeName, string query, string qvxFileName, string tableName)
        {
            if (String.IsNullOrEmpty(connectionString))
                connectionString = CreateConnectionString();
            if (String.IsNullOrEmpty(connectionString))
                return;

            QvxConnection connection = CreateConnection();
            connection.MParameters = ParseConnectionString(connectionString);
            connection.Init();

            if (String.IsNullOrEmpty(query))
                query = CreateSelectStatement();
            if (String.IsNullOrEmpty(query))
                return;

            QvxTable table = connection.ExtractQuery(query, connection.MTables).Table;
            var document = new QvxDocument(String.IsNullOrEmpty(tableName) ? table.TableName : tableName);
            foreach (QvxField field in table.Fields)
            {
                document.AddFieldHeader(new QvxFieldHeader
                {
                    FieldName = field.FieldName,
                    Type = QvxFieldHeader.QvxFieldType.QVX_TEXT,
                    Extent = QvxFieldHeader.QvxFieldExtent.QVX_ZERO_TERMINATED,
                    NullRepresentation = QvxFieldHeader.QvxNullRepresentation.QVX_NULL_NEVER,
                    CodePage = "65001",
                    ByteWidth = 1
                });
            }
            foreach (QvxDataRow row in table.GetRows())
            {
                document.AddDataRow(new QvxRow(table.Fields.Select(f => Convert.ToString(row[f]) ?? "")));
            }
            document.WriteQvxFile(qvxFileName);
        }

        public static Dictionary<string, string> ParseConnectionString(string connectionString)
        {
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in connectionString.Split(';'))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0)
                    parameters[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1);
            }
            return parameters;
        }
    }
}
