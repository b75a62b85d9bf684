/*
 * Holds one column's name, ID, value, formatted text, update flags, attributes and types as a data
 * contract. The member constructor derives both types from the member's kind. The default
 * constructor leaves DataType at its default and marks SourceDataType as Unknown. Every member is
 * omitted from output at its default, so false flags and null values are not sent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
	[Serializable]
	[DataContract]
	public class ESColumn : ESBase
	{
		#region Serializable Members

		/// <summary>
		/// Declared first but given Order = 8, so it is written between SourceDataType and
		/// DataType.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 8)]
		public List<ESAttribute> Attributes;

		#endregion

		public ESColumn()
		{
			SourceDataType = ESDataType.Unknown;
			IsUpdated = false;
			IsSandboxUpdated = false;
			IsPositional = false;
		}

		/// <summary>
		/// Copies Name, ID and Attributes from the member. Numeric and Consolidated members become
		/// numeric columns and every other type becomes a string column; for example, a
		/// Consolidated member gives DataType Numeric and SourceDataType Numeric.
		/// </summary>
		public ESColumn(ESMember member)
		{
			IsUpdated = false;
			IsSandboxUpdated = false;
			IsPositional = false;
			Name = member.Name;
			ID = member.ID;
			Attributes = member.Attributes;
			if (member.Type == ESMemberType.Numeric || member.Type == ESMemberType.Consolidated)
			{
				DataType = FormattedType.Numeric;
				SourceDataType = ESDataType.Numeric;
			}
			else
			{
				DataType = FormattedType.String;
				SourceDataType = ESDataType.String;
			}
		}

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 0)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
		public string ID { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
		public object Value { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
		public string FormattedValue { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
		public bool IsUpdated { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
		public bool IsSandboxUpdated { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 6)]
		public bool IsPositional { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 7)]
		public ESDataType SourceDataType { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 9)]
		public FormattedType DataType { get; set; }

		#endregion
	}
}
