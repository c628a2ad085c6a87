namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Payload of StartAppProtectionService: the request carries no data.
    /// </summary>
    public class StartAppProtectionServiceRequestPayload
    {
    }
}
