/*
 * Small registry helpers for cleanup code. The hklm flag picks HKLM or HKCU. Only the delete
 * helpers modify keys.
 */
using System;
using Dazzle;
using Dazzle.Logger;
using Microsoft.Win32;

namespace Cleanup
{
    static class RegUtils
    {
        internal static bool HasRegKey(bool hklm, string key)
        {
            if (hklm)
                using (var rc = Registry.LocalMachine.OpenSubKey(key))
                    return (rc != null);

            using (var rc = Registry.CurrentUser.OpenSubKey(key))
                return (rc != null);
        }

        /// <summary>
        /// Returns defaultValue when either the key or the named value is missing.
        /// </summary>
        internal static object GetValue(bool hklm, string key, string valuename, object defaultValue)
        {
            if (hklm)
                using (var rc = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (rc == null)
                        return defaultValue;
                    return rc.GetValue(valuename, defaultValue);
                }

            using (var rc = Registry.CurrentUser.OpenSubKey(key))
            {
                if (rc == null)
                    return defaultValue;
                return rc.GetValue(valuename, defaultValue);
            }
        }

        /// <summary>
        /// Checks the name first, because DeleteValue without a flag throws for an absent value.
        /// The comparison here is case-sensitive.
        /// </summary>
        internal static void DeleteHKCUValue(string key, string valuename)
        {
            using (RegistryKey control = Registry.CurrentUser.OpenSubKey(key, true))
            {
                if (control != null)
                {
                    string[] apps;
                    apps = control.GetValueNames();
                    if (Array.Exists(apps, x => x == valuename))
                    {
                         control.DeleteValue(valuename);
                    }
                }
            }
        }

        /// <summary>
        /// Swallows any deletion error unless throwOnException is true.
        /// </summary>
        internal static void DeleteSubKeyTree(RegistryKey registryKey, string subkey, bool throwOnException)
        {
            try
            {
                registryKey.DeleteSubKeyTree(subkey);
            }
            catch (Exception)
            {
                if (throwOnException)
                    throw;
            }
        }
    }
}
