using System;


namespace ESObjects
{
    /// <summary>
    /// Display type used when values are formatted.
    /// </summary>
    public enum FormattedType
    {
        Unknown, String, Numeric, Date, Boolean, DateTime, Time, Currency, Percent, Mixed,
        // Other names for the members above, as callers use them.
        None = Unknown, other = Unknown, Number = Numeric, numeric = Numeric, Text = String, text = String
    }
}
