/*
 * Value kinds for a chore parameter: numeric or string.
 */
using System;


namespace ESObjects
{
    public enum ChoreParamType
    {
        Numeric, String
    }
}
