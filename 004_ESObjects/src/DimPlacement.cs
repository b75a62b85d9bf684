namespace ESObjects
{
    /// <summary>
    /// Axis where a dimension sits within a view.
    /// </summary>
    public enum DimPlacement
    {
        Titles, Columns, Rows
    }
}
