/*
 * Stores the list of published stored procedures in an XML file through DataContractSerializer,
 * for both writing and reading. Load returns an empty config for an empty path and creates and
 * saves an empty file for a missing one. Otherwise Load reads the file and records its path, so
 * the parameterless Save writes back to the same place.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ESObjects
{
	/// <summary>
	/// FullPath is ignored by the serializer, so it is never written to the file; Load sets it to
	/// the path it read.
	/// </summary>
	[DataContract]
	public class SQLStoredProcConfig
	{
		[IgnoreDataMember]
		public string FullPath { get; set; }

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<ESPublishedStoredProc> PublishedStoredProcs { get; set; }

		#endregion

		public SQLStoredProcConfig()
		{
			PublishedStoredProcs = new List<ESPublishedStoredProc>();
		}

		/// <summary>
		/// Throws unless FullPath is set, which Load does for any non-empty path.
		/// </summary>
		public void Save()
		{
			if (string.IsNullOrEmpty(FullPath))
				throw new Exception("Error occurred while trying to save the strored procedure config. Error: path unknown.");
			Save(FullPath);
		}

		public void Save(string fullPath)
		{
			try
			{
				if (string.IsNullOrEmpty(fullPath))
					throw new Exception("Path unknown.");

				// FileMode.Create truncates an existing file, so the whole config is rewritten
				// each time.
				using (FileStream stream = new FileStream(fullPath, FileMode.Create))
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(SQLStoredProcConfig));
					serializer.WriteObject(stream, this);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the empty-path check, is rethrown as a plain Exception
				// with only the original message.
				throw new Exception("Error saving stored procedure config file to path '" + fullPath + "'. Error: " + ex.Message);
			}
		}

		public static SQLStoredProcConfig Load(string fullPath)
		{
			if (string.IsNullOrEmpty(fullPath))
				return new SQLStoredProcConfig();

			if (!File.Exists(fullPath))
			{
				SQLStoredProcConfig newConfig = new SQLStoredProcConfig();
				newConfig.FullPath = fullPath;
				newConfig.Save();
				return newConfig;
			}

			try
			{
				using (FileStream stream = new FileStream(fullPath, FileMode.Open))
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(SQLStoredProcConfig));
					SQLStoredProcConfig config = (SQLStoredProcConfig)serializer.ReadObject(stream);
					// An absent list element leaves the property null because no constructor runs;
					// replacing it keeps PublishedStoredProcs non-null for callers.
					if (config.PublishedStoredProcs == null)
						config.PublishedStoredProcs = new List<ESPublishedStoredProc>();
					config.FullPath = fullPath;
					return config;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error loading stored procedure config from path '" + fullPath + "'. Error: " + ex.Message);
			}
		}
	}
}
