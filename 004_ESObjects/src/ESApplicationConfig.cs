/*
 * Persists a list of application definitions to an XML file and reads it back. Save writes through
 * DataContractSerializer. Load parses the file into an XDocument and hands its root to an
 * XmlSerializer from RenneNia.XmlSerializerCache.Get, passing the root element's namespace.
 * FullPath sits outside the contract and is set by Load, so a loaded config can call the
 * parameterless Save to write back to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ESObjects
{
	[DataContract]
	public class ESApplicationConfig
	{
		[IgnoreDataMember]
		public string FullPath { get; set; }

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<ESApplicationDefn> ApplicationDefns { get; set; }

		#endregion

		public ESApplicationConfig()
		{
			ApplicationDefns = new List<ESApplicationDefn>();
		}

		/// <summary>
		/// Requires FullPath, which Load sets; a config built with the constructor needs a path
		/// assigned first.
		/// </summary>
		public void Save()
		{
			if (string.IsNullOrEmpty(FullPath))
				throw new Exception("Error occurred while trying to save the application config. Error: path unknown.");
			Save(FullPath);
		}

		public void Save(string fullPath)
		{
			try
			{
				if (string.IsNullOrEmpty(fullPath))
					throw new Exception("Path unknown.");

				// FileMode.Create replaces any existing file, so each save rewrites the whole
				// config.
				using (FileStream stream = new FileStream(fullPath, FileMode.Create))
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(ESApplicationConfig));
					serializer.WriteObject(stream, this);
				}
			}
			catch (Exception ex)
			{
				// Any failure, including the empty-path check above, is rethrown as a plain
				// Exception that carries only the original message.
				throw new Exception("Error saving application config file to path '" + fullPath + "'. Error: " + ex.Message);
			}
		}

		public static ESApplicationConfig Load(string fullPath)
		{
			// An empty path returns an empty config with FullPath unset, so a later parameterless
			// Save throws.
			if (string.IsNullOrEmpty(fullPath))
				return new ESApplicationConfig();

			// A missing file gets an empty config written to it at once, so the first Load creates
			// the file.
			if (!File.Exists(fullPath))
			{
				ESApplicationConfig newConfig = new ESApplicationConfig();
				newConfig.FullPath = fullPath;
				newConfig.Save();
				return newConfig;
			}

			try
			{
				using (StreamReader reader = new StreamReader(fullPath))
				{
					XDocument doc = XDocument.Parse(reader.ReadToEnd());
					if (doc.Root != null)
					{
						string defaultNamespace = "";
						XNamespace rootNamespace = doc.Root.Name.Namespace;
						if (rootNamespace != null && !string.IsNullOrEmpty(rootNamespace.NamespaceName))
							defaultNamespace = rootNamespace.NamespaceName;

						XmlSerializer serializer = RenneNia.XmlSerializerCache.Get(typeof(ESApplicationConfig), null, null, defaultNamespace);
						ESApplicationConfig config = (ESApplicationConfig)serializer.Deserialize(doc.Root.CreateReader());
						// Replaces an absent list, so a returned config never has a null
						// ApplicationDefns.
						if (config.ApplicationDefns == null)
							config.ApplicationDefns = new List<ESApplicationDefn>();
						config.FullPath = fullPath;
						return config;
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error loading application config from path '" + fullPath + "'. Error: " + ex.Message);
			}
			// Reached only when the parsed document has no root element.
			return null;
		}
	}
}
