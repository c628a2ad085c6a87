/*
 * Runs the program's browser-channel jobs end to end. Each test opens a BrowserFixture, sends JSON
 * requests over the WebSocket, and checks the program's messages, found by correlation id through
 * Reply or by message id through Expect. Requests built by Request carry an id, a requestId, an
 * optional storeUrl and a payload, and the replies read through Reply carry that requestId back as
 * correlationId. Tests that need the account side start the fixture with an AccountHost and answer
 * the program's page calls themselves, through ConsolePage's ScriptCalled event and the bridge
 * objects' completion methods. Registry values, event handlers and processes a test adds are
 * undone through SetSetting and OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dazzle;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Shared;
using AccountConfig;
using AuthmanLite;
using Stubs.BrowserPage;
using Xunit;

namespace Lanrora.Launcher.WorkspaceBrowser.Tests
{
    /// <summary>
    /// The Enterprise Browser's jobs as the program's start joins them: a browser connected to
    /// the channel sends its messages and reads the program's replies.
    /// </summary>
    public class BrowserJobTests
    {
        /// <summary>
        /// The reply id expected for a resource enumeration.
        /// </summary>
        private const int GenericResponse = 1000;

        private static string Request(int id, string requestId, string storeUrl = null, string payload = "{}")
        {
            return "{\"id\":" + id + ",\"requestId\":\"" + requestId + "\"" + (storeUrl == null ? "" : ",\"storeUrl\":\"" + storeUrl + "\"") + ",\"payload\":" + payload + "}";
        }

        private static bool Succeeded(JObject reply)
        {
            // An errorCode of 0 inside errorInfo counts as success, and any other code as failure.
            return (int)reply["errorInfo"]["errorCode"] == 0;
        }

        [Fact]
        public void HandshakeGivesTheBrowserTheCurrentStoreAndTheIdpCookiesItHandedOver()
        {
            using (var fixture = new BrowserFixture(("userName", "alice@example.test")))
            {
                // Lists the domain whose cookies the browser hands over below and which the
                // initialize message is expected to carry back.
                fixture.SetSetting(Registry.CurrentUser, "IdentityProvidersToSync", "idp.example.test");
                // This message, with id 12, arrives without any request once the browser is
                // connected, and reports the client's major version as 1.
                JObject hello = fixture.Expect(m => (int)m["id"] == 12);
                Assert.Equal(1, (int)hello["clientVersion"]["majorVersion"]);

                // Request 8 hands over the identity provider's cookies: one session cookie, secure
                // and http-only, with sameSite Lax.
                fixture.Send(Request(8, "c1", payload: "{\"domain\":\"idp.example.test\",\"cookies\":[{\"domain\":\".idp.example.test\",\"name\":\"SID\",\"value\":\"s3cr3t\",\"path\":\"/\",\"session\":true,\"secure\":true,\"httpOnly\":true,\"sameSite\":\"Lax\"}]}"));
                // A browser with major version 1, the same as the client's, gets a message with id
                // 14; the last test shows a different major version getting an exit message
                // instead.
                fixture.Send("{\"id\":4,\"browserVersion\":{\"majorVersion\":1,\"minorVersion\":4,\"patchVersion\":2}}");
                Assert.NotNull(fixture.Expect(m => (int)m["id"] == 14));
                // After this policy info with id 5, the program sends the initialize message with
                // id 0.
                fixture.Send("{\"id\":5,\"appConfigPolicyInfo\":[{\"name\":\"downloads\",\"version\":\"3\"}]}");

                JObject initialize = fixture.Expect(m => (int)m["id"] == 0);
                Assert.Equal(fixture.StoreUrl, (string)initialize["storeUrl"]);
                Assert.Equal("alice@example.test", (string)initialize["username"]);
                // Cookies come grouped under an https origin built from the synced domain, and
                // each one carries a url made of that origin plus a trailing slash, alongside its
                // name, value and sameSite.
                JToken cookie = initialize["ssoIdentityProvidersCookies"]["cookies"]["https://idp.example.test"][0];
                Assert.Equal("SID", (string)cookie["name"]);
                Assert.Equal("s3cr3t", (string)cookie["value"]);
                Assert.Equal("Lax", (string)cookie["sameSite"]);
                Assert.Equal("https://idp.example.test/", (string)cookie["url"]);
            }
        }

        [Fact]
        public void StoreConfigurationListsTheStoreWithItsEndpointsAndSignInSettings()
        {
            // These extra values in the store's registry key are what the store configuration
            // reply is checked against.
            using (var fixture = new BrowserFixture(("AuthDomain", "auth.example.test"), ("tokenServiceUrl", "https://auth.example.test/token"),
                ("trampolineUrl", "https://trampoline.example.test/go"), ("OidcConfiguration", "https://auth.example.test/.well-known")))
            {
                fixture.Send(Request(11, "cfg", payload: "{\"storeUrl\":\"" + fixture.StoreUrl + "\"}"));

                JObject reply = fixture.Reply("cfg");
                // Request 11 is answered with id 21, and the store sits in the first element of
                // stores, keyed by its URL.
                Assert.Equal(21, (int)reply["id"]);
                Assert.True(Succeeded(reply));
                Assert.Equal(fixture.StoreUrl, (string)reply["payload"]["activeStore"]);
                JToken store = reply["payload"]["stores"][0][fixture.StoreUrl];
                Assert.Equal(fixture.StoreUrl, (string)store["endpointsInfo"]["storeUrl"]);
                Assert.Equal("https://auth.example.test/token", (string)store["endpointsInfo"]["tokenService"]);
                // trampolineService holds only the host of trampolineUrl, without scheme and path,
                // while tokenService keeps the full URL.
                Assert.Equal("trampoline.example.test", (string)store["endpointsInfo"]["trampolineService"]);
                Assert.Equal("auth.example.test", (string)store["parsedAccountXml"]["authDomain"]);
                Assert.Equal("https://auth.example.test/.well-known", (string)store["parsedAccountXml"]["oidcConfiguration"]);
            }
        }

        [Fact]
        public void SecondaryTokenComesFromTheOnPremStoresSignIn()
        {
            using (var fixture = new BrowserFixture(("cloudAccount", "False"), ("secureBrowserPolicyUrl", "http://127.0.0.1:1/policy")))
            {
                fixture.Send(Request(14, "tok", payload: "{\"storeUrl\":\"" + fixture.StoreUrl + "\"}"));

                JObject reply = fixture.Reply("tok");
                // Request 14 is answered with id 30; only the Bearer prefix of the token is
                // checked, not its value.
                Assert.Equal(30, (int)reply["id"]);
                Assert.StartsWith("Bearer ", (string)reply["secondaryDSAuthToken"]);
            }
        }

        [Fact]
        public void NgsCookieComesFromTheStoresNgsEndpointForCloudAndOnPremStores()
        {
            using (var onPrem = new BrowserFixture(("cloudAccount", "False")))
            {
                onPrem.Send(Request(6, "onprem", payload: "{\"storeUrl\":\"" + onPrem.StoreUrl + "\"}"));

                JObject reply = onPrem.Reply("onprem");
                // Request 6 is answered with id 5; for the on-premises store, the cookie value
                // starts with the store's name, teststore, followed by a dot.
                Assert.Equal(5, (int)reply["id"]);
                Assert.StartsWith("NGSSESSION=teststore.", (string)reply["NGSCookie"]);
            }

            // The customer differs from the store's name: the cookie comes from the customer's path.
            using (var cloud = new BrowserFixture(("isCloudAccount", "True"), ("CustomerId", "customer42"), ("AuthDomain", "127.0.0.1:{port}/stores")))
            {
                // AddStore turns {port} into the server's port, so AuthDomain names this server's
                // stores root; the cookie then starts with customer42 rather than teststore.
                cloud.Send(Request(6, "cloud", payload: "{\"storeUrl\":\"" + cloud.StoreUrl + "\"}"));

                JObject reply = cloud.Reply("cloud");
                Assert.Equal(5, (int)reply["id"]);
                Assert.StartsWith("NGSSESSION=customer42.", (string)reply["NGSCookie"]);
            }
        }

        [Fact]
        public void AccountSideJobsRunThroughTheProgramsAccountHost()
        {
            // With the account host running, the program's account side calls into the page
            // through ConsolePage script calls, which this test answers itself.
            using (var fixture = new BrowserFixture(true))
            {
                CheckForUpdatesArgs update = null;
                EventHandler onUpdate = (s, e) => update = (CheckForUpdatesArgs)e;
                // Captures the arguments of the CheckForUpdates event; the handler is unregistered
                // in the fixture's clean-up, so later tests do not feed it.
                EventManager.Register("CheckForUpdates", onUpdate);
                fixture.OnDispose(() => EventManager.Unregister("CheckForUpdates", onUpdate));
                var page = (AuthmanliteMainBridge)ConsolePage.Instance.GetHostObject("ctxsNative");
                // Token entries the page was asked to store, keyed by the name of the store
                // function, with their secrets already encrypted.
                var kept = new Dictionary<string, JObject>();
                // Answers the program's page calls. Each completion runs on Task.Run, so it
                // reaches the bridge after ScriptCalled has returned, the way an asynchronous page
                // reply would.
                Action<string, string, object[]> asPage = (view, function, args) =>
                {
                    if (function == "performGACSDiscovery")
                    {
                        // No configuration service for the added store.
                        var accountPage = (AccountConfigBridge)ConsolePage.Instance.GetHostObject("accountConfigNative");
                        string id = (string)args[0];
                        System.Threading.Tasks.Task.Run(() => accountPage.onPerformGACSDiscoveryComplete(id, "{\"status\":1,\"payload\":{\"ErrorCode\":1,\"ErrorDescription\":\"no configuration service\"}}"));
                    }
                    else if (function == "storePrimaryTokenEntry" || function == "storeOIDCTokensEntry")
                    {
                        JObject request = JObject.Parse((string)args[1]);
                        // The request carries either primaryTokensEntry or oidcTokensEntry; each
                        // of token, accessToken and refreshToken that is present is replaced by
                        // page.Encrypt, keyed by referenceUri, so kept holds only encrypted
                        // secrets.
                        JObject entry = (JObject)(request["primaryTokensEntry"] ?? request["oidcTokensEntry"]);
                        foreach (string secret in new[] { "token", "accessToken", "refreshToken" }.Where(k => entry[k] != null))
                        {
                            entry[secret] = page.Encrypt((string)entry["referenceUri"], (string)entry[secret]);
                        }

                        kept[function] = entry;
                    }
                    else if (function == "getCachedPrimaryTokenEntry" || function == "getCachedOIDCTokensEntry")
                    {
                        string id = (string)args[0];
                        // Returns the entry kept by the matching store call, or the text null when
                        // nothing was stored yet, which is what the first cached-token request
                        // below gets.
                        string stored = kept.TryGetValue(function == "getCachedPrimaryTokenEntry" ? "storePrimaryTokenEntry" : "storeOIDCTokensEntry", out JObject entry) ? entry.ToString() : "null";
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            if (function == "getCachedPrimaryTokenEntry")
                            {
                                page.getCachedPrimaryTokenEntryComplete(id, stored);
                            }
                            else
                            {
                                page.getCachedOIDCTokensEntryComplete(id, stored);
                            }
                        });
                    }
                };
                ConsolePage.Instance.ScriptCalled += asPage;
                fixture.OnDispose(() => ConsolePage.Instance.ScriptCalled -= asPage);
                // Tells the bridge the page is ready before any request needs it.
                page.AuthmanLiteReady("{}");

                // Add store: the account flow adds it and the browser gets the store.
                string added = fixture.BaseUrl + "added/";
                // Request 19, with storeType 0, adds a second store at added/ on the same server.
                fixture.Send(Request(19, "add", payload: "{\"storeType\":0,\"storeInfo\":{\"userInputUrl\":\"" + added + "\",\"endpointsInfo\":{\"storeUrl\":\"" + added + "\"},\"parsedAccountsXML\":{\"name\":\"Added\"}}}"));
                JObject addReply = fixture.Reply("add");
                Assert.Equal(added, (string)addReply["payload"]["payload"]["storeUrl"]);
                Assert.Contains(fixture.State.Providers, p => p.ConfigURL == added);

                // Get accounts: both stores.
                fixture.Send(Request(18, "acc"));
                // Request 18 lists both stores; both sides are sorted, so the order of the
                // accounts does not matter.
                JObject accounts = fixture.Reply("acc");
                Assert.Equal(new[] { fixture.StoreUrl, added }.OrderBy(u => u), accounts["payload"]["payload"]["accounts"].Select(a => (string)a["storeURL"]).OrderBy(u => u));

                // Check for updates: the updater is told.
                fixture.Send(Request(28, "upd"));
                // Request 28 raises CheckForUpdates with source CEB.
                Assert.True(Succeeded(fixture.Reply("upd")));
                Assert.Equal("CEB", update.source);

                // Cached tokens: none yet (the page answers null), then kept in AuthmanLite
                // encrypted and handed back decrypted.
                fixture.Send(Request(12, "none", payload: "{\"primaryTokenReqData\":{\"authDomain\":\"auth.example.test\",\"referenceUri\":\"" + fixture.StoreUrl + "\"}}"));
                // Nothing is kept yet, so the page answers null, and the message with id 23
                // carries No cached token.
                Assert.Equal("No cached token", (string)fixture.Expect(m => (int)m["id"] == 23)["errorInfo"]["errorMessage"]);
                // Requests 16 and 17 store a primary and an OIDC token entry through the page
                // handler above; their replies are not awaited.
                fixture.Send(Request(16, "p", payload: "{\"primaryTokenEntry\":{\"referenceUri\":\"" + fixture.StoreUrl + "\",\"token\":\"PRIMARY-1\"}}"));
                fixture.Send(Request(17, "o", payload: "{\"oidcTokensEntry\":{\"referenceUri\":\"" + fixture.StoreUrl + "\",\"accessToken\":\"ACCESS-1\",\"refreshToken\":\"REFRESH-1\"}}"));
                fixture.Send(Request(12, "gp", payload: "{\"primaryTokenReqData\":{\"authDomain\":\"auth.example.test\",\"referenceUri\":\"" + fixture.StoreUrl + "\"}}"));
                JObject primary = fixture.Expect(m => (int)m["id"] == 23);
                Assert.Equal("PRIMARY-1", (string)primary["payload"]["token"]);
                // The value the page kept differs from the plain token, yet reply 23 returns
                // PRIMARY-1, so the program decrypts what it reads back.
                Assert.NotEqual("PRIMARY-1", (string)kept["storePrimaryTokenEntry"]["token"]);
                fixture.Send(Request(13, "go", payload: "{\"oidcTokenReqData\":{\"authDomain\":\"auth.example.test\",\"referenceUri\":\"" + fixture.StoreUrl + "\"}}"));
                // Request 13 asks for the OIDC tokens and is answered with id 26, carrying both
                // tokens decrypted.
                JObject oidc = fixture.Expect(m => (int)m["id"] == 26);
                Assert.Equal("ACCESS-1", (string)oidc["payload"]["accessToken"]);
                Assert.Equal("REFRESH-1", (string)oidc["payload"]["refreshToken"]);
            }
        }

        [Fact]
        public void LaunchResourceLaunchesTheStoresResourceThroughTheLauncher()
        {
            using (var fixture = new BrowserFixture())
            {
                // wsuiJsonParams is a JSON string inside the JSON payload; after both rounds of
                // unescaping it reads {"resourceId":"Editor"}.
                fixture.Send(Request(1202, "run", fixture.StoreUrl, "{\"callbackId\":\"cb7\",\"wsuiJsonParams\":\"{\\\"resourceId\\\":\\\"Editor\\\"}\"}"));

                // Waits up to 30 seconds, twice the default, for the launch result.
                JObject reply = fixture.Reply("run", 30000);
                Assert.Equal("cb7", (string)reply["payload"]["callbackId"]);
                Assert.Equal("LaunchSuccess", (string)reply["payload"]["result"]);
            }
        }

        [Fact]
        public void EnumerateResourcesFetchesTheStoresList()
        {
            using (var fixture = new BrowserFixture())
            {
                fixture.Send(Request(25, "enum", fixture.StoreUrl, "{\"preferCached\":false}"));

                JObject reply = fixture.Reply("enum");
                Assert.Equal(GenericResponse, (int)reply["id"]);
                // The names arrive in the order of the store's resources.json.
                Assert.Equal(new[] { "Editor", "Full Desktop" }, reply["payload"]["resources"].Select(r => (string)r["name"]).ToArray());
            }
        }

        [Fact]
        public void FileUriOfAResourceIsItsIconFile()
        {
            using (var fixture = new BrowserFixture())
            {
                byte[] icon = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 7 };
                // BrowserFixture writes no icons folder, so the test creates one before the
                // enumeration below.
                Directory.CreateDirectory(Path.Combine(fixture.DataFolder, "teststore", "icons"));
                File.WriteAllBytes(Path.Combine(fixture.DataFolder, "teststore", "icons", "Editor.png"), icon);
                fixture.Send(Request(25, "enum", fixture.StoreUrl, "{\"preferCached\":false}"));
                // The enumeration gives the Editor resource's id, which is used as iconId in
                // request 1201.
                string iconId = (string)fixture.Reply("enum")["payload"]["resources"].First(r => (string)r["name"] == "Editor")["id"];

                fixture.Send(Request(1201, "icon", fixture.StoreUrl, "{\"iconId\":\"" + iconId + "\"}"));

                // fileUri is a file URI; LocalPath turns it into a path whose bytes must match the
                // icon written above.
                string file = new Uri((string)fixture.Reply("icon")["payload"]["fileUri"]).LocalPath;
                Assert.Equal(icon, File.ReadAllBytes(file));
                // Dispose deletes only the data folder, registry keys and cache XML files, so the
                // test removes this file itself.
                File.Delete(file);
            }
        }

        [Fact]
        public void LogOffSignsOutOfTheStoreAndAnUnknownStoreFails()
        {
            using (var fixture = new BrowserFixture(("userName", "bob@example.test")))
            {
                fixture.Send(Request(26, "off", fixture.StoreUrl));
                Assert.True(Succeeded(fixture.Reply("off")));
                // The userName set in the store's registry key is cleared on the single provider.
                Assert.Null(fixture.State.Providers.Single().UserName);

                // No store has this URL, so request 26 fails.
                fixture.Send(Request(26, "off2", "http://127.0.0.1:1/nostore/"));
                Assert.False(Succeeded(fixture.Reply("off2")));
            }
        }

        [Fact]
        public void DeleteStoreSignsItOutAndRemovesItFromTheRegistryAndAnUnknownStoreFails()
        {
            using (var fixture = new BrowserFixture(true))
            {
                // The page answers the store's sign-out.
                var page = (AuthmanliteMainBridge)ConsolePage.Instance.GetHostObject("ctxsNative");
                var signedOut = new List<string>();
                // Each handleLogOffForStore call records args[1], the store URL the assertion
                // below expects, and calls SetLoggedOffComplete with args[0] on a separate task.
                Action<string, string, object[]> asPage = (view, function, args) =>
                {
                    if (function == "handleLogOffForStore")
                    {
                        signedOut.Add((string)args[1]);
                        System.Threading.Tasks.Task.Run(() => page.SetLoggedOffComplete((string)args[0], "{}"));
                    }
                };
                ConsolePage.Instance.ScriptCalled += asPage;
                fixture.OnDispose(() => ConsolePage.Instance.ScriptCalled -= asPage);
                page.AuthmanLiteReady("{}");
                // Taken before the deletion, so the test can check afterwards that the key named
                // by this ID is gone.
                string id = fixture.State.Providers.Single().ID;
                fixture.Send(Request(27, "del", fixture.StoreUrl));

                Assert.True(Succeeded(fixture.Reply("del")));
                Assert.Equal(new[] { fixture.StoreUrl }, signedOut);
                // The deleted store is gone from State and its site key from the registry, so
                // Dispose later finds no key for it.
                Assert.Empty(fixture.State.Providers);
                using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(StoreProviderFactory.SitesKey))
                {
                    Assert.DoesNotContain(id, sites.GetSubKeyNames());
                }

                fixture.Send(Request(27, "del2", fixture.StoreUrl));
                // Deleting the same URL again fails with a fixed error message.
                JObject unknown = fixture.Reply("del2");
                Assert.False(Succeeded(unknown));
                Assert.Equal("Store not found with given URL", (string)unknown["errorInfo"]["errorMessage"]);
            }
        }

        [Fact]
        public void LogCollectionRunsTheDiagnosticToolAndAnswersOnceItEnds()
        {
            using (var fixture = new BrowserFixture())
            {
                // The install folder ends with a separator, and the tool is copied to
                // Receiver/DiagnosticTools beneath it, the folder that the registry's
                // InstallFolder value points to.
                string install = Path.Combine(fixture.DataFolder, "client") + Path.DirectorySeparatorChar;
                string tools = Path.Combine(install, "Receiver", "DiagnosticTools");
                Directory.CreateDirectory(tools);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiagnosticTool.exe"), Path.Combine(tools, "DiagnosticTool.exe"));
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Obrotro\Install\ICA Client"))
                {
                    key.SetValue("InstallFolder", install);
                }

                // The whole install key is removed once the test ends.
                fixture.OnDispose(() => Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Obrotro\Install\ICA Client", false));

                fixture.Send(Request(29, "logs"));

                // The reply comes only after the tool has ended, so the 30 second wait allows for
                // its run; exactly one DazzleDiagnostics-*.txt must then exist somewhere under the
                // install folder.
                Assert.True(Succeeded(fixture.Reply("logs", 30000)));
                Assert.Single(Directory.GetFiles(install, "DazzleDiagnostics-*.txt", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ReachabilityOfAStoreThatAnswersDirectlyIsInternal()
        {
            using (var fixture = new BrowserFixture())
            {
                fixture.Send(Request(10, "reach", payload: "{\"storeUrl\":\"" + fixture.StoreUrl + "\"}"));

                JObject reply = fixture.Reply("reach");
                // Request 10 is answered with id 19, and reachabilityMode 1 is the value asserted
                // for a store answering directly on loopback.
                Assert.Equal(19, (int)reply["id"]);
                Assert.Equal(1, (int)reply["reachabilityMode"]);
            }
        }

        [Fact]
        public void AppProtectionServiceIsStartedOnceAndReportedRunning()
        {
            using (var fixture = new BrowserFixture())
            {
                fixture.Send(Request(9, "appp0"));
                // Without an AppProtectionPath setting, the service is reported as not running.
                Assert.False((bool)fixture.Reply("appp0")["AppPRunning"]);

                // The stub service lies four folders above the test binaries; the clean-up kills
                // every process with that name, even one this test did not start.
                string service = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "AppProtectionService", "bin", "native", "AppProtectSvc");
                fixture.SetSetting(Registry.LocalMachine, "AppProtectionPath", Path.GetFullPath(service));
                fixture.OnDispose(() =>
                {
                    foreach (Process process in Process.GetProcessesByName("AppProtectSvc"))
                    {
                        process.Kill();
                    }
                });

                fixture.Send(Request(9, "appp1"));
                // With the setting in place, the next request starts the service and the one after
                // sees it running; only one such process exists afterwards, so it was not started
                // twice.
                Assert.True((bool)fixture.Reply("appp1")["AppPRunning"]);
                fixture.Send(Request(9, "appp2"));
                Assert.True((bool)fixture.Reply("appp2")["AppPRunning"]);
                Assert.Single(Process.GetProcessesByName("AppProtectSvc"));
            }
        }

        [Fact]
        public void UnknownAndMalformedMessagesGetNoReplyAndTheChannelGoesOn()
        {
            using (var fixture = new BrowserFixture())
            {
                fixture.Send(Request(777, "unknown"));
                fixture.Send("this is not json");
                fixture.Send(Request(10, "after", payload: "{\"storeUrl\":\"" + fixture.StoreUrl + "\"}"));

                // The malformed text and the unknown id do not close the channel, since the later
                // request 10 is still answered; the 500 ms wait for the unknown request runs only
                // after that.
                Assert.NotNull(fixture.Reply("after"));
                Assert.Null(fixture.Reply("unknown", 500));
            }
        }

        [Fact]
        public void BrowserOfAnotherMajorVersionIsToldToExit()
        {
            using (var fixture = new BrowserFixture())
            {
                fixture.Send("{\"id\":4,\"browserVersion\":{\"majorVersion\":2,\"minorVersion\":0,\"patchVersion\":0}}");

                // A browser with major version 2, unlike the major 1 in the handshake test, gets
                // an exit message with id 2 and no id 14 within 500 ms.
                JObject exit = fixture.Expect(m => (int)m["id"] == 2);
                Assert.Equal("Unsupported browser version", (string)exit["reason"]);
                Assert.Null(fixture.Expect(m => (int)m["id"] == 14, 500));
            }
        }
    }
}
