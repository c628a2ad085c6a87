namespace UtilityDotNet
{
    /// <summary>
    /// The registry hive a lookup of IRegistryServices opens its key in.
    /// </summary>
    public enum RegistryBase
    {
        HKLM,
        HKCU
    }
}
