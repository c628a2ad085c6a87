namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// Severity of a reply's outcome.
    /// </summary>
    public enum Severity
    {
        Info,
        Warning,
        Error
    }
}
