/*
 * Runs IdP sign-out for stores that supplied a web log-off URL. AddWebLogOffUrls records one URL
 * per store. When the config switch and the store's chained-logoff property allow it, IdpLogOut
 * loads that URL in the login web view with a fixed post-logout redirect URI added. It then waits
 * until the intercept options report a navigation start, or until a 30-second timer fires. Both
 * outcomes end in OnWebLogOffCompleted, which resets the intercept options, tells AuthmanLite to
 * exit for that store and removes the store's entry. When no entries remain,
 * WebLogOffCompletedForAllStores is raised.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using Dazzle;
using Dazzle.Browsers;
using Dazzle.BaseClassLibrary;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace AuthmanLite
{
    internal class WebLogOffHandler
    {
        private readonly IAuthmanLiteController _authmanLiteController;
        private readonly ICtxWebBrowser _authmanliteLoginView;
        private readonly BrowserOptions _browserOptions;

        /// <summary>
        /// Keyed by store URL. AddWebLogOffUrls adds entries and OnWebLogOffCompleted removes them,
        /// so a count of zero means every recorded store has finished log-off.
        /// </summary>
        private readonly Dictionary<string, string> _webLogOffUrls; // StoreUrl → Logout URL

        /// <summary>
        /// Created once and then reused. Each LoadWebLogoffUrl stops the timer, attaches its own
        /// Elapsed handler and restarts it, and its finally block detaches that handler again.
        /// </summary>
        private Timer?
            _webLogOffTimer; // Timeout timer after 30 seconds when we send a logoff request to the IDP 

        private const string PostLogoutRedirectUriParam = "post_logout_redirect_uri";
        private const string PostLogoutRedirectUri = "ctxwinamloauth://oidc-longlivedtoken/login";
        private const int PostLogoutRedirectTimeout = 30; // Seconds

        internal event EventHandler? WebLogOffCompletedForAllStores; //raised when the entire sign out process of IdP

        private class WebLogoffParams
        {
            [JsonProperty("weblogoffUrl")] public string? WebLogoffUrl { get; set; }
        }

        public WebLogOffHandler(IAuthmanLiteController authmanLiteController, ICtxWebBrowser authmanliteLoginView,
            BrowserOptions browserOptions)
        {
            _authmanLiteController = authmanLiteController;
            _authmanliteLoginView = authmanliteLoginView;
            _browserOptions = browserOptions;

            _webLogOffUrls = new Dictionary<string, string>();
        }

        internal void AddWebLogOffUrls(string webLogoffUrlParams)
        {
            var logoffParamsDict =
                JsonConvert.DeserializeObject<Dictionary<string, WebLogoffParams?>>(webLogoffUrlParams);
            if (logoffParamsDict == null)
                return;

            // The input is a JSON object keyed by store URL, where each value is an object
            // carrying weblogoffUrl. Entries with a null value or an empty URL are skipped, and a
            // store that is already present has its URL overwritten.
            foreach (var logoffParams in logoffParamsDict)
            {
                var storeUrl = logoffParams.Key;
                var weblogoffUrl = logoffParams.Value?.WebLogoffUrl;

                if (!String.IsNullOrEmpty(weblogoffUrl))
                {
                    Tracer.AML.Trace(TraceKind.Info,
                        "WebLogOffUrl for referenceUrl:" + storeUrl + " is: " + weblogoffUrl);
                    _webLogOffUrls[storeUrl] = weblogoffUrl;
                }
            }
        }

        /// <summary>
        /// Returns true if a logoff url was found and logoff is initiated. False if no logoff url is found
        /// </summary>
        /// <param name="store"></param>
        /// <returns></returns>
        internal async Task<bool> IdpLogOut(IProvider store)
        {
            bool isChainedSignoutEnabled = Config.WebLogoffUrlSupport;
            
            // Three conditions must all hold: the config switch is on, a URL is recorded for the
            // store's ConfigURL (a null ConfigURL is looked up as an empty string), and the
            // store's chained-logoff property parses as true. A missing or non-boolean property
            // leaves logOffFromIdp false.
            if (isChainedSignoutEnabled && _webLogOffUrls.ContainsKey(store.ConfigURL ?? ""))
            {
                Boolean.TryParse(store?.GetProperty(Config.propertyIdpChainedLogOff), out var logOffFromIdp);
                if (logOffFromIdp)
                {
                    await LoadWebLogoffUrl(store!.ConfigURL!);
                    // True is returned once LoadWebLogoffUrl finishes, including after it has
                    // caught an error, because that method does not rethrow.
                    return true;
                }
            }

            return false;
        }

        private async Task LoadWebLogoffUrl(string storeUrl)
        {
            Tracer.AML.Trace(TraceKind.Info, "Invoking LoadWebLogoffUrl for " + storeUrl);

            if (!_webLogOffUrls.TryGetValue(storeUrl, out var webLogoffUrl))
            {
                Tracer.AML.Trace(TraceKind.Info, "WebLogOffUrl not found for " + storeUrl);
                return;
            }

            var uriBuilder = new UriBuilder(webLogoffUrl);
            // The query is rebuilt so that post_logout_redirect_uri is added, or replaced if
            // already present, while the other parameters are kept; the query string produced this
            // way is URL-encoded.
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query[PostLogoutRedirectUriParam] = PostLogoutRedirectUri;
            uriBuilder.Query = query.ToString();

            var webLogOffUrlWithRedirectUri = uriBuilder.Uri.ToString();
            // The navigation handler resolves this with true and the timeout resolves it with
            // false. Because both use TrySet calls, only the first result is kept.
            var completionSource = new TaskCompletionSource<bool>();

            EventHandler<EventArgs> onNavigationStarting = (sender, e) =>
            {
                try
                {
                    OnWebLogOffCompleted(sender, e, storeUrl);
                    completionSource.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    Tracer.AML.Error($"Error in OnLogOffCompleted: {ex}");
                    completionSource.TrySetException(ex);
                }
            };

            ElapsedEventHandler onWebLogOffTimeout = (sender, e) =>
            {
                try
                {
                    OnWebLogOffTimeout(sender, e, storeUrl);
                    completionSource.TrySetResult(false);
                }
                catch (Exception ex)
                {
                    Tracer.AML.Error($"Error in OnLogOffTimeout: {ex}");
                    completionSource.TrySetException(ex);
                }
            };

            try
            {
                // These shared intercept settings and the navigation handler are set up before
                // LoadURL runs, so they are already in place when the web view starts navigating.
                _browserOptions.interceptUrl.PostLogoutRedirectUri = PostLogoutRedirectUri; //set postlogoutredirecturi
                _browserOptions.interceptUrl.StoreUrl = storeUrl; //set storeurl
                _browserOptions.interceptUrl.CancelRequest = true; //don't open the redirectURI window
                _browserOptions.interceptUrl.NavigationStarting += onNavigationStarting;

                //start a timeout timer, just in case we receive no browser log-off message
                _webLogOffTimer?.Stop();
                // AutoReset false makes the timer fire once per start, and ??= builds it only on
                // first use.
                _webLogOffTimer ??= new Timer(TimeSpan.FromSeconds(PostLogoutRedirectTimeout).TotalMilliseconds) { AutoReset = false };
                _webLogOffTimer.Elapsed += onWebLogOffTimeout;
                _webLogOffTimer.Start();

                // LoadURL runs on the thread pool. The await on completionSource that follows is
                // what holds this method until the redirect or the timeout.
                await Task.Run(() =>
                {
                    //load the log-off URL for the store
                    _authmanliteLoginView.LoadURL(webLogOffUrlWithRedirectUri);
                });
                //await until the assigned task complete source is resolved or rejected. We do not want the user to wait for the IdP interaction to complete to discard the current session.
                await completionSource.Task;
            }
            catch (Exception ex)
            {
                // On error the store is still treated as finished: its entry is removed and
                // AuthmanLite is told to exit. The exception is placed only on the completion
                // source and is not rethrown.
                Tracer.AML.Error($"Error in LoadWebLogoffUrl: {ex}");
                OnWebLogOffCompleted(this, null, storeUrl);
                completionSource.TrySetException(ex);
            }
            finally
            {
                // Both handlers are detached here because the timer and intercept options are
                // reused; otherwise they would also fire during a later store's log-off.
                if (_webLogOffTimer != null)
                {
                    _webLogOffTimer.Elapsed -= onWebLogOffTimeout;
                }

                if (_browserOptions?.interceptUrl != null)
                {
                    _browserOptions.interceptUrl.NavigationStarting -= onNavigationStarting;
                }
            }
        }

        /// <summary>
        /// Called from the navigation handler, the timeout and the error path. It stops the timer
        /// first so the timer does not fire again for this store.
        /// </summary>
        private void OnWebLogOffCompleted(object? sender, EventArgs? e, string storeUrl)
        {
            _webLogOffTimer?.Stop();

            _browserOptions.interceptUrl.CancelRequest = false; //reset the flag in case it was modified (e.g we are listening for postlogout URI)
            _browserOptions.interceptUrl.PostLogoutRedirectUri = null; //reset postlogoutredirecturi
            _browserOptions.interceptUrl.StoreUrl = null; // reset storeurl
            _authmanLiteController.InformAMLAboutExit(storeUrl);

            _webLogOffUrls.Remove(storeUrl);
            if (_webLogOffUrls.Count == 0)
            {
                WebLogOffCompletedForAllStores?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnWebLogOffTimeout(object? sender, ElapsedEventArgs e, string storeUrl)
        {
            Tracer.AML.Error($"WebLogOff timeout occurred for store: {storeUrl}: " +
                             $"No redirection to custom protocol URI within {PostLogoutRedirectTimeout} seconds.");
            
            OnWebLogOffCompleted(this, EventArgs.Empty, storeUrl);
        }

        /// <summary>
        /// Stops and releases the timer; a later LoadWebLogoffUrl creates a new one through ??=.
        /// </summary>
        internal void Dispose()
        {
            _webLogOffTimer?.Stop();
            _webLogOffTimer?.Dispose();
            _webLogOffTimer = null;
        }
    }
}
