/*
 * Two settings for when a cache refresh happens: on data change, or by duration.
 */
namespace ESObjects
{
    public enum CacheRefresh
    {
        OnDataChange, Duration
    }
}
