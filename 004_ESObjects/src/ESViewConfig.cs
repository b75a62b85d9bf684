/*
 * Records which views are active in each cube and stores this as XML: repeated Cube elements
 * holding View elements with Name and Active attributes. Callers Load it, change it with
 * AddOrReplace or Delete, query IsViewActive, and Save it back. Cube names are matched without
 * case as given, while view names are first passed through TextUtils.CleanName and then matched
 * without case, so every lookup agrees with what AddOrReplace stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using RenneNia;

namespace ESObjects
{
    [DataContract]
    public class ESViewConfig
    {
        /// <summary>
        /// Set by Load. The parameterless Save needs it.
        /// </summary>
        [XmlIgnore]
        public string FullPath { get; set; }

        [XmlElement(ElementName = "Cube")]
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<Cube> Cubes { get; set; }

        public ESViewConfig()
        {
            Cubes = new List<Cube>();
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(FullPath))
                throw new Exception("Error occurred while trying to save the view config. Error: path unknown.");
            Save(FullPath);
        }

        /// <summary>
        /// StreamWriter replaces the file, and this overload leaves FullPath unchanged. Errors
        /// carry only the inner message.
        /// </summary>
        public void Save(string fullPath)
        {
            try
            {
                using (System.IO.TextWriter writer = new System.IO.StreamWriter(fullPath))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(ESViewConfig));
                    xs.Serialize(writer, this);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error saving view config file to path '{fullPath}'. Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the cube when it is missing, keeping the casing of the given name. An existing
        /// entry for the view is removed and a new one appended, so a replaced view moves to the
        /// end. Active is stored as "true" or "false", which IsViewActive accepts.
        /// </summary>
        public void AddOrReplace(string cubeName, string methodName, bool active)
        {
            string cleanMethodName = TextUtils.CleanName(methodName);
            if (Cubes == null)
                Cubes = new List<Cube>();

            Cube cube = Cubes.FirstOrDefault(x => x.Name.ToLower() == cubeName.ToLower());
            if (cube == null)
            {
                cube = new Cube() { Name = cubeName };
                cube.Views = new List<View>();
                Cubes.Add(cube);
            }

            View view = cube.Views.FirstOrDefault(x => x.Name.ToLower() == cleanMethodName.ToLower());
            if (view != null)
                cube.Views.Remove(view);

            view = new View() { Name = cleanMethodName, Active = active.ToString().ToLower() };
            cube.Views.Add(view);
        }

        /// <summary>
        /// As in AddOrReplace, methodName is cleaned before it is matched against the stored entry.
        /// </summary>
        public void Delete(string cubeName, string methodName)
        {
            // Nothing changes when the cube or view is unknown, and a cube whose last view is
            // removed stays in the list.
            if (Cubes == null)
                return;

            Cube cube = Cubes.FirstOrDefault(x => x.Name.ToLower() == cubeName.ToLower());
            if (cube == null)
                return;
            if (cube.Views == null)
                return;
            var view = cube.Views.FirstOrDefault(x => x.Name.ToLower() == TextUtils.CleanName(methodName).ToLower());
            if (view != null)
                cube.Views.Remove(view);
        }

        /// <summary>
        /// An empty path gives an unsaved config with no FullPath. A missing file is created empty.
        /// Malformed XML throws instead of being replaced.
        /// </summary>
        public static ESViewConfig Load(string fullPath)
        {
            try
            {
                if (string.IsNullOrEmpty(fullPath))
                    return new ESViewConfig();
                if (!File.Exists(fullPath))
                {
                    ESViewConfig ci = new ESViewConfig();
                    ci.FullPath = fullPath;
                    ci.Save();
                    return ci;
                }
                using (XmlReader reader = XmlReader.Create(fullPath))
                {
                    string rootName = "";
                    // As in ESSubsetConfig.Load, the root element's name, or "" when there is no
                    // element, is passed with the type to XmlSerializerCache.Get.
                    if (reader.MoveToContent() == XmlNodeType.Element)
                        rootName = reader.Name;
                    XmlSerializer xs = XmlSerializerCache.Get(typeof(ESViewConfig), rootName);
                    ESViewConfig rc = (ESViewConfig)xs.Deserialize(reader);
                    rc.FullPath = fullPath;
                    return rc;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error loading view config file from path '{fullPath}'. Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Defaults to true. Only a matching entry whose Active is neither "yes" nor "true",
        /// ignoring case, makes a view inactive. For example, "Yes" and "TRUE" give true, while
        /// "no", "1" or "" give false. An unknown cube or view gives true.
        /// </summary>
        public bool IsViewActive(string cubeName, string methodName)
        {
            if (Cubes != null)
            {
                Cube cube = Cubes.FirstOrDefault(x => x.Name.ToLower() == cubeName.ToLower());
                if (cube != null)
                {
                    if (cube.Views != null)
                    {
                        View view = cube.Views.FirstOrDefault(v => v.Name.ToLower() == TextUtils.CleanName(methodName).ToLower());
                        if (view != null)
                        {
                            if ((view.Active.ToLower() != "yes") && (view.Active.ToLower() != "true"))
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// XmlSerializer writes Name as an attribute and lists Views as View elements with no
        /// wrapping element. View likewise keeps Name and Active as attributes.
        /// </summary>
        [DataContract]
        [XmlSerializerFormat]
        public class Cube
        {
            [XmlAttribute]
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public string Name { get; set; }

            [XmlElement(ElementName = "View")]
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public List<View> Views { get; set; }
        }

        [DataContract]
        [XmlSerializerFormat]
        public class View
        {
            [XmlAttribute]
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public string Name { get; set; }

            [XmlAttribute]
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public string Active { get; set; }
        }
    }
}
