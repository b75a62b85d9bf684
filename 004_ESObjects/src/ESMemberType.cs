using System;


namespace ESObjects
{
    /// <summary>
    /// Kind of a dimension member or attribute value.
    /// </summary>
    public enum ESMemberType
    {
        Unknown, Consolidated, Numeric, String, Attribute,
        // Other names for the members above, as callers use them.
        Simple = Numeric, Other = Unknown
    }
}
