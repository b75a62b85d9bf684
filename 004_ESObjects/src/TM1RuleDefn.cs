/*
 * Pairs CubeName with a Rule string, both required and always written; the constructor sets both
 * to empty, so new instances never hold null.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class TM1RuleDefn : ESBase
	{
		public TM1RuleDefn()
		{
			CubeName = Rule = "";
		}

		#region Serializable Members

		[DataMember(IsRequired = true, EmitDefaultValue = true, Order = 1)]
		public string CubeName { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = true, Order = 2)]
		public string Rule { get; set; }

		#endregion
	}
}
