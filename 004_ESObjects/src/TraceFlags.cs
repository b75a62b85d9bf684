/*
 * Holds one string setting per named area, from Startup through StoredProcedures, as a data
 * contract. Every member is optional on read, so absent ones stay null, and every member is
 * written even when null.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class TraceFlags
	{
		#region Serializable Members

		/// <summary>
		/// No Order is given on these members, so DataContractSerializer writes them alphabetically
		/// rather than in declaration order; a new area needs its own property with the same
		/// attribute.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Startup { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Config { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Connections { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string ClientRequests { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string ClientResponses { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string ServerRequests { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string ServerResponses { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string SQL { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Cache { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Protocol { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string TM1Server { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Cubes { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Views { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Dimensions { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Subsets { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Members { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Attributes { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Processes { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Chores { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Applications { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string Extracts { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public string StoredProcedures { get; set; }

		#endregion
	}
}
