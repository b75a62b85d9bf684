/*
 * Keeps the list of published process definitions in an XML file written and read with
 * DataContractSerializer. Load reads the file, or creates and saves an empty one when none exists,
 * and remembers the path in FullPath. Save() writes back to that remembered path, and Save(path)
 * writes to another path and takes it as the new FullPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// The published process definitions, stored with DataContractSerializer at FullPath.
    /// </summary>
    [DataContract]
    public class ESProcessConfig
    {
        /// <summary>
        /// Not part of the XML. Only Load and a successful Save(path) set it, so Save() on a
        /// freshly constructed config throws until one of them has run.
        /// </summary>
        [IgnoreDataMember]
        public string FullPath { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESProcessDefn> ProcessDefns { get; set; }

        public ESProcessConfig()
        {
            ProcessDefns = new List<ESProcessDefn>();
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(FullPath))
                throw new Exception("Error occurred while trying to save the process config. Error: path unknown.");
            Save(FullPath);
        }

        public void Save(string fullPath)
        {
            try
            {
                // An existing file is overwritten. Errors come back as a new exception holding
                // only the original message, with FullPath unchanged.
                using (FileStream stream = new FileStream(fullPath, FileMode.Create))
                    new DataContractSerializer(typeof(ESProcessConfig)).WriteObject(stream, this);
                FullPath = fullPath;
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving process config file to path '" + fullPath + "'. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// A missing file gives a new, saved, empty config.
        /// </summary>
        public static ESProcessConfig Load(string fullPath)
        {
            if (!File.Exists(fullPath))
            {
                ESProcessConfig newConfig = new ESProcessConfig();
                // Called outside the try, so an error in writing the new file reports as a save
                // error rather than a load error.
                newConfig.Save(fullPath);
                return newConfig;
            }
            try
            {
                using (FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    ESProcessConfig config = (ESProcessConfig)new DataContractSerializer(typeof(ESProcessConfig)).ReadObject(stream);
                    // The serializer skips the constructor, so without this check a file lacking
                    // the element would leave ProcessDefns null.
                    if (config.ProcessDefns == null)
                        config.ProcessDefns = new List<ESProcessDefn>();
                    config.FullPath = fullPath;
                    return config;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading process config from path '" + fullPath + "'. Error: " + ex.Message);
            }
        }
    }
}
