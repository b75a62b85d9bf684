/*
 * Keeps the list of published SQL definitions in an XML file written and read with
 * DataContractSerializer. Load reads the file, or creates and saves an empty one when it is
 * missing, and records the path in FullPath. Save() then writes back to that path, while
 * Save(path) writes to a new path and moves FullPath there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// The published SQL definitions, stored with DataContractSerializer at FullPath.
    /// </summary>
    [DataContract]
    public class ESODBCConfig
    {
        /// <summary>
        /// Not serialized. It is set only by Load and by a successful Save(path), so a config built
        /// with the constructor cannot use Save() until one of those has run.
        /// </summary>
        [IgnoreDataMember]
        public string FullPath { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESPublishedSQL> PublishedODBCs { get; set; }

        public ESODBCConfig()
        {
            PublishedODBCs = new List<ESPublishedSQL>();
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(FullPath))
                throw new Exception("Error occurred while trying to save the SQL config. Error: path unknown.");
            Save(FullPath);
        }

        public void Save(string fullPath)
        {
            try
            {
                // FileMode.Create overwrites an existing file. Any failure is rethrown as a new
                // exception that carries only the original message, and FullPath keeps its old
                // value.
                using (FileStream stream = new FileStream(fullPath, FileMode.Create))
                    new DataContractSerializer(typeof(ESODBCConfig)).WriteObject(stream, this);
                FullPath = fullPath;
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving SQL config file to path '" + fullPath + "'. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// A missing file gives a new, saved, empty config.
        /// </summary>
        public static ESODBCConfig Load(string fullPath)
        {
            if (!File.Exists(fullPath))
            {
                ESODBCConfig newConfig = new ESODBCConfig();
                // This save sits outside the try below, so a failure here surfaces as the save
                // error, not the load error.
                newConfig.Save(fullPath);
                return newConfig;
            }
            try
            {
                using (FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    ESODBCConfig config = (ESODBCConfig)new DataContractSerializer(typeof(ESODBCConfig)).ReadObject(stream);
                    // DataContractSerializer does not run the constructor, so a file without this
                    // element would otherwise leave the list null.
                    if (config.PublishedODBCs == null)
                        config.PublishedODBCs = new List<ESPublishedSQL>();
                    config.FullPath = fullPath;
                    return config;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading SQL config from path '" + fullPath + "'. Error: " + ex.Message);
            }
        }
    }
}
