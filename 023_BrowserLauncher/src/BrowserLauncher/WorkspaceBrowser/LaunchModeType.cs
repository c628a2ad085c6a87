namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// How a resource is opened in the browser: the "non seamless" flow, where the program hands
    /// the browser its start data, or the "seamless" flow, where the browser asks for it.
    /// </summary>
    public enum LaunchModeType
    {
        NonSeamless = 0,
        Seamless = 1
    }
}
