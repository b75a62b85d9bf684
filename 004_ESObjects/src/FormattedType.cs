using System;


namespace ESObjects
{
    /// <summary>
    /// Display type used when values are formatted.
    /// </summary>
    public enum FormattedType
    {
        Unknown, String, Numeric, Date, Boolean, DateTime, Time, Currency, Percent
    }
}
