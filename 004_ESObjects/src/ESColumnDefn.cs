/*
 * Column-axis dimension definition that adds only an IncludeAttributesInColumns flag, written to
 * serialized data even when false, and otherwise relies on ESDimensionDefn.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
    [Serializable]
    [DataContract]
    public class ESColumnDefn : ESDimensionDefn
    {
        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IncludeAttributesInColumns { get; set; }

        public ESColumnDefn(ESDimensionDefn esDimDefn) : base(esDimDefn)
        {
        }

        public ESColumnDefn() : base()
        {
        }
    }
}
