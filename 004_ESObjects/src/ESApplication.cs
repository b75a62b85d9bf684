using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using System.Runtime.Serialization;

namespace ESObjects
{
	/// <summary>
	/// ES compatible and used by the app tree in the admin UI to represent an application node that has a folder type.
	/// </summary>
	[DataContract]
	public class ESApplication : ESBase
	{
		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string ID { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string URL { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string TM1Path { get; set; }

		/// <summary>
		/// The enum itself is hidden from JavaScriptSerializer. The string ApplicationType is what
		/// goes on the wire.
		/// </summary>
		[ScriptIgnore]
		public ESApplicationType ApplicationTypeEnum {get; set;}

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<ESApplication> Children { get; set; }

		#endregion // Serializable Members

		#region Webservice Serializable Members

		/// <summary>
		/// For some reason, ASDJ doesn't like converting enums back into enums, on server return trip.
		/// So we have to explicity tell ASDX we are sending over a strung and that it needs to process the server side counter part to an enum 
		/// on deserialization, which is what this member is made for.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string ApplicationType { get; set; }

		/// <summary>
		/// Enum.Parse throws when ApplicationType is null (an omitted member) or does not match an
		/// enum name.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext ctx)
		{
			ApplicationTypeEnum = (ESApplicationType)Enum.Parse(typeof(ESApplicationType), ApplicationType);
		}
		/// <summary>
		/// This runs before writing, so the string always reflects the current enum value. GetName
		/// returns null for a value with no name, and that member is then omitted.
		/// </summary>
		[OnSerializing]
		private void OnSerialized(StreamingContext ctx)
		{
			ApplicationType = Enum.GetName(typeof(ESApplicationType), ApplicationTypeEnum);
		}

		#endregion // Webservice Serializable Members
	}
}
