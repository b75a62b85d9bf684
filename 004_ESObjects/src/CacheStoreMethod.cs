namespace ESObjects
{
    /// <summary>
    /// Where cached data is kept between requests.
    /// </summary>
    public enum CacheStoreMethod
    {
        InMemory, OnDisk, SQLite
    }
}
