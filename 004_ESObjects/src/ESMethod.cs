/*
 * Pairs a Name with an Active flag; Active is written even when false, and it defaults to true
 * only for instances built in code.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class ESMethod
	{
		public ESMethod()
		{
			Active = true;
		}

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public bool Active { get; set; }

		#endregion
	}
}
