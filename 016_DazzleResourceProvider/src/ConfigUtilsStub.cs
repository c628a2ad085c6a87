using Dazzle.Logger;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Looks the settings up with ConfigUtils.
    /// </summary>
    public class ConfigUtilsStub : IConfigUtilsStub
    {
        public bool GetBoolValueWithSharedConfig(CachedRegistryKey[] keys, string module, string name, bool defaultValue)
        {
            return ConfigUtils.GetBoolValueWithSharedConfig(keys, module, name, defaultValue);
        }

        public bool? GetOptionalBoolValueWithSharedConfig(CachedRegistryKey[] keys, string module, string name, bool? defaultValue)
        {
            // Unlike the bool lookup, this one is not given module.
            return ConfigUtils.GetOptionalBoolValue(keys, name, defaultValue);
        }

        public string GetStringValueWithSharedConfig(CachedRegistryKey[] keys, string module, string name, string defaultValue, ref bool sharedFound, ref bool regFound, bool trim, bool expand)
        {
            // Only regFound is passed on, so sharedFound keeps the caller's value. module is not
            // used here.
            return ConfigUtils.GetStringValue(keys, name, defaultValue, ref regFound, trim, expand);
        }
    }
}
