/*
 * Describes a stored procedure and how it is offered as a web method. GetMethodName and
 * GetMethodParams turn the stored names into cleaned identifiers through TextUtils.CleanName.
 * GetMethodName does this only for published procedures, and GetMethodParams only for parameter
 * definitions marked for inclusion.
 */
using RenneNia;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
	[Serializable]
	[DataContract]
	public class SQLStoredProcedureDefn : ESBase
	{
		public SQLStoredProcedureDefn()
		{
			ParameterDefinitions = new List<ESWebMethodParameter>();
			MethodName = "";
			Name = "";
		}

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public OutputFormat OutputFormat { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string MethodName { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public bool IsPublished { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public bool IsFlattened { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public bool ReturnsData { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<ESWebMethodParameter> ParameterDefinitions { get; set; }

		#endregion

		/// <summary>
		/// Returns empty when the procedure is unpublished. Otherwise it cleans MethodName in
		/// place, filling it from the cleaned Name when MethodName is empty; for example, an empty
		/// MethodName with Name set gives MethodName = CleanName(Name). When both are empty, the
		/// unchanged MethodName is returned.
		/// </summary>
		public string GetMethodName()
		{
			if (!IsPublished)
				return "";

			if (!string.IsNullOrEmpty(MethodName))
				MethodName = TextUtils.CleanName(MethodName);
			else if (!string.IsNullOrEmpty(Name))
				MethodName = TextUtils.CleanName(Name);

			return MethodName;
		}

		/// <summary>
		/// Does not check IsPublished; a null list gives an empty array, and the names follow the
		/// order of ParameterDefinitions.
		/// </summary>
		public string[] GetMethodParams()
		{
			List<string> methodParams = new List<string>();
			if (ParameterDefinitions != null)
			{
				foreach (ESWebMethodParameter paramDefn in ParameterDefinitions)
				{
					if (paramDefn.IncludeInWebMethod)
					{
						string paramName = !string.IsNullOrEmpty(paramDefn.WebMethodName)
							? TextUtils.CleanName(paramDefn.WebMethodName)
							: TextUtils.CleanName(paramDefn.Name);
						methodParams.Add(paramName);
					}
				}
			}
			return methodParams.ToArray();
		}
	}
}
