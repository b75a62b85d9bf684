/*
 * Process variable kinds, where String is 0 and Numeric is 1.
 */
using System;


namespace ESObjects
{
    public enum ESProcessVarType
    {
        String,
        Numeric
    }
}
