using System;

namespace Parser
{
    /// <summary>
    /// One condition of a WHERE clause: "Name ComparisonOperator Value", joined to the one
    /// before it by ConditionalOperator (AND or OR). AddtlSymbol is "(" when a parenthesised
    /// group opens before it, ")" when one closes after it.
    /// </summary>
    [Serializable]
    public class WhereClauseParam
    {
        public WhereClauseParam()
        {
            Name = "";
            ComparisonOperator = "";
            ConditionalOperator = "";
            AddtlSymbol = "";
        }

        public string Name { get; set; }

        public string LeftOperand { get { return Name; } set { Name = value; } }

        /// <summary>
        /// "=", "&lt;&gt;", "&lt;", "&gt;", "&lt;=", "&gt;=", "like", "notlike", "in", "notin",
        /// "between", "notbetween", "is" or "isnot".
        /// </summary>
        public string ComparisonOperator { get; set; }

        /// <summary>
        /// The right operand: a quoted literal without its quotes; a list or range as written.
        /// </summary>
        public object Value { get; set; }

        public string ConditionalOperator { get; set; }

        public string AddtlSymbol { get; set; }
    }
}
