/*
 * The list of subset definitions kept in an XML file, written as repeated SubsetDefn elements.
 * Load reads the file, or creates an empty one, and records FullPath. Save() writes back to that
 * path, so a config built in code needs FullPath set or must use the path overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

namespace ESObjects
{
    [DataContract]
    public class ESSubsetConfig
    {
        /// <summary>
        /// Not part of the XML. Load sets it, and Save(string) leaves it unchanged.
        /// </summary>
        [XmlIgnore]
        public string FullPath { get; set; }

        [XmlElement(ElementName = "SubsetDefn")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESSubsetDefn> SubsetDefns { get; set; }

        public ESSubsetConfig()
        {
            this.SubsetDefns = new List<ESSubsetDefn>();
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(FullPath))
                throw new Exception("Error occurred while trying to save the subset config. Error: path unknown.");
            Save(FullPath);
        }

        /// <summary>
        /// StreamWriter replaces any existing file. A failure is rethrown with the path and only
        /// the inner message.
        /// </summary>
        public void Save(string fullPath)
        {
            try
            {
                using (System.IO.TextWriter writer = new System.IO.StreamWriter(fullPath))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(ESSubsetConfig));
                    xs.Serialize(writer, this);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error saving subset config file to path '{fullPath}'. Error: {ex.Message}");
            }
        }

        /// <summary>
        /// A missing file is created empty and saved. A file that cannot be read or deserialized
        /// throws and is left as it is.
        /// </summary>
        public static ESSubsetConfig Load(string fullPath)
        {
            ESSubsetConfig subsetConfig = null;
            try
            {
                if (!File.Exists(fullPath))
                {
                    subsetConfig = new ESSubsetConfig();
                    subsetConfig.FullPath = fullPath;
                    subsetConfig.Save();
                    return subsetConfig;
                }

                using (XmlReader reader = XmlReader.Create(fullPath))
                {
                    string rootName = "";
                    // Passes the root element's name, or "" when the content does not start with
                    // an element, to XmlSerializerCache.Get with the type. The serializer it
                    // returns then reads from the same reader.
                    if (reader.MoveToContent() == XmlNodeType.Element)
                        rootName = reader.Name;
                    XmlSerializer xs = RenneNia.XmlSerializerCache.Get(typeof(ESSubsetConfig), rootName);
                    subsetConfig = (ESSubsetConfig)xs.Deserialize(reader);
                    subsetConfig.FullPath = fullPath;
                    return subsetConfig;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error loading subset config file from path '{fullPath}'. Error: {ex.Message}");
            }
        }
    }
}
