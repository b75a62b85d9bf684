/*
 * Carries a file's name, path, raw bytes and Options string as a data contract; null members are
 * omitted, and DataContractSerializer writes Content as base64 text in XML.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class ESApplicationFileDefn
	{
		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Filename { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Path { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public byte[] Content { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Options { get; set; }

		#endregion
	}
}
