namespace UtilityDotNet
{
    /// <summary>
    /// Which of the two packages (the app, the enterprise browser) the machine reports installed.
    /// </summary>
    public enum InstalledPackages
    {
        None,
        CWAOnly,
        CEBOnly,
        ALL
    }
}
