namespace ESObjects
{
    /// <summary>
    /// Explicit values keep numbers stable; None is 9, not 0, so a zero default means ODBC, not no
    /// datasource.
    /// </summary>
    public enum ESProcessDatasourceType
    {
        /// <summary>
        /// Datasource is ODBC
        /// </summary>
        ODBC=0,
        /// <summary>
        /// Tabbed text file
        /// </summary>
        TAB=1,
        CMA=2,
        Txt=3,
        CSV=4,
        /// <summary>
        /// Fixed width columns text file
        /// </summary>
        Fixed=5,
        /// <summary>
        /// Connection is ODBO
        /// </summary>
        ODBO=6,
        /// <summary>
        /// Datasource is a TM1 View
        /// </summary>
        TM1View=7,
        /// <summary>
        /// Datasource is a TM1 Subset
        /// </summary>
        TM1Subset=8,
        /// <summary>
        /// No datasource in use
        /// </summary>
        None = 9,
        WEBDOCUMENT = 10,
        XML = 11,
        // Other names for the members above, as callers use them.
        ASCII = TAB, CharacterDelimitedTab = TAB, CHARACTERDELIMITED = CMA, CharacterDelimitedComma = CSV,
        CharacterDelimitedSpace = Txt, POSITIONDELIMITED = Fixed, PositionDelimitedFixedWidth = Fixed,
        OLEDB = ODBO, VIEW = TM1View, TM1 = TM1View, DsTm1 = TM1View, SUBSET = TM1Subset, DsTm1Subsets = TM1Subset
    }
}
