// Stand-in for the Windows Script Host shell's shortcuts (IWshRuntimeLibrary). Shell links are the
// Windows desktop's own format and are not rebuilt: a shortcut saves its target, description and
// icon as plain "Name=value" lines in the file it was created for.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            public Shortcut(string fullName)
            {
                FullName = fullName;
            }

            public string Description { get; set; }
            public string TargetPath { get; set; }
            public string IconLocation { get; set; }
            public string FullName { get; private set; }

            public void Save()
            {
                File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "Description=" + Description, "IconLocation=" + IconLocation });
            }
        }
    }
}
