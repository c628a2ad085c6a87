using System;
using Microsoft.Win32;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Settings kept in the registry under HKCU\Software\Obrotro\XenDesktop\DesktopViewer (the
    /// desktop's unique id as subkey for per-desktop settings). A user value shadows the value
    /// an administrator set under HKLM.
    /// </summary>
    internal class RegistryDataStore : DataStore
    {
        private const string BaseKeyPath = @"Software\Obrotro\XenDesktop\DesktopViewer\";

        private readonly RegistryKey userKey;
        private readonly RegistryKey machineKey;

        public RegistryDataStore(string uniqueId, bool writable)
        {
            string path = BaseKeyPath + (uniqueId ?? string.Empty);
            userKey = writable ? Registry.CurrentUser.CreateSubKey(path) : Registry.CurrentUser.OpenSubKey(path);
            machineKey = Registry.LocalMachine.OpenSubKey(path);
        }

        /// <summary>
        /// Returns the value <paramref name="valueName"/> of <paramref name="subKey"/> from the first
        /// hive that has it, or null.
        /// </summary>
        public static object registryValueFallback(RegistryKey[] hives, string subKey, string valueName)
        {
            foreach (RegistryKey hive in hives)
            {
                using (RegistryKey key = hive?.OpenSubKey(subKey))
                {
                    object value = key?.GetValue(valueName);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            return null;
        }

        public override object GetSetting(string name)
        {
            return userKey?.GetValue(name) ?? machineKey?.GetValue(name);
        }

        public override void SetSetting(string name, object value)
        {
            if (value is bool || value is int)
            {
                userKey?.SetValue(name, Convert.ToInt32(value), RegistryValueKind.DWord);
            }
            else
            {
                userKey?.SetValue(name, ToText(value), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Writes the user values through. The keys stay open: under Mono every key object of a path
        /// shares one handle, so closing one would close the keys of the other stores.
        /// </summary>
        public override void Commit()
        {
            userKey?.Flush();
        }
    }
}
