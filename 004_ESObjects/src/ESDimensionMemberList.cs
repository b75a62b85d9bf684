using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// The member names selected from a dimension.
    /// </summary>
    [Serializable]
    public class ESDimensionMemberList : List<string>
    {
        public ESDimensionMemberList() { }

        public ESDimensionMemberList(IEnumerable<string> members) : base(members) { }

        public ESDimensionMemberList(string[] members) : base(members) { }
    }
}
