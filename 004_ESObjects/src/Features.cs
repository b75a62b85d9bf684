/*
 * Feature switches as a data contract; ES, QV and Trial must be present on read and are always
 * written.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class Features
	{
		public Features()
		{
			QV = true;
			ES = false;
			Trial = false;
		}

		/// <summary>
		/// Runs after reading and resets QV, ES and Trial to the constructor's values, so whatever
		/// the stream held for them is discarded; OData keeps the value that was read.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext ctx)
		{
			QV = true;
			ES = false;
			Trial = false;
		}

		#region Serializable Members

		[DataMember(IsRequired = true, EmitDefaultValue = true)]
		public bool ES { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = true)]
		public bool QV { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public bool OData { get; set; }

		[DataMember(IsRequired = true, EmitDefaultValue = true)]
		public bool Trial { get; set; }

		#endregion
	}
}
