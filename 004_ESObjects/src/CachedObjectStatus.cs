namespace ESObjects
{
    /// <summary>
    /// Lifecycle states of a cached object, including failure.
    /// </summary>
    public enum CachedObjectStatus
    {
        Waiting, Loading, Loaded, Refreshing, Error
    }
}
