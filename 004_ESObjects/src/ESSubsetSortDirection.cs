namespace ESObjects
{
    /// <summary>
    /// None is 0, so an unset direction means unsorted.
    /// </summary>
    public enum ESSubsetSortDirection
    {
        None, ASC, DESC,
        // Other names for the members above, as callers use them.
        NONE = None, Ascending = ASC, Descending = DESC
    }
}
