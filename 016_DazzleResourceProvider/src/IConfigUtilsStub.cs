using Dazzle.Logger;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// The shared-configuration lookups that ProviderSettings makes, behind an interface so that
    /// they can be replaced.
    /// </summary>
    public interface IConfigUtilsStub
    {
        bool GetBoolValueWithSharedConfig(CachedRegistryKey[] keys, string module, string name, bool defaultValue);

        bool? GetOptionalBoolValueWithSharedConfig(CachedRegistryKey[] keys, string module, string name, bool? defaultValue);

        string GetStringValueWithSharedConfig(CachedRegistryKey[] keys, string module, string name, string defaultValue, ref bool sharedFound, ref bool regFound, bool trim, bool expand);
    }
}
