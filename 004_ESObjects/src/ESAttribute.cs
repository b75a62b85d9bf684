/*
 * Holds a named value with an optional ESAttributeType; a null Value or DataType is left out of
 * the output.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[Serializable]
	[DataContract]
	public class ESAttribute : ESBase
	{
		/// <summary>
		/// IsCustom is outside the contract and DataContractSerializer runs no constructor, so
		/// deserialized attributes read false here.
		/// </summary>
		public ESAttribute()
		{
			IsCustom = true;
		}

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public object Value { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public ESAttributeType? DataType { get; set; }

		#endregion

		[IgnoreDataMember]
		public bool IsCustom { get; set; }
	}
}
