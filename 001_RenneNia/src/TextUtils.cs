using System;

namespace RenneNia
{
    public static class TextUtils
    {
        private static readonly char[] InvalidNameChars = " `~!@#$%^&*()+-=[]{}\\|;:\"'<>?,/".ToCharArray();

        /// <summary>
        /// Removes the characters that can't stand in an identifier, so the name can serve as a
        /// web method, column or XML name; a name that then starts with a digit gets an
        /// underscore, unless keepLeadingDigit is set.
        /// </summary>
        public static string CleanName(this string name, bool keepLeadingDigit = false)
        {
            if (String.IsNullOrEmpty(name))
                return name;
            string escapedName = name;
            int index;
            while ((index = escapedName.IndexOfAny(InvalidNameChars)) != -1)
                escapedName = escapedName.Remove(index, 1);
            if (!keepLeadingDigit && escapedName.Length > 0 && Char.IsDigit(escapedName[0]))
                escapedName = "_" + escapedName;
            return escapedName;
        }

        public static string AddPrefix(string name, string prefix)
        {
            if (String.IsNullOrEmpty(prefix) || String.IsNullOrEmpty(name) || name.StartsWith(prefix))
                return name;
            return prefix + name;
        }

        public static string RemovePrefix(string name, string prefix)
        {
            if (String.IsNullOrEmpty(prefix) || String.IsNullOrEmpty(name) || !name.StartsWith(prefix))
                return name;
            return name.Substring(prefix.Length);
        }

        /// <summary>
        /// The web method name of an imported object: its cleaned name.
        /// </summary>
        public static string GenerateWebMethodName(string name)
        {
            return CleanName(name);
        }
    }
}
