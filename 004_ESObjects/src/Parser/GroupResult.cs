using System.Collections;
using System.Collections.Generic;

namespace Parser
{
    /// <summary>
    /// One group of a GROUP BY over rows: its key, its rows, and the groups of the next key
    /// within it.
    /// </summary>
    public class GroupResult
    {
        public object Key { get; set; }
        public int Count { get; set; }
        public IEnumerable Items { get; set; }
        public IEnumerable<GroupResult> SubGroups { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Key, Count);
        }
    }
}
