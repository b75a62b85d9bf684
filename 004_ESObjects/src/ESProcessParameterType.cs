using System;


namespace ESObjects
{
    public enum ESProcessParameterType
    {
        /// <summary>
        /// Unknown is 0, so an unset value reads as Unknown.
        /// </summary>
        Unknown,Numeric,String,
        // Other names for the members above, as callers use them.
        NUMERIC = Numeric, STRING = String, Any = Unknown
    }
}
