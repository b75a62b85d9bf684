namespace ESObjects
{
    /// <summary>
    /// How a view is extracted: which values are skipped, drill to detail, the dimension whose
    /// members become the columns, and whether only updated cells are written.
    /// </summary>
    public class XMLViewOptions
    {
        public bool bSkipZeros = true;
        public bool bSkipRuleValues = false;
        public bool bSkipConsolidatedValues = false;
        public bool bDrillToDetail = false;
        public bool bWriteUpdatesOnly = false;
        public string extractViewColumnDim = "";
    }
}
