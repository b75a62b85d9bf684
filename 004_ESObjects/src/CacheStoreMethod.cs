namespace ESObjects
{
    /// <summary>
    /// Where cached data is kept between requests.
    /// </summary>
    public enum CacheStoreMethod
    {
        InMemory, OnDisk, SQLite, Delivered,
        // Other names for the members above, as callers use them.
        Disk = OnDisk, File = OnDisk, SQLiteDB = SQLite
    }
}
