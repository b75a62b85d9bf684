using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
	/// <summary>
	/// ES and QueryVolution compatible.
	/// Contains the object representation of the .config.xml application file definition. 
	/// </summary>
	[Serializable]
	[DataContract]
	public class ESApplicationDefn : TM1ApplicationDefn
	{
		/// <summary>
		/// Children starts empty, but the constructor is skipped on DataContract reads, and an
		/// empty list is not emitted. A deserialized tree can therefore hold null Children.
		/// </summary>
		public ESApplicationDefn()
		{
			Children = new List<ESApplicationDefn>();
		}

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string URL { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string ESPath { get; set; }

		/// <summary>
		/// The type is recursive, so each child can hold its own children to any depth.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<ESApplicationDefn> Children { get; set; }

		#endregion
	}
}
