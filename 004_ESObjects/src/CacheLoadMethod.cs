namespace ESObjects
{
    /// <summary>
    /// When a cached object is first filled.
    /// </summary>
    public enum CacheLoadMethod
    {
        OnStartup, OnDemand, None,
        // Other names for the members above, as callers use them.
        StartupOnly = OnStartup
    }
}
