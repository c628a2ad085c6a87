using BrowserLauncher.WorkspaceBrowser;

namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// Sends a store's NGS cookie to the browser as the reply to requestId.
    /// </summary>
    public delegate void CookieDispatcher(string cookie, string requestId);

    /// <summary>
    /// Sends a store's secondary token to the browser as the reply to requestId.
    /// </summary>
    public delegate void SecondaryDSAuthTokenDispatcher(string token, string requestId);

    /// <summary>
    /// Takes a step of the version handshake: the browser's hello or its pre-init data.
    /// </summary>
    public delegate void HandshakeHandler(MessageFromBrowser id, string message);

    /// <summary>
    /// Sends a cached token entry to the browser under the given reply id.
    /// </summary>
    public delegate void SendTokenDispatcher(MessageToBrowser id, string tokenEntry, string errorMessage);

    /// <summary>
    /// Sends the store configuration reply (JSON) to the browser.
    /// </summary>
    public delegate void StoreConfigDispatcher(string message);

    /// <summary>
    /// Brings the program's view up to date once a token from the browser has been stored.
    /// </summary>
    public delegate void ReInitializeUIHandler();

    /// <summary>
    /// Sends the outcome of a workspace page call (JSON) to the browser as the reply to requestId.
    /// </summary>
    public delegate void SendCebWSUICallbackDispatcher(string requestId, string response);
}
