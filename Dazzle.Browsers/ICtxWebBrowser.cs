/*
 * Contract for a web view: register host objects, run page scripts, navigate, delete cookies, and
 * listen for loading changes and the OIDC sign-in redirect. In EdgeBrowser, LoadingStateChanged
 * fires around each LoadURL, OnOIDCAuthCompleteEvent fires when a navigation reaches the redirect
 * scheme, and the AAD handler is only stored and returned.
 */
using System;
using Dazzle.Browsers.CustomEventHandler;

namespace Dazzle.Browsers
{
    /// <summary>
    /// A web view hosting a page: objects registered here are callable from page script.
    /// </summary>
    public interface ICtxWebBrowser
    {
        object GetUIElement { get; }
        string ConfigUrl { get; set; }
        IntPtr SspHandle { get; set; }
        bool RecordNavigationUrls { get; set; }

        event EventHandler<CtxLoadingStateChangedEventArgs> LoadingStateChanged;
        event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;

        void SetJavaScriptObjectRepository(object scriptObject, string name, bool isAsync);
        void ExecuteScriptAsync(string functionName, params object[] args);
        void LoadURL(string url);
        void DeleteCookies();
        void DeleteCookiesWithName(string name, string url);
        void CloseBrowser();
        EventHandler GetAADOAuthHandler();
        void SetAADOAuthHandler(EventHandler handler);
    }
}
