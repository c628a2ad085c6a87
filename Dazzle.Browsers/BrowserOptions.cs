using System;
using System.Collections.Generic;

namespace Dazzle.Browsers
{
    /// <summary>
    /// Options a browser is created with; the browser reads them on every navigation.
    /// </summary>
    public class BrowserOptions
    {
        /// <summary>
        /// A navigation to PostLogoutRedirectUri raises NavigationStarting, and is dropped when
        /// CancelRequest is set.
        /// </summary>
        public struct InterceptURL
        {
            public string PostLogoutRedirectUri;
            public string StoreUrl;
            public bool CancelRequest;
            public event EventHandler<EventArgs> NavigationStarting;

            public bool Intercepts(string url)
            {
                return !string.IsNullOrEmpty(PostLogoutRedirectUri) &&
                       url.StartsWith(PostLogoutRedirectUri, StringComparison.OrdinalIgnoreCase);
            }

            public void RaiseNavigationStarting(object sender)
            {
                NavigationStarting?.Invoke(sender, EventArgs.Empty);
            }
        }

        public InterceptURL interceptUrl;

        /// <summary>Headers sent with every navigation request.</summary>
        public Dictionary<string, string> additionalHeaders = new Dictionary<string, string>();
    }
}
