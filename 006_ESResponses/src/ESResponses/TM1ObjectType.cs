/*
 * Lists TM1 object kinds, with None for no object.
 */
namespace ESResponses
{
    public enum TM1ObjectType
    {
        None,
        View,
        Process,
        Subset,
        Chore
    }
}
