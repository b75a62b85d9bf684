using System;
using System.Web;
using System.Web.Script.Serialization;

namespace ESObjects
{
    /// <summary>
    /// Unknown is 0, so an unset value reads as Unknown rather than String.
    /// </summary>
    public enum TM1DataType
    {
        /// <summary>
        /// unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// string
        /// </summary>
        String,
        /// <summary>
        /// numeric
        /// </summary>
        Numeric,
        // Other names for the members above, as callers use them.
        Default = Unknown
    }
}
