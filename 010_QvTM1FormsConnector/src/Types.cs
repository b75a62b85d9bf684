namespace QvTM1FormsConnector
{
    /// <summary>How a dimension's members are chosen.</summary>
    public enum SubsetType
    {
        None,
        Member,
        Consolidation,
        Subset,
        MDX,
        Library
    }

    /// <summary>Where a dimension stands in a view, and the kinds of an extract's columns.</summary>
    public enum ColumnType
    {
        None,
        Title,
        Row,
        Column,
        ColumnAttribute,
        Data,
        Dimension,
        DimensionAttribute,
        Lineage,
        LineageAttribute
    }

    /// <summary>How a list view column sorts.</summary>
    public enum LVSortType
    {
        Text,
        Numeric
    }
}
