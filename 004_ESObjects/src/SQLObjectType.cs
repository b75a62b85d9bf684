using System.Web;
using System.Web.Script.Serialization;

namespace ESObjects
{
    public enum SQLObjectType
    {
        /// <summary>
        /// Kinds of database object; Unknown is the default value.
        /// </summary>
        Unknown, Table, View, StoredProcedure,
        // Other names for the members above, as callers use them.
        None = Unknown, Undefined = Unknown, StoredProc = StoredProcedure
    }
}
