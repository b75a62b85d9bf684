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
        WebFolderReference = 16,
        // Other names for the members above, as callers use them.
        BLOB = Blob, xlBlob = Blob, CHORE = Chore, xlChore = Chore, CUBE = Cube, xlCube = Cube,
        DIMENSION = Dimension, xlDimension = Dimension, EXTERNAL_BLOB = BlobExternal, xlExternal = BlobExternal,
        FOLDER = Folder, xlFolder = Folder, xlExplorer = FolderExternal, xlFolderReference = FolderReference,
        LINK = FolderReference, PROCESS = Process, xlProcess = Process, SUBSET = Subset, xlSubset = Subset,
        VIEW = View, xlView = View, xlURL = URL, xlWebLink = URLExternal, xlUnknown = Unknown,
        None = Unknown, Document = Blob, CubeView = View, Reference = FolderReference, ReferenceFile = WebFileExternal,
        ReferenceFolder = WebFolderExternal, ReferencePath = WebFolderReference, WebFolder = WebFolderReference,
        // The entries of the web service's own application tree; a folder of TM1 applications
        // goes by both names.
        Book = 17, CubeViewer = 18, TM1Path = 20, PublishedApp = 21, LocalApplication = 22, TM1Folder = TM1Path
    }
}
