using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
	[Serializable]
	[DataContract]
	public class ESRowSet : ESBase
	{
		#region Serializable Members

		/// <summary>
		/// The Order values put ColDims (2) ahead of Rows (3) on the wire, even though Rows is
		/// declared first.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 0)]
		public int RowCount { get; set; }

		/// <summary>
		/// A zero count is not emitted, because EmitDefaultValue is false, and it reads back as 0.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
		public int TotalRowCount { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
		public List<ESRow> Rows { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
		public string ColDims { get; set; }	// For ES this is an ID string. For QV this is the column dimension name. (which will always be "Columns" for QV)

		#endregion
	}
}
