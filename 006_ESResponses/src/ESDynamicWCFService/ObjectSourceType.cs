/*
 * Lists the kinds of source a value can be read from.
 */
namespace ESDynamicWCFService
{
    public enum ObjectSourceType
    {
        Member,
        Value,
        Attribute,
        Formula,
        ColumnAttribute
    }
}
