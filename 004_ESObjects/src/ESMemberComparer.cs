using System;
using System.Collections.Generic;

namespace ESObjects
{
    /// <summary>
    /// Orders members with ActionCompare, ascending or descending; keeps a sorted member list
    /// for BinarySearch inserts.
    /// </summary>
    public class ESMemberComparer : IComparer<ESMember>
    {
        public ESSubsetSortDirection SortDirection { get; set; }

        public Func<ESMember, ESMember, int> ActionCompare { get; set; }

        public int Compare(ESMember x, ESMember y)
        {
            int result = ActionCompare != null ? ActionCompare(x, y) : String.Compare(x?.ID, y?.ID, StringComparison.OrdinalIgnoreCase);
            return SortDirection == ESSubsetSortDirection.DESC ? -result : result;
        }
    }
}
