using ESObjects;
using ESResponses;
using ESWebService.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace ESWebService
{
    /// <summary>
    /// One row of a published view's package as ESViewBySql reads it: the members of the row's
    /// JSON, one at a time, in the order the response writes them.
    /// </summary>
    public class ESResponseDataRow
    {
        private string _json;
        private List<object> _values;
        private int _next;

        public ESWeb ViewBySql { get; set; }

        public ESViewBySqlResponse ViewBySqlResponse { get; set; }

        public string json
        {
            get { return _json; }
            set { _json = value; _values = null; }
        }

        /// <summary>
        /// The next member of the row: its value, and its text in DisplayName ("" for null).
        /// </summary>
        public ESDataColumnInfo ESDataRow_NextMemberFormatted(Stream package)
        {
            if (_values == null)
            {
                var members = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(_json) as IDictionary<string, object>;
                _values = members == null ? new List<object>() : members.Values.ToList();
                _next = 0;
            }

            object value = _next < _values.Count ? _values[_next] : null;
            _next++;
            return new ESDataColumnInfo() { Value = value, DisplayName = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "" };
        }
    }

    public partial class ESWeb
    {
        /// <summary>
        /// The value of a query's expression column, such as "25 * 12" or a scalar function; with
        /// isExpression false the text is the value.
        /// </summary>
        private object EvaluateQueryParameter(string expression, bool isExpression)
        {
            return isExpression ? SQLScalarFunctions.EvaluateColumn(expression, null, this) : expression;
        }
    }
}
