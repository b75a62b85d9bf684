using System;
using System.Web;
using System.Web.Script.Serialization;

namespace ESObjects
{
    /// <summary>
    /// Values are implicit by position; append new types at the end.
    /// </summary>
    public enum ESDataType
    {
        Unknown, String, Numeric, Date, Boolean, Time, Currency, Picture,Blob, DateTime, HTML, CSS, JS, Object, URL, Formula, PickList, Percent, Varchar,
        // Other names for the members above, as callers use them.
        NUMERIC = Numeric, Number = Numeric, STRING = String, Undefined = Unknown, Other = Unknown
    }
}
