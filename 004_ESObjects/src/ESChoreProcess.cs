/*
 * Pairs a process Name with optional parameters; Name is required, so reading fails without it and
 * DataContractSerializer throws when it writes a null Name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class ESChoreProcess
	{
		#region Serializable Members

		[DataMember(IsRequired = true, EmitDefaultValue = false, Order = 1)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<ESChoreProcessParam> Parameters { get; set; }

		#endregion
	}
}
