/*
 * Adds the SortOrder and OnRows fields to TM1AttributeDefn, written in that order and omitted when
 * they are 0 or false.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[Serializable]
	[DataContract]
	public class ESAttributeDefn : TM1AttributeDefn
	{
		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
		public int SortOrder;

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
		public bool OnRows;

		#endregion
	}
}
