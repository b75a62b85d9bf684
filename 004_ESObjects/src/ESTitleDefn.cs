/*
 * Title-axis dimension definition whose parameterless constructor starts with empty member and
 * attribute lists, while the other constructor leaves both to the base constructor it calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    [Serializable]
    [DataContract]
    public class ESTitleDefn : ESDimensionDefn
    {
        public ESTitleDefn(ESDimensionDefn esDimDefn) : base(esDimDefn)
        {
        }

        public ESTitleDefn()
        {
            Members = new ESDimensionMemberList();
            Attributes = new List<ESAttributeDefn>();
        }
    }
}
