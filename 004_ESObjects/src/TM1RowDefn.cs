/*
 * Marks a dimension definition that ToMDX places on the rows axis.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    [Serializable]
    public class TM1RowDefn : TM1DimensionDefn
    {
      
    }
}
