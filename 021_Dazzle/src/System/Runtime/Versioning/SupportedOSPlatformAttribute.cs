namespace System.Runtime.Versioning
{
    /// <summary>
    /// net48 polyfill of the platform annotation of modern .NET (no effect), linked into each
    /// assembly that carries the attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class SupportedOSPlatformAttribute : Attribute
    {
        public SupportedOSPlatformAttribute(string platformName)
        {
            PlatformName = platformName;
        }

        public string PlatformName { get; }
    }
}
