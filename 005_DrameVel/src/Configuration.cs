/*
 * Holds the settings of one DrameVel instance, including its connection and trace settings, and
 * saves and loads them as XML. Load reads the file with XmlSerializer; when the file is missing,
 * it writes a default file through Create. Write serializes an existing instance and reports
 * success as a bool. The ISerializable constructor and GetObjectData give a second, key-based form
 * for formatters that honour ISerializable, and their keys must match pairwise. Equality, == and
 * the hash compare the paths, Uri, polling interval, data source type and ConnectData, and leave
 * out the other properties.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization;
using ESManager;

namespace DrameVel
{
	[Serializable]
	[XmlRoot("Configuration")]
	public class Configuration : ISerializable
	{
		/// <summary>
		/// Values are powers of two so several can be combined with | into Components; None is
		/// zero.
		/// </summary>
		[Flags]
		public enum InstalledComponent
		{
			None = 0,
			QonnectService = 1,
			QonnectServer = 2,
			QonnectOCX = 4
		}

		public enum ESProcessDatasourceType
		{
			ODBC,
			TAB,
			CMA,
			Txt,
			CSV,
			Fixed,
			ODBO,
			TM1View,
			TM1Subset,
			None,
		}

		public string ConfigurationFilePath { get; set; }

		public string Uri { get; set; }

		public string PhysicalDirectory { get; set; }

		public string VirtualDirectory { get; set; }

		public int PollingIntervalSeconds { get; set; }

		public DateTime LastExecuted { get; set; }

		public Connection ConnectData { get; set; }

		public TraceConfiguration LogData { get; set; }

		public ESProcessDatasourceType ProcType { get; set; }

		public string ODataConfigPath { get; set; }

		public bool UseOData { get; set; }

		public string WorkingDirectory { get; set; }

		public string ExportPath { get; set; }

		public InstalledComponent Components { get; set; }

		/// <summary>
		/// Test if a component is currently installed.
		/// </summary>
		/// <param name="comp">The component to test for</param>
		/// <returns>true if the component is currently installed, false otherwise</returns>
		public bool IsComponentInstalled(InstalledComponent comp)
		{
			// True only when every bit of comp is set: with Components = QonnectServer (2) and
			// comp = QonnectServer | QonnectOCX (6), 6 & 2 = 2, which is not 6, so the result is
			// false. Passing None always yields true, since 0 & anything is 0.
			return (comp & Components) == comp;
		}

		public Configuration(string sFilePath = null)
		{
			// A supplied sFilePath is used as given for the configuration, working and export
			// paths; null falls back to the directory of the executing assembly. The string
			// members are set to empty rather than left null because GetHashCode calls GetHashCode
			// on each of them.
			ConfigurationFilePath = sFilePath ?? System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			WorkingDirectory = ConfigurationFilePath;
			ExportPath = WorkingDirectory;
			PhysicalDirectory = "";
			VirtualDirectory = "";
			Uri = "";
			ProcType = ESProcessDatasourceType.TM1View;
			PollingIntervalSeconds = 10;
			ConnectData = new Connection();
			LogData = new TraceConfiguration();
			Components = InstalledComponent.None;
		}

		/// <summary>
		/// Parameterless form that XmlSerializer needs; it sets the same defaults as the other
		/// constructor with no path. A call with no arguments binds here rather than to the
		/// optional-parameter constructor.
		/// </summary>
		public Configuration()
		{
			ConfigurationFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			WorkingDirectory = ConfigurationFilePath;
			ExportPath = WorkingDirectory;
			Uri = "";
			PhysicalDirectory = "";
			VirtualDirectory = "";
			ProcType = ESProcessDatasourceType.TM1View;
			PollingIntervalSeconds = 10;
			ConnectData = new Connection();
			LogData = new TraceConfiguration();
			Components = InstalledComponent.None;
		}

		/// <summary>
		/// Components, UseOData, ODataConfigPath, LastExecuted and LogData take no part in the
		/// comparison. ConnectData is compared with the Connection == operator, not by reference.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return (false);

			Configuration p = obj as Configuration;
			if ((object)p == null)
				return (false);
			return(ProcType == p.ProcType &&
			    ConnectData == p.ConnectData &&
			    WorkingDirectory == p.WorkingDirectory &&
			    PhysicalDirectory == p.PhysicalDirectory &&
			    VirtualDirectory == p.VirtualDirectory &&
			    ConfigurationFilePath == p.ConfigurationFilePath &&
			    PollingIntervalSeconds == p.PollingIntervalSeconds &&
			    Uri == p.Uri && ExportPath == p.ExportPath);
		}


		/// <summary>
		/// Typed overload with the same property list as Equals(object); a change to one list has
		/// to be mirrored in the other, in == and in GetHashCode.
		/// </summary>
		public bool Equals(Configuration p)
		{
			if ((object)p == null)
				return (false);
			return(ProcType == p.ProcType &&
			    ConnectData == p.ConnectData &&
			    WorkingDirectory == p.WorkingDirectory &&
			    PhysicalDirectory == p.PhysicalDirectory &&
			    VirtualDirectory == p.VirtualDirectory &&
			    ConfigurationFilePath == p.ConfigurationFilePath &&
			    PollingIntervalSeconds == p.PollingIntervalSeconds &&
			    Uri == p.Uri && ExportPath == p.ExportPath);
		}

		public static bool operator == (Configuration a, Configuration b)
		{
			// If both are null, or both are same instance, return true.
			if (Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Same properties as Equals in another order; ConnectData again goes through the
			// Connection == operator.
			return (a.ProcType == b.ProcType && a.ConnectData == b.ConnectData && a.WorkingDirectory == b.WorkingDirectory &&
			        a.PhysicalDirectory == b.PhysicalDirectory && a.VirtualDirectory == b.VirtualDirectory && a.Uri == b.Uri &&
			        a.ExportPath == b.ExportPath && a.ConfigurationFilePath == b.ConfigurationFilePath && a.PollingIntervalSeconds == b.PollingIntervalSeconds);
		}

		public static bool operator != (Configuration a, Configuration b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			// XOR of the member hashes over exactly the properties that equality compares, so
			// equal objects hash alike. Every string property must be non-null here, since its
			// GetHashCode is called.
			return ( 0 ^ Uri.GetHashCode() ^ ExportPath.GetHashCode() ^ (int)ProcType ^ ConnectData.GetHashCode() ^
			        (int)WorkingDirectory.GetHashCode() ^ (int)PhysicalDirectory.GetHashCode() ^ (int)VirtualDirectory.GetHashCode() ^
			        ConfigurationFilePath.GetHashCode() ^ PollingIntervalSeconds.GetHashCode() );
		}

		/// <summary>
		/// Reads the keys written by GetObjectData; the polling interval is stored under
		/// PollingInterval and the connection under ConnectionData, not under the property names. A
		/// missing key makes GetValue throw a SerializationException. Components is not among the
		/// keys, so it keeps its default of None.
		/// </summary>
		protected Configuration(SerializationInfo info, StreamingContext ctxt)
		{
			this.ODataConfigPath = (string)info.GetValue("ODataConfigPath", typeof(string));
			this.UseOData = (bool)info.GetValue("UseOData", typeof(bool));
			this.WorkingDirectory = (string)info.GetValue("WorkingDirectory", typeof(string));
			this.ExportPath = (string)info.GetValue("ExportPath", typeof(string));
			this.ConfigurationFilePath = (string)info.GetValue("ConfigurationFilePath", typeof(string));
			this.PollingIntervalSeconds = (int)info.GetValue("PollingInterval", typeof(int));
			this.ProcType = (ESProcessDatasourceType)info.GetValue("ProcType", typeof(ESProcessDatasourceType));
			this.PhysicalDirectory = (string)info.GetValue("PhysicalDirectory", typeof(string));
			this.VirtualDirectory = (string)info.GetValue("VirtualDirectory", typeof(string));
			this.Uri = (string)info.GetValue("Uri", typeof(string));
			this.LastExecuted = (DateTime)info.GetValue("LastExecuted", typeof(DateTime));
			this.ConnectData = (Connection)info.GetValue("ConnectionData", typeof(Connection));
			this.LogData = (TraceConfiguration)info.GetValue("LogData", typeof(TraceConfiguration));
		}
		// Implement this method to serialize data. The method is called 
		// on serialization.
		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			// Each key here has to match the one read back in the serialization constructor.
			info.AddValue("WorkingDirectory", WorkingDirectory);
			info.AddValue("ExportPath", ExportPath);
			info.AddValue("Uri", Uri);
			info.AddValue("ProcType", ProcType);
			info.AddValue("PhysicalDirectory", PhysicalDirectory);
			info.AddValue("VirtualDirectory", VirtualDirectory);
			info.AddValue("PollingInterval", PollingIntervalSeconds);
			info.AddValue("ConfigurationFilePath", ConfigurationFilePath);
			info.AddValue("LastExecuted", LastExecuted);
			info.AddValue("ConnectionData", ConnectData);
			info.AddValue("LogData", LogData);
			info.AddValue("ODataConfigPath", ODataConfigPath);
			info.AddValue("UseOData", UseOData);
		}

		/// <summary>
		/// A missing file gets a default file written at sFilePath, and null is returned. Any
		/// other read or parse failure throws and leaves the file as it is. An exception from
		/// Create escapes from the catch block.
		/// </summary>
		public static Configuration Load(string sFilePath)
		{
			// Stays null on the missing-file path, so a null result marks that a default file was
			// written instead of read.
			Configuration config = null;
			try
			{
				// FileMode.Open throws FileNotFoundException for a missing file, which is caught
				// below; a missing directory raises DirectoryNotFoundException, which is not
				// caught.
				using (FileStream file = new FileStream(sFilePath, FileMode.Open))
				{
					XmlSerializer deserializer = new XmlSerializer(typeof(Configuration));
					// XmlSerializer builds the object through the parameterless constructor and
					// sets public properties from the XML, so elements absent from the file keep
					// their constructor defaults; it does not use the ISerializable members.
					config = (Configuration)deserializer.Deserialize(file);
					// Replaces whatever path the file held with the path it was actually read
					// from.
					config.ConfigurationFilePath = sFilePath;
				}
			}
			catch (FileNotFoundException)
			{
				Create(sFilePath);
			}
			return config;
		}

		private static void Create(string sFilePath)
		{
			try
			{
				// A fresh default instance, so the written file holds the assembly directory
				// paths, a TM1View data source and a 10 second polling interval.
				Configuration config = new Configuration();
				// FileMode.Create overwrites any existing file at sFilePath.
				using (FileStream file = new FileStream(sFilePath, FileMode.Create))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
					serializer.Serialize(file, config);
					config.ConfigurationFilePath = sFilePath;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public static bool Write(Configuration config, string sFilePath)
		{
			try
			{
				// StreamWriter creates the file or truncates an existing one.
				using (TextWriter textWriter = new StreamWriter(sFilePath))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
					serializer.Serialize(textWriter, config);
				}
				// Any failure, serializer errors included, is caught and reported only as false,
				// whereas Load lets its errors through.
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
