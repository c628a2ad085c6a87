namespace System.Runtime.Versioning
{
    /// <summary>
    /// net48 lacks this attribute (modern .NET only); the program's own copy, marking a member as
    /// written for the named platform.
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
