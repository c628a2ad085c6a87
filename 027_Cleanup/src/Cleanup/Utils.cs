using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace Cleanup
{
    /// <summary>
    /// Path helpers of the cleanup.
    /// </summary>
    static class Utils
    {
        private static readonly Regex Variable = new Regex("%([^%]+)%");

        /// <summary>
        /// Expands %NAME% tokens with the environment's variables, whatever their case; LOCALAPPDATA
        /// and APPDATA fall back to the user's folders when the variable is not set. The result uses
        /// the platform's directory separator, so that paths compare as strings.
        /// </summary>
        internal static string ExpandEnvironmentVariables(string path)
        {
            if (path == null)
            {
                return null;
            }

            string expanded = Variable.Replace(path, m => LookUp(m.Groups[1].Value) ?? m.Value);
            return expanded.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string LookUp(string name)
        {
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (string.Equals((string)variable.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return (string)variable.Value;
                }
            }

            if (name.Equals("LOCALAPPDATA", StringComparison.OrdinalIgnoreCase))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            if (name.Equals("APPDATA", StringComparison.OrdinalIgnoreCase))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            return null;
        }

        internal static string GetAllUsersStartMenuDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
        }

        internal static string GetAllUsersProgramsDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
        }

        internal static string GetCurrentUserStartMenuDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
        }

        internal static string GetCurrentUserProgramsDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        }
    }
}
