using System.Configuration;

namespace ESExportService.Properties
{
    /// <summary>
    /// The agent's settings, from ESExportService.exe.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>"true" removes the TI processes an export creates when it is done.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("true")]
        public string RemoveTM1Processes
        {
            get { return (string)this["RemoveTM1Processes"]; }
            set { this["RemoveTM1Processes"] = value; }
        }

        /// <summary>"true" removes the TM1 views an export creates when it is done.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("true")]
        public string RemoveTM1Views
        {
            get { return (string)this["RemoveTM1Views"]; }
            set { this["RemoveTM1Views"] = value; }
        }

        /// <summary>Keeps the previous export file when an export fails.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool RetainOldExportsOnFailure
        {
            get { return (bool)this["RetainOldExportsOnFailure"]; }
            set { this["RetainOldExportsOnFailure"] = value; }
        }
    }
}
