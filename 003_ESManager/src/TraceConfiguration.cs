/*
 * Holds the trace settings that ESTraceLog consults for each added item: output targets, a
 * severity mask, the log file location, event log names, email settings and verbosity. The
 * settings are saved to and loaded from XML through XmlSerializer under a Logging root, and also
 * round-trip through ISerializable with matching keys. Output targets are bit flags, and the
 * paired Is and Set methods test and toggle them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

using System.Xml.Serialization;

using RenneNia;

namespace ESManager
{
	[Serializable()]
	[XmlRoot("Logging")]
	public class TraceConfiguration : ISerializable
	{
		#region Contructors

		/// <summary>
		/// XmlSerializer also runs this constructor, so these defaults remain for any element
		/// missing from a loaded file.
		/// </summary>
		public TraceConfiguration()
		{
			// Establish some defaults.
			LogDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
			LogFileName = "ESTrace.log";
			// With OutType None and Level All, every item passes the level filter, yet nothing is
			// written until a target is switched on.
			OutType = TraceOutType.None;
			Level = TraceLevel.All;
			LogEventApp = "Application";
			LogEventName = "Application";

			Email = new EmailInfo();

			Verbose = true;
		}

		// For serialization.
		public TraceConfiguration(SerializationInfo info, StreamingContext ctxt)
		{
			// Keys must match those written in GetObjectData. A missing key makes GetValue throw,
			// and the object cannot be restored.
			LogDirectory = (String)info.GetValue("LogDirectory", typeof(string));
			LogFileName = (String)info.GetValue("LogFileName", typeof(string));
			OutType = (TraceOutType)info.GetValue("OutType", typeof(TraceOutType));
			Level = (TraceLevel)info.GetValue("Level", typeof(TraceLevel));
			Email = (EmailInfo)info.GetValue("Email", typeof(EmailInfo));
			LogEventApp = (String)info.GetValue("LogEventApp", typeof(string));
			LogEventName = (String)info.GetValue("LogEventName", typeof(string));
			Verbose = (bool)info.GetValue("Verbose", typeof(bool));
		}
		#endregion


		#region ISerializable implementation
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			// Email is added as an object, so EmailInfo must itself be serializable for this to
			// succeed.
			info.AddValue("LogDirectory", LogDirectory );
			info.AddValue("LogFileName", LogFileName );
			info.AddValue("OutType" , OutType );
			info.AddValue("Level", Level);
			info.AddValue("Email", Email);
			info.AddValue("LogEventApp", LogEventApp);
			info.AddValue("LogEventName", LogEventName);
			info.AddValue("Verbose", Verbose);
		}

        #endregion

        #region Load/Write
        public static TraceConfiguration Load( string sFilePath)
		{
			TraceConfiguration config = null;
			try
			{
				// Create FilestStream and XMLSerializer instance.
				// using statement will close the FileStream automatically on exception.
				using ( FileStream fs = new FileStream(sFilePath, System.IO.FileMode.Open))
				{
					System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(TraceConfiguration));
					// Any failure, from a missing file to malformed XML, is caught and returns
					// null, so callers must test the result.
					config = xs.Deserialize(fs) as TraceConfiguration;
					fs.Close();
				}
			}
			catch( Exception)
			{
				config = null;
			}
			return config;
		}
		
		public static bool Write( TraceConfiguration config, string sFilePath)
		{
			try
			{
				// Create FilestStream and XMLSerializer instance.
				// using statement will close the FileStream automatically on exception.
				using ( TextWriter tr = new StreamWriter(sFilePath))
				{
					System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(TraceConfiguration));
					// StreamWriter overwrites an existing file. False is returned if opening,
					// serializing or writing throws.
					xs.Serialize(tr, config);
					tr.Close();
				}
				return true;
			}
			catch( Exception)
			{
			}
			return false;
		}
		#endregion Load/Write

		#region Enums and Methods
		/// <summary>
		/// Each target is tested by masking OutType and comparing the result with the whole flag
		/// value. For example, OutType 0x05 reports Memory and File as on and Console as off.
		/// </summary>
		[Flags]
		public enum TraceOutType
		{
			None = 0x00,
			Memory = 0x01,
			Console = 0x02,
			File = 0x04,
			EventViewer = 0x08,
			MessageBox = 0x0a,
			EMail = 0x14
		}

		/// <summary>
		/// Level is a bit mask read by ESTraceLog.FilterItem. All sets every bit of the uint, and
		/// Debug is another name for it, so both admit every item.
		/// </summary>
		public enum TraceLevel : uint
		{
			All = 0xffffffff,
			None = 0x00000000,
			/// <summary>
			/// In FilterItem this bit admits FailureAudit and SuccessAudit items.
			/// </summary>
			Connections = 0x00000001, 
			Information = 0x00000002, 
			Warning = 0x00000004,  
			/// <summary>
			/// In FilterItem, Error alone keeps only Error items. A combination such as Error |
			/// Warning (0x0c) also keeps warnings but drops Information items.
			/// </summary>
			Error = 0x00000008,
			User = 0x00000010,
			// Other names for the members above, as callers use them.
			Debug = All,
		}
		#endregion Enums and Methods

		#region Properties
		public TraceLevel Level { get; set; }
		public TraceOutType OutType { get; set; }

		public EmailInfo Email { get; set; }

		public string LogDirectory{ get; set;}
		public string LogFileName { get; set; }
		public string LogEventName{ get; set; }
		public string LogEventApp {get; set;}
		public bool Verbose { get; set; }
		#endregion Properties

		#region MemberFunctions

		public bool IsTraceNone()
		{
			return ( OutType == TraceOutType.None );
		}

		public bool IsTraceMemory()
		{
			return( ( OutType & TraceOutType.Memory ) == TraceOutType.Memory );
		}

		public bool IsTraceConsole()
		{
			return( ( OutType & TraceOutType.Console ) == TraceOutType.Console );
		}

		public bool IsTraceFile()
		{
			return( ( OutType & TraceOutType.File ) == TraceOutType.File );
		}

		public bool IsTraceEventViewer()
		{
			return( ( OutType & TraceOutType.EventViewer ) == TraceOutType.EventViewer );
		}
		public bool IsTraceMessageBox()
		{
			return( ( OutType & TraceOutType.MessageBox ) == TraceOutType.MessageBox );
		}
		public bool IsTraceEmail()
		{
			return( ( OutType & TraceOutType.EMail ) == TraceOutType.EMail );
		}

		public void SetTraceNone()
		{
			// ANDing with zero clears every target bit, the same as assigning None.
			OutType &= TraceOutType.None;
		}

		public void SetTraceMemory(bool bOn)
		{
			// OR adds the bit and AND with its complement removes it; the other target bits are
			// untouched.
			OutType = ( bOn ) ?  OutType | TraceOutType.Memory : OutType & ~(TraceOutType.Memory);
		}

		public void SetTraceConsole(bool bOn)
		{
			OutType = ( bOn ) ?  OutType | TraceOutType.Console : OutType & ~(TraceOutType.Console);
		}

		public void SetTraceFile(bool bOn)
		{
			OutType = ( bOn ) ?  OutType | TraceOutType.File : OutType & ~(TraceOutType.File);
		}

		public void SetTraceEventViewer(bool bOn)
		{
			OutType = ( bOn ) ?  OutType | TraceOutType.EventViewer: OutType & ~(TraceOutType.EventViewer);
		}

		public void SetTraceMessageBox(bool bOn)
		{
			OutType = ( bOn ) ?  OutType | TraceOutType.MessageBox: OutType & ~(TraceOutType.MessageBox);
		}

		public void SetTraceEmail(bool bOn)
		{
			OutType = ( bOn ) ?  OutType | TraceOutType.EMail: OutType & ~(TraceOutType.EMail);
		}
		#endregion MemberFunctions
	}
}
