namespace ESObjects
{
    /// <summary>
    /// Axis where a dimension sits within a view.
    /// </summary>
    public enum DimPlacement
    {
        Titles, Columns, Rows,
        // Other names for the members above, as callers use them.
        Column = Columns, Row = Rows
    }
}
