/*
 * Implements the web view on top of the single shared ConsolePage. Each instance registers itself
 * on the page under its friendly name, and every navigation, script call, cookie deletion and
 * close is forwarded to the page using that name. LoadURL raises LoadingStateChanged before and
 * after the page navigates. The page calls OnNavigationStarting back for each URL, which records
 * the URL if asked, applies the intercept options and catches the OIDC redirect scheme.
 */
using System;
using System.Collections.Generic;
using Dazzle.Browsers;
using Dazzle.Browsers.CustomEventHandler;
using Stubs.BrowserPage;

namespace Browsers
{
    /// <summary>
    /// The program's web view, shown by the browser engine (here the console page stand-in).
    /// </summary>
    public class EdgeBrowser : ICtxWebBrowser
    {
        /// <summary>Scheme the sign-in page redirects to when OIDC sign-in has finished.</summary>
        public const string OidcRedirectScheme = "ctxwinamloauth";

        private readonly ConsolePage page;
        private readonly string friendlyName;
        /// <summary>
        /// Only stored so GetAADOAuthHandler can return it; nothing in this class invokes it.
        /// </summary>
        private EventHandler aadOAuthHandler;

        public BrowserOptions browserOptions { get; }
        public IBrowserEnvironment Environment { get; }
        /// <summary>
        /// Filled by OnNavigationStarting only while RecordNavigationUrls is true, and never
        /// cleared here.
        /// </summary>
        public List<string> NavigationUrls { get; } = new List<string>();

        public EdgeBrowser(IBrowserEnvironment environment, string friendlyName, BrowserOptions options)
        {
            Environment = environment;
            // Defaults to "browser"; this name addresses every call this instance makes to the
            // page.
            this.friendlyName = friendlyName ?? "browser";
            browserOptions = options;
            // Every browser uses the same page instance; they are told apart only by friendlyName.
            page = ConsolePage.Instance;
            // The page navigates its view as a user's click or a form would: <view>.LoadURL("url").
            page.AddHostObject(this.friendlyName, this);
        }

        public object GetUIElement => this;
        public string ConfigUrl { get; set; }
        public IntPtr SspHandle { get; set; }
        public bool RecordNavigationUrls { get; set; }

        public event EventHandler<CtxLoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;

        public void SetJavaScriptObjectRepository(object scriptObject, string name, bool isAsync)
        {
            page.AddHostObject(name, scriptObject, isAsync);
        }

        public void ExecuteScriptAsync(string functionName, params object[] args)
        {
            page.ExecuteScript(friendlyName, functionName, args);
        }

        public void LoadURL(string url)
        {
            // The end event is raised as soon as Navigate returns, whether or not
            // OnNavigationStarting cancelled the navigation.
            LoadingStateChanged?.Invoke(this, new CtxLoadingStateChangedEventArgs(true, url));
            page.Navigate(friendlyName, url, OnNavigationStarting);
            LoadingStateChanged?.Invoke(this, new CtxLoadingStateChangedEventArgs(false, url));
        }

        /// <summary>Returns true to cancel the navigation.</summary>
        private bool OnNavigationStarting(string url)
        {
            if (RecordNavigationUrls)
            {
                NavigationUrls.Add(url);
            }
            // The intercept check runs first, so an intercepted URL never reaches the OIDC check.
            // interceptUrl is a struct field reached in place through the options object, so the
            // current handlers and the current CancelRequest are used. With CancelRequest false
            // the navigation goes ahead.
            if (browserOptions.interceptUrl.Intercepts(url))
            {
                browserOptions.interceptUrl.RaiseNavigationStarting(this);
                return browserOptions.interceptUrl.CancelRequest;
            }
            // Example: "ctxwinamloauth:?code=1" matches, in any letter case; "ctxwinamloauthx:"
            // does not, because the colon must follow the scheme directly.
            if (url.StartsWith(OidcRedirectScheme + ":", StringComparison.OrdinalIgnoreCase))
            {
                OnOIDCAuthCompleteEvent?.Invoke(this, new OidcAuthCompletedEventArgs(url));
                // The redirect is consumed: the event is raised and the navigation is always
                // cancelled.
                return true;
            }
            return false;
        }

        public void DeleteCookies()
        {
            // Cookie deletion and closing call page script functions by name on this browser's
            // view; no result comes back.
            page.ExecuteScript(friendlyName, "deleteAllCookies", new object[0]);
        }

        public void DeleteCookiesWithName(string name, string url)
        {
            page.ExecuteScript(friendlyName, "deleteCookies", new object[] { name, url });
        }

        public void CloseBrowser()
        {
            page.ExecuteScript(friendlyName, "close", new object[0]);
        }

        public EventHandler GetAADOAuthHandler()
        {
            return aadOAuthHandler;
        }

        public void SetAADOAuthHandler(EventHandler handler)
        {
            aadOAuthHandler = handler;
        }
    }
}
