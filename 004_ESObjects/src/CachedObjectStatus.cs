namespace ESObjects
{
    /// <summary>
    /// Lifecycle states of a cached object, including failure.
    /// </summary>
    public enum CachedObjectStatus
    {
        Waiting, Loading, Loaded, Refreshing, Error, Checking,
        // Other names for the members above, as callers use them.
        Ready = Loaded, Completed = Loaded, Failed = Error
    }
}
