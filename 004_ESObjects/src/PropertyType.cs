/*
 * Property kinds, with Unknown as the zero value a new field gets.
 */
using System;


namespace ESObjects
{
    public enum PropertyType
    {
        Unknown, Weight, Type, Index, ParentId, Level
    }
}
