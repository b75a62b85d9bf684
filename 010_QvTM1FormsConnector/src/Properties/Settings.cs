/*
 * Keeps the login dialog's last URL, authentication method, user name and CAM settings as
 * user-scoped application settings. Each property reads and writes the settings entry with its own
 * name, and the attribute gives the value used until one is saved.
 */
using System.Configuration;

namespace QvTM1FormsConnector.Properties
{
    /// <summary>
    /// What the login dialog remembers between runs (not the password).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by ApplicationSettingsBase.Synchronized so that access to
        /// its values is synchronized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// User scope keeps a separate stored value for each Windows user.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8080")]
        public string URL
        {
            get { return (string)this["URL"]; }
            set { this["URL"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("TM1")]
        public string AuthMethod
        {
            get { return (string)this["AuthMethod"]; }
            set { this["AuthMethod"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserName
        {
            get { return (string)this["UserName"]; }
            set { this["UserName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CAMNamespace
        {
            get { return (string)this["CAMNamespace"]; }
            set { this["CAMNamespace"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CAMDispatchUri
        {
            get { return (string)this["CAMDispatchUri"]; }
            set { this["CAMDispatchUri"] = value; }
        }
    }
}
