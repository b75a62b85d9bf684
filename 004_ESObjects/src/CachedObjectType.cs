/*
 * Two kinds of cached object: a view or a dimension.
 */
namespace ESObjects
{
    public enum CachedObjectType
    {
        View, Dimension
    }
}
