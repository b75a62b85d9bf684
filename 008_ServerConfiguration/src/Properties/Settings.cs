using System.Configuration;

namespace ServerConfiguration.Properties
{
    /// <summary>
    /// What the tool remembers between runs: the view mode, the last application viewed (as
    /// JSON) and the sign-in script for CAM.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>True until the settings of an earlier version are taken over.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpdateRequired
        {
            get { return (bool)this["UpdateRequired"]; }
            set { this["UpdateRequired"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("advanced")]
        public string LastViewedMode
        {
            get { return (string)this["LastViewedMode"]; }
            set { this["LastViewedMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastViewedApplication
        {
            get { return (string)this["LastViewedApplication"]; }
            set { this["LastViewedApplication"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AuthScript
        {
            get { return (string)this["AuthScript"]; }
            set { this["AuthScript"] = value; }
        }
    }
}
