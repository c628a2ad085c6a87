using Microsoft.Win32;

namespace SSOnChecker
{
    /// <summary>Reader for the Registry</summary>
    public interface IRegistryReader
    {
        /// <summary>Reads a DWORD value from the 64-bit view of the registry</summary>
        /// <returns>the value, or defaultValue when the key or the value is missing</returns>
        int GetValueOrDefault64(RegistryHive hive, string key, string valueName, int defaultValue);
    }
}
