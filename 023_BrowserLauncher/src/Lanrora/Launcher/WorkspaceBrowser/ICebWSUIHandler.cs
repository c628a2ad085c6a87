using Dazzle.Model;

namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// What the program does for the browser's workspace page: each call answers the browser
    /// itself (through the channel) under the request's id, except the two that return their
    /// outcome.
    /// </summary>
    public interface ICebWSUIHandler
    {
        void GetFileUri(string requestId, string iconId);

        void LaunchResource(string requestId, string callbackId, string wsuiJsonParams, string storeUrl);

        void EnumerateResources(string requestId, string storeUrl, bool preferCached);

        bool LogOffFromBrowser(string storeUrl);

        bool DeleteStore(IProvider provider);
    }
}
