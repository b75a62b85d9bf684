using System.Web;
using System.Web.Script.Serialization;

namespace ESObjects
{
    public enum SQLObjectType
    {
        /// <summary>
        /// Kinds of database object; Unknown is the default value.
        /// </summary>
        Unknown, Table, View, StoredProcedure
    }
}
