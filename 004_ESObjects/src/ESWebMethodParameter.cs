/*
 * Describes one web method parameter: its name, an optional web method name, whether it is
 * included, a default condition and a default value.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[Serializable]
	[DataContract]
	public class ESWebMethodParameter : ESBase
	{
		/// <summary>
		/// SQLStoredProcedureDefn.GetMethodParams skips parameters whose IncludeInWebMethod is
		/// false, and it uses WebMethodName over Name when WebMethodName is non-empty.
		/// </summary>
		public ESWebMethodParameter()
		{
			WebMethodName = "";
			Name = "";
			DefaultCondition = "IN";
			DefaultValue = "";
			IncludeInWebMethod = true;
		}

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string WebMethodName { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public bool IncludeInWebMethod { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string DefaultCondition { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public object DefaultValue { get; set; }

		#endregion
	}
}
