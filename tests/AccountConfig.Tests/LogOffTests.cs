/*
 * Tests logging a store off at its identity provider through AuthmanLite.ClearStateForStore, with
 * the test acting as the page. LogOff starts the clear on a task, waits for the page request
 * handleLogOffForStore, and answers with SetLoggedOffComplete carrying sign-out URLs keyed by the
 * store's ConfigURL. Everything the console page writes is collected in pageOutput, which is how
 * the navigation to the sign-out URL is found. Each store is given the chained log-off property in
 * the registry and then reloaded, so that the property takes effect.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Stubs.BrowserPage;
using Xunit;

namespace AccountConfig.Tests
{
    /// <summary>Logging a store off at its identity provider (WebLogOffHandler), through the program's AccountHost.</summary>
    public class LogOffTests : IClassFixture<StandIns>, IDisposable
    {
        private readonly StandIns standIns;
        private readonly Page page = new Page();
        /// <summary>
        /// Read in the first test to find the navigate line. It is wrapped with
        /// TextWriter.Synchronized because the page writes from threads other than the test's.
        /// </summary>
        private readonly StringWriter pageOutput = new StringWriter();
        private IProvider store;

        public LogOffTests(StandIns standIns)
        {
            this.standIns = standIns;
            page.Call("ctxsNative.AuthmanLiteReady(\"{}\")");
            // Each test's constructor points the console page's Output at its own writer, so a
            // test reads only its own lines.
            ConsolePage.Instance.Output = TextWriter.Synchronized(pageOutput);
        }

        public void Dispose()
        {
            page.Dispose();
        }

        /// <summary>Adds a store whose properties ask for the identity provider's sign-out too.</summary>
        private IProvider AddChainedLogOffStore()
        {
            page.Host.AddStore("idp", standIns.StoreUrl, false, null, null, 0, out store);
            // Opened writable (true) to add the property to the store's saved values under
            // SitesKey plus its ID.
            using (var key = Registry.CurrentUser.OpenSubKey(Dazzle.ResourceProvider.StoreProviderFactory.SitesKey + "\\" + store.ID, true))
            {
                key.SetValue(Dazzle.Config.propertyIdpChainedLogOff, "true");
            }
            // The store reads its values when it is loaded.
            page.State.Providers.Remove(store);
            // Replaces the provider in State.Providers with one loaded afresh from the same key,
            // so that the chained log-off value is read.
            store = new Dazzle.ResourceProvider.StoreProviderFactory().Load(page.State, Registry.CurrentUser.OpenSubKey(Dazzle.ResourceProvider.StoreProviderFactory.SitesKey + "\\" + store.ID));
            page.State.Providers.Add(store);
            return store;
        }

        /// <summary>Logs the store off; the page answers with the store's sign-out URL.</summary>
        private Task LogOff(IProvider provider, string webLogoffUrl)
        {
            var logOff = Task.Run(() => page.Host.AuthmanLite.ClearStateForStore(provider));
            // Argument 0 is the request id that the reply must echo, and argument 1 is the store's
            // ConfigURL.
            var args = page.Expect("handleLogOffForStore");
            Assert.Equal(provider.ConfigURL, args[1]);
            var urls = JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<string, object> { { provider.ConfigURL, new { weblogoffUrl = webLogoffUrl } } });
            // The URL map is serialized twice. The outer pass turns the JSON into a quoted string
            // literal: {"a":1} becomes "{\"a\":1}", which is passed as the call's second argument.
            page.Call("ctxsNative.SetLoggedOffComplete(\"" + args[0] + "\", " + JsonConvert.SerializeObject(urls) + ")");
            return logOff;
        }

        [Fact]
        public void IdpLogOff_LoadsTheSignOutUrlWithTheProgramsRedirect_AndEndsOnTheRedirect()
        {
            var provider = AddChainedLogOffStore();

            // The URL carries its own post_logout_redirect_uri and a client parameter, to show
            // which one gets replaced and which is kept.
            var logOff = LogOff(provider, standIns.ConfigUrl + "logout?post_logout_redirect_uri=https%3A%2F%2Fidp.example%2Fdone&client=dazzle");

            Assert.True(logOff.Wait(10000));
            // Takes the first output line that navigates to the logout path, then cuts from "http"
            // to get the URL.
            string navigated = pageOutput.ToString().Split('\n').First(l => l.Contains("navigate " + standIns.ConfigUrl + "logout"));
            var query = System.Web.HttpUtility.ParseQueryString(new Uri(navigated.Substring(navigated.IndexOf("http"))).Query);
            // The page's redirect to idp.example has been replaced by the program's own redirect
            // URI, while the client value passes through unchanged.
            Assert.Equal("ctxwinamloauth://oidc-longlivedtoken/login", query["post_logout_redirect_uri"]);
            Assert.Equal("dazzle", query["client"]);
            Assert.Equal(provider.ConfigURL, page.Expect("ctxs_exit_webview")[0]);
        }

        [Fact]
        public void IdpLogOff_EndsAfterItsTimeout_WhenTheProviderNeverRedirects()
        {
            var provider = AddChainedLogOffStore();

            // Nothing listens on the configuration service's port + 1: the sign-out page never loads.
            var logOff = LogOff(provider, "http://127.0.0.1:" + (standIns.ConfigPort + 1) + "/logout");

            // The first wait must time out and the second must succeed, so log off ends between 20
            // s and 40 s after the reply.
            Assert.False(logOff.Wait(20000));
            Assert.True(logOff.Wait(20000));
            Assert.Equal(provider.ConfigURL, page.Expect("ctxs_exit_webview")[0]);
        }

        [Fact]
        public void LogOff_Ends_WhenThePagesSignOutUrlsCannotBeRead()
        {
            var provider = AddChainedLogOffStore();
            var logOff = Task.Run(() => page.Host.AuthmanLite.ClearStateForStore(provider));
            var args = page.Expect("handleLogOffForStore");

            // The sign-out URL comes as a plain string instead of an object with weblogoffUrl.
            var urls = JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<string, object> { { provider.ConfigURL, standIns.ConfigUrl + "logout" } });
            page.Call("ctxsNative.SetLoggedOffComplete(\"" + args[0] + "\", " + JsonConvert.SerializeObject(urls) + ")");

            // Even with the malformed reply, log off must still finish within 10 s.
            Assert.True(logOff.Wait(10000));
        }
    }
}
