/*
 * A title dimension whose constructor creates empty Members and Attributes, so ToMDX's null check
 * passes and an unfilled title is skipped.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    [Serializable]
    public class TM1TitleDefn : TM1DimensionDefn
    {
        public TM1TitleDefn(){
            Members = new ESDimensionMemberList();
            Attributes = new List<ESAttributeDefn>();
        }
    }
}
