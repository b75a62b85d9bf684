// Stand-in for the product's licence check (Registration and UserSettings), whose key scheme is
// unknown. It accepts no key: UserIsRegistered always answers "not registered" and "no trial",
// so every operation behind the check stays refused. No setting, file or date changes that.
// UserSettings is loaded from and saved to its file for real.
using System;
using System.IO;
using System.Xml.Serialization;

namespace RenneNia
{
    /// <summary>The registration details a user entered, kept in a settings file.</summary>
    [Serializable]
    public class UserSettings
    {
        public string UserName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string RegistrationKey { get; set; }

        /// <summary>The settings in the file, or null when there is none or it can't be read.</summary>
        public static UserSettings GetSettingsFromFile(string filename)
        {
            if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
                return null;
            try
            {
                using (var stream = File.OpenRead(filename))
                    return (UserSettings)new XmlSerializer(typeof(UserSettings)).Deserialize(stream);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public static void SaveSettings(UserSettings settings, string path, string filename)
        {
            if (!String.IsNullOrEmpty(path))
                Directory.CreateDirectory(path);
            using (var stream = File.Create(filename))
                new XmlSerializer(typeof(UserSettings)).Serialize(stream, settings);
        }
    }

    public static class Registration
    {
        public static string GetUserSettingsPath(string productName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productName ?? "");
        }

        public static string GetUserSettingsFilename(string productName)
        {
            return Path.Combine(GetUserSettingsPath(productName), "UserSettings.xml");
        }

        /// <summary>Always false: this stand-in knows no valid key, and grants no trial.</summary>
        public static bool UserIsRegistered(UserSettings settings, string productName, string version, out bool isTrial, out int trialDaysLeft, bool showMessages)
        {
            isTrial = false;
            trialDaysLeft = 0;
            return false;
        }
    }
}
