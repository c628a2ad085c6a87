using System;
using Microsoft.Win32;

namespace Dazzle
{
    /// <summary>
    /// The program's settings: the values read from the registry under Software\Obrotro\Dazzle
    /// (the machine's value wins over the user's; a missing value gives the default), and the fixed
    /// names and tags the program uses. Partial: each area keeps its settings in a file of its own
    /// (Config.Area.cs).
    /// </summary>
    public static partial class Config
    {
        public const string DazzleRegistryKey = @"Software\Obrotro\Dazzle";

        // Tags of the supportability (user activity) log lines: prefix, then the area.
        public const string SupportabilityPrefix = "[Supportability]";
        public const string SupportabilityAddAccount = "[AddAccount]";

        // Names of the roaming account endpoint values, as RoamingAccountsEndpoints.ToDictionary
        // hands them on.
        public const string RoamingEndpointAccountServiceUrl = "AccountServiceUrl";
        public const string RoamingEndpointContentHash = "ContentHash";
        public const string RoamingEndpointDescription = "Description";
        public const string RoamingEndpointIsPublished = "IsPublished";
        public const string RoamingEndpointName = "Name";
        public const string RoamingEndpointUpdaterType = "UpdaterType";
        public const string RoamingEndpointPlugins = "Plugins";
        public const string RoamingEndpointserviceRecordID = "serviceRecordID";
        public const string RoamingEndpointid = "id";
        public const string RoamingEndpointdiscoveryURL = "discoveryURL";

        /// <summary>
        /// Whether connection leasing syncs its files with the getFiles endpoint (value GetFilesEnabled, default off).
        /// </summary>
        public static bool IsGetFilesEnabled => ReadBool("GetFilesEnabled", false);

        /// <summary>
        /// Reads a value of Software\Obrotro\Dazzle from HKLM, else HKCU; null when neither has it.
        /// </summary>
        public static object ReadValue(string name)
        {
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using (RegistryKey key = hive.OpenSubKey(DazzleRegistryKey, false))
                    {
                        object value = key?.GetValue(name);
                        if (value != null)
                        {
                            return value;
                        }
                    }
                }
                catch (Exception)
                {
                    // An unreadable hive is treated as not having the value.
                }
            }

            return null;
        }

        /// <summary>
        /// A flag value: a DWORD (nonzero is true) or a string ("true"/"false", or a number).
        /// </summary>
        public static bool ReadBool(string name, bool defaultValue)
        {
            object value = ReadValue(name);
            if (value is int number)
            {
                return number != 0;
            }

            string text = value as string;
            if (bool.TryParse(text, out bool flag))
            {
                return flag;
            }

            return int.TryParse(text, out number) ? number != 0 : defaultValue;
        }

        public static int ReadInt(string name, int defaultValue)
        {
            object value = ReadValue(name);
            if (value is int number)
            {
                return number;
            }

            return int.TryParse(value as string, out number) ? number : defaultValue;
        }

        public static string ReadString(string name, string defaultValue)
        {
            return ReadValue(name)?.ToString() ?? defaultValue;
        }
    }
}
