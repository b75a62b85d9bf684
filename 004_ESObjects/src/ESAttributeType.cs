using System;
using System.Web;
using System.Web.Script.Serialization;


namespace ESObjects
{
    /// <summary>
    /// Order gives implicit values 0 to 3; reordering changes stored numbers.
    /// </summary>
    public enum ESAttributeType
    {
        /// <summary>
        /// String attribute
        /// </summary>
        String,
        /// <summary>
        /// Alias attribute
        /// </summary>
        Alias,
        /// <summary>
        /// Numeric attribute
        /// </summary>
        Numeric,
        /// <summary>
        /// Date attribute
        /// </summary>
        Date,
        None,
        // Other names for the members above, as callers use them.
        STRING = String, Integer = Numeric, Measure = Numeric, Other = None
    }
}
