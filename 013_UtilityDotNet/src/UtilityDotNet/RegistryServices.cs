/*
 * Wraps Microsoft.Win32.Registry behind IRegistryServices: OpenSubKey opens a read-only key in the
 * chosen hive, and the Get methods read from such a key, turning a null key, a missing value or
 * any exception into the caller's default. The HKLM-then-HKCU lookup combines them and disposes
 * each key it opens; keys returned by OpenSubKey belong to the caller.
 */
using System;
using Microsoft.Win32;

namespace UtilityDotNet
{
    /// <summary>
    /// IRegistryServices over Microsoft.Win32.Registry. Reads never throw: a missing or
    /// unreadable key or value gives the default.
    /// </summary>
    public class RegistryServices : IRegistryServices
    {
        public RegistryKey OpenSubKey(string path, RegistryBase registryBase)
        {
            try
            {
                // Any value other than HKLM selects HKCU.
                RegistryKey hive = registryBase == RegistryBase.HKLM ? Registry.LocalMachine : Registry.CurrentUser;
                return hive.OpenSubKey(path, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object GetValue(RegistryKey key, string valueName, object defaultValue)
        {
            try
            {
                return key?.GetValue(valueName, defaultValue) ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public string GetStringValue(RegistryKey key, string valueName, string defaultValue, bool expandEnvironmentNames)
        {
            try
            {
                var options = expandEnvironmentNames ? RegistryValueOptions.None : RegistryValueOptions.DoNotExpandEnvironmentNames;
                // Null is passed as the default so that a missing value and a null key both end in
                // the caller's default; any other value is returned through ToString.
                object value = key?.GetValue(valueName, null, options);
                return value == null ? defaultValue : value.ToString();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public int GetDwordValue(RegistryKey key, string valueName, int defaultValue)
        {
            try
            {
                object value = key?.GetValue(valueName, null);
                // Convert.ToInt32 throws for a value it cannot convert, such as a string that is
                // not a number, and the catch then gives the default.
                return value == null ? defaultValue : Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public bool GetStringValueFromHKLMIfNotThenHKCU(string path, string valueName, out string value, string defaultValue, bool expandEnvironmentNames)
        {
            foreach (RegistryBase registryBase in new[] { RegistryBase.HKLM, RegistryBase.HKCU })
            {
                using (RegistryKey key = OpenSubKey(path, registryBase))
                {
                    string found = GetStringValue(key, valueName, null, expandEnvironmentNames);
                    // A value found in HKLM ends the loop, so HKCU is read only when HKLM lacks
                    // the key or the value; a null key from OpenSubKey makes GetStringValue return
                    // null.
                    if (found != null)
                    {
                        value = found;
                        return true;
                    }
                }
            }

            value = defaultValue;
            return false;
        }
    }
}
