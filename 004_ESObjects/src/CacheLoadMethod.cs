namespace ESObjects
{
    /// <summary>
    /// When a cached object is first filled.
    /// </summary>
    public enum CacheLoadMethod
    {
        OnStartup, OnDemand
    }
}
