using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows.Data;
using System.Windows;
using static ServerConfiguration.Globals;

namespace ServerConfiguration
{
    /// <summary>
    /// This class is the guts of the programs ability to read and write to the ESWebData\es.config file.
    /// Eswebdata\es.config file contains all of the data about what instances we are going to display.
    /// </summary>
    public class Settings : DynamicObject
    {
        /// <summary>
        /// This always points to the filepath for the currently in use config file. 
        /// It s used as a check before writing to the file. And obviously in writing to the file itself.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The deserialized contents of the config file.
        /// </summary>
        public dynamic Config { get; set; }

        /// <summary>
        /// This handy little bit of code allows us to use dynamic typing. This way we no longer need to
        /// typecast objects, we can just write it out 'dynamically'. However the intellisense does not recognize
        /// the dynamic names.
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Member names are lowercased before lookup, so settings.Port and settings.port both
            // read the key "port". Keys stored with capitals in the file are not found this way.
            var name = binder.Name.ToLower();
            var jsonConfig = Config as JObject;
            if (jsonConfig != null)
            {
                JToken token;
                var found = jsonConfig.TryGetValue(name, out token);
                result = token;
                return found;
            }
            return Config.TryGetValue(name, out result);
        }

        /// <summary>
        /// This handy little bit of code allows us to use dynamic typing. This way we no longer need to
        /// typecast objects, we can just write it out 'dynamically'. 
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Writes always succeed and add the key if it is absent; the name is lowercased to
            // match the lookup in TryGetMember.
            Config[binder.Name.ToLower()] = value;
            return true;
        }

        /// <summary>
        /// This reads the information from the config file. If it cannot be read, the default config file
        /// next to the program is used instead.
        /// </summary>
        /// <param name="instanceType">This enum parameter tells the program what type of settings 
        /// object we are trying to manipulate. There are currently two choices ES and TM1Connect.
        /// </param>
        /// <param name="sourceItem">This object is the place where we are doing something. 
        /// We'll store our settings in that location.
        /// </param>
        public Settings(ItemType instanceType, dynamic sourceItem = null)
        {
            // Starts as an empty dictionary. It is replaced by whatever the JSON parser returns,
            // so after loading, Config is no longer this dictionary type.
            Config = new Dictionary<dynamic, dynamic>();
            string directoryName;
            switch (instanceType)
            {
                case (ItemType.ES):
                    if (sourceItem != null)
                    {
                        directoryName = WebDirectory.BasePhysicalPath(sourceItem.PhysicalPath);
                        FileName = directoryName + "\\ESWebData\\es.config";
                    }
                    else
                    {
                        FileName = WebDirectory.AssemblyPath + "\\es.config";
                    }
                    break;
                case (ItemType.TM1Connect):
                    if (sourceItem != null)
                    {
                        directoryName = WebDirectory.BasePhysicalPath(sourceItem.PhysicalPath);
                        var directoryBits = directoryName.Split('\\');
                        // The base path may already end in a "Web" folder; the comparison ignores
                        // case. For example, "C:\App\Web" gives
                        // "C:\App\Web\ESWebData\tm1connect.config", while "C:\App" gives
                        // "C:\App\Web\ESWebData\tm1connect.config".
                        if (directoryBits[directoryBits.Length - 1].ToLower() == "web")
                        {
                            FileName = directoryName + "\\ESWebData\\tm1connect.config";
                        }
                        else
                        {
                            FileName = directoryName + "\\Web\\ESWebData\\tm1connect.config";
                        }
                    }
                    else
                    {
                        FileName = WebDirectory.AssemblyPath + "\\tm1connect.config";
                    }
                    break;
                default:
                    // Any other instance type uses the product-named default file next to the
                    // program, so an existing instance's folder is never consulted for it.
                    FileName = WebDirectory.AssemblyPath + "\\" + ProductSwitch + ".config";
                    break;
            }
            // Every branch above assigns FileName, so this is null only when a path helper
            // returned null.
            if (FileName != null)
            {
                try
                {
                    Config = JsonConvert.DeserializeObject(File.ReadAllText(FileName));

                }
                catch (Exception e)
                {
                    Lgr.LogError("Settings: failed to read " + FileName + ": " + e.Message, e);
                    // Falls back to the default file next to the program. This read is outside any
                    // try, so a missing or unreadable default file throws out of the constructor.
                    Config = JsonConvert.DeserializeObject(File.ReadAllText(WebDirectory.AssemblyPath + "\\" +ProductSwitch + ".config"));
                    // The instance's own file could not be used, so the remembered last-viewed
                    // application is cleared both in memory and in the saved user settings.
                    Globals.LastViewedApplication = null;
                    Properties.Settings.Default.LastViewedApplication = null;
                    Properties.Settings.Default.Save();
                }
            }
            else
            {
                Lgr.LogInfo("Settings: Filename=null (else)");
                Config = JsonConvert.DeserializeObject(File.ReadAllText(WebDirectory.AssemblyPath + "\\" + ProductSwitch + ".config"));
                Globals.LastViewedApplication = null;
                Properties.Settings.Default.LastViewedApplication = null;
                Properties.Settings.Default.Save();
            }
        }


        /// <summary>
        /// This saves all of the data that we have amassed in the programs object set (all of the first level nested
        /// objects) to the file.
        /// </summary>
        /// <param name="configObject"></param>
        public bool SaveSettings(dynamic configObject)
        {
            try
            {
                // Overwrites the whole file with the given object, not with Config, so callers
                // must pass the complete settings.
                File.WriteAllText(FileName, JsonConvert.SerializeObject(configObject, Newtonsoft.Json.Formatting.Indented));
                return true;
            }
            catch (Exception e)
            {
                // Failures are reported to the user and logged, and never thrown; callers find out
                // only from the false result.
                MessageBox.Show("Failed to save configuration settings");
                Lgr.LogError("Failed to save configuration settings: " + e.Message, e);
                return false;
            }
        }

    }

    /// <summary>
    /// This allows us to bind controls two-way to the stored user settings.
    /// </summary>
    public class SettingBindingExtension : Binding
    {
        /// <summary>
        /// Constructs the object setup.
        /// </summary>
        public SettingBindingExtension() : base()
        {
            Initialize();
        }

        /// <summary>
        /// Constructs the object setup.
        /// </summary>
        public SettingBindingExtension(string path) : base(path)
        {
            Initialize();
        }
        void Initialize()
        {
            // Bindings always target the application's default user settings. Two-way mode pushes
            // control edits back into them, but nothing here saves them to disk.
            this.Source = Properties.Settings.Default;
            this.Mode = BindingMode.TwoWay;
        }
    }
}
