using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace ESObjects
{
	/// <summary>
	/// Subclasses that are only DataContract (not Serializable) can still derive from this, because
	/// the fields are hidden from every serializer it names.
	/// </summary>
	[Serializable]
	[DataContract]
	public class ESBase
	{
		#region Serializable Members

		/// <summary>
		/// RefParent is excluded from all four serializers, which keeps a parent back-reference
		/// from making a cycle in the output.
		/// </summary>
		[NonSerialized, XmlIgnore, IgnoreDataMember, ScriptIgnore]
		public ESBase RefParent;

		[NonSerialized, XmlIgnore, IgnoreDataMember, ScriptIgnore]
		public string Error;	// Not serialized. Allows object to keep track of an error that occurred during an operation. Check its value after doing stuff with it. Alternatively, you could subscribe to an overriden Error ValueChanged event if you want more of a C# event message heirarchy.

		#endregion
	}
}
