using System.Collections.Generic;
using Dazzle.BaseClassLibrary.Net;

namespace BrowserLauncherHelper
{
    /// <summary>
    /// Carries identity providers' cookies between the Enterprise Browser and the program's own
    /// web view, keyed by domain (set) or by URL (get).
    /// </summary>
    public interface IIDPCookieTransporter
    {
        void SetWebViewCookies(Dictionary<string, List<Cookie>> cookies);

        Dictionary<string, List<Cookie>> GetWebViewCookies(List<string> urls);
    }
}
