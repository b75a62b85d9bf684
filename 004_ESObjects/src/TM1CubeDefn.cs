/*
 * Carries LastSchemaUpdate and LastDataUpdate strings for a cube, each left out of the output when
 * null.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class TM1CubeDefn : ESBase
	{
		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string LastSchemaUpdate { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string LastDataUpdate { get; set; }

		#endregion
	}
}
