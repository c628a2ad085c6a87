using Microsoft.Win32;

namespace UtilityDotNet
{
    /// <summary>
    /// Registry reads of CWAHelper, behind an interface so that another source can be handed in.
    /// </summary>
    public interface IRegistryServices
    {
        /// <summary>
        /// Opens the key read-only in the given hive; null when it is missing or cannot be opened.
        /// </summary>
        RegistryKey OpenSubKey(string path, RegistryBase registryBase);

        object GetValue(RegistryKey key, string valueName, object defaultValue);

        string GetStringValue(RegistryKey key, string valueName, string defaultValue, bool expandEnvironmentNames);

        int GetDwordValue(RegistryKey key, string valueName, int defaultValue);

        /// <summary>
        /// Reads the value from HKLM, or from HKCU when the HKLM key or value is missing. Returns
        /// whether either hive held the value.
        /// </summary>
        bool GetStringValueFromHKLMIfNotThenHKCU(string path, string valueName, out string value, string defaultValue, bool expandEnvironmentNames);
    }
}
