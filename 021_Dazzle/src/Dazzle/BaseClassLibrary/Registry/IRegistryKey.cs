namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// The part of a registry key that settings are read from.
    /// </summary>
    public interface IRegistryKey
    {
        /// <summary>
        /// The full path, starting with the hive, e.g. HKEY_CURRENT_USER\Software\X.
        /// </summary>
        string Name { get; }

        object GetValue(string name, object defaultValue);
    }
}
