/*
 * Holds three cache flags and SessionTTL as a data contract; every member is optional on read and
 * is written even when it is false or 0.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class CacheSettings
	{
		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public bool All { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public bool Session { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public bool Global { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public int SessionTTL { get; set; }

		#endregion
	}
}
