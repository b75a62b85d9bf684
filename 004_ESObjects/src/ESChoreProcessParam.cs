/*
 * Describes one process parameter, serialized in the order Type, Order, Value, Name; the first
 * three must be present on read.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class ESChoreProcessParam
	{
		#region Serializable Members

		[DataMember(IsRequired = true, EmitDefaultValue = true, Order = 1)]
		public ChoreParamType Type { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = true, Order = 2)]
		public int Order { get; set; }

		/// <summary>
		/// Writing a null Value throws, because a required member may not be omitted at its
		/// default.
		/// </summary>
		[DataMember(IsRequired = true, EmitDefaultValue = false, Order = 3)]
		public string Value { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
		public string Name { get; set; }

		#endregion
	}
}
