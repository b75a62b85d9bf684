/*
 * Identifies one dimension member by DimName, ID and Name, with its ESDataType, written in that
 * fixed order; null strings and the enum's zero value are omitted.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[Serializable]
	[DataContract]
	public class ESColumnAttributeDimension : ESBase
	{
		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 0)]
		public string DimName { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
		public string ID { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
		public ESDataType DataType { get; set; }

		#endregion
	}
}
