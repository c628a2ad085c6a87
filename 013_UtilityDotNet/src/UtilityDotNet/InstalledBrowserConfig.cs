namespace UtilityDotNet
{
    /// <summary>
    /// The installed enterprise browser's version and the app versions it supports.
    /// </summary>
    public class InstalledBrowserConfig
    {
        public string CEBVersion { get; set; } = string.Empty;

        public string MinSupportedCWAVersion { get; set; } = string.Empty;

        public string MaxSupportedCWAVersion { get; set; } = string.Empty;
    }
}
