namespace ESObjects
{
    /// <summary>
    /// Explicit values keep stored or transmitted numbers stable; new kinds should append, never
    /// renumber.
    /// </summary>
    public enum ESApplicationType
    {
        Unknown = 0,
        Blob = 1,
        Chore = 2,
        Cube = 3,
        Dimension = 4,
        BlobExternal = 5,
        Folder = 6,
        FolderExternal = 7,
        FolderReference = 8,
        Process = 9,
        Subset = 10,
        View = 11,
        URL = 12,
        URLExternal = 13,
        WebFolderExternal = 14,
        WebFileExternal = 15,
        WebFolderReference = 16
    }
}
