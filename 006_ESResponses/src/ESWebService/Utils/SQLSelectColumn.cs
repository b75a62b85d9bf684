/*
 * Holds the description of one selected column as settable properties, with no logic beyond the
 * constructor.
 */
using System;

namespace ESWebService.Utils
{
    public class SQLSelectColumn
    {
        /// <summary>
        /// Eight strings start empty rather than null, while ExpressionName, OriginalContent and
        /// StaticValue stay null and all five flags start false.
        /// </summary>
        public SQLSelectColumn()
        {
            this.ColumnOrExpression = "";
            this.DisplayName = "";
            this.AggregateFunction = "";
            this.Type = "";
            this.WhenCondition = "";
            this.ThenReturn = "";
            this.ElseReturn = "";
            this.ComparisonOperator = "";
        }
        public bool IsDimension { get; set; }
        public bool IsFullyQualified { get; set; }
        public bool IsExpression { get; set; }
        public bool IsAlias { get; set; }
        public bool IsLiteral { get; set; }
        public string ExpressionName { get; set; }
        public string ColumnOrExpression { get; set; }
        public string DisplayName { get; set; }
        public string AggregateFunction { get; set; }
        public string Type { get; set; }
        public string WhenCondition { get; set; }
        public string ThenReturn { get; set; }
        public string ElseReturn { get; set; }
        
        public object StaticValue { get; set; }

        public string ComparisonOperator { get; set; }
        public string OriginalContent { get; set; }
    }
}
