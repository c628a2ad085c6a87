/*
 * Reads DWORD settings from the 64-bit registry view, whatever the process bitness.
 */
using Microsoft.Win32;

namespace SSOnChecker
{
    /// <summary>Reads the Registry</summary>
    public class RegistryReader : IRegistryReader
    {
        /// <inheritdoc />
        public int GetValueOrDefault64(RegistryHive hive, string key, string valueName, int defaultValue)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (RegistryKey subKey = baseKey.OpenSubKey(key))
            {
                object value = subKey?.GetValue(valueName);
                // Only a DWORD value boxes as int. A string, a QWORD or a missing key or value
                // yields defaultValue.
                return value is int ? (int)value : defaultValue;
            }
        }
    }
}
