namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Ids of the replies the program sends as ClientResponseMessage. A reply that answers a
    /// BrowserMessageId message keeps that message's number; GenericResponse is outside both ranges.
    /// </summary>
    public enum MessageToBrowser
    {
        SetStoreConfigDataToBrowser = 21,
        SetCachedPrimaryTokenToBrowser = 23,
        SetCachedOIDCTokenToBrowser = 26,
        GenericResponse = 1000,
    }
}
