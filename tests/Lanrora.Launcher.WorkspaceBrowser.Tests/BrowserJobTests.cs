using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dazzle;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Shared;
using Xunit;

namespace Lanrora.Launcher.WorkspaceBrowser.Tests
{
    /// <summary>
    /// The Enterprise Browser's jobs as the program's start joins them: a browser connected to
    /// the channel sends its messages and reads the program's replies.
    /// </summary>
    public class BrowserJobTests
    {
        private const int GenericResponse = 1000;

        private static string Request(int id, string requestId, string storeUrl = null, string payload = "{}")
        {
            return "{\"id\":" + id + ",\"requestId\":\"" + requestId + "\"" + (storeUrl == null ? "" : ",\"storeUrl\":\"" + storeUrl + "\"") + ",\"payload\":" + payload + "}";
        }

        private static bool Succeeded(JObject reply)
        {
            return (int)reply["errorInfo"]["errorCode"] == 0;
        }

        [Fact]
        public void HandshakeGivesTheBrowserTheCurrentStoreAndTheIdpCookiesItHandedOver()
        {
            using (var fixture = new BrowserFixture(("userName", "alice@example.test")))
            {
                fixture.SetSetting(Registry.CurrentUser, "IdentityProvidersToSync", "idp.example.test");
                JObject hello = fixture.Expect(m => (int)m["id"] == 12);
                Assert.Equal(1, (int)hello["clientVersion"]["majorVersion"]);

                fixture.Send(Request(8, "c1", payload: "{\"domain\":\"idp.example.test\",\"cookies\":[{\"domain\":\".idp.example.test\",\"name\":\"SID\",\"value\":\"s3cr3t\",\"path\":\"/\",\"session\":true,\"secure\":true,\"httpOnly\":true,\"sameSite\":\"Lax\"}]}"));
                fixture.Send("{\"id\":4,\"browserVersion\":{\"majorVersion\":1,\"minorVersion\":4,\"patchVersion\":2}}");
                Assert.NotNull(fixture.Expect(m => (int)m["id"] == 14));
                fixture.Send("{\"id\":5,\"appConfigPolicyInfo\":[{\"name\":\"downloads\",\"version\":\"3\"}]}");

                JObject initialize = fixture.Expect(m => (int)m["id"] == 0);
                Assert.Equal(fixture.StoreUrl, (string)initialize["storeUrl"]);
                Assert.Equal("alice@example.test", (string)initialize["username"]);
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
            using (var fixture = new BrowserFixture(("AuthDomain", "auth.example.test"), ("tokenServiceUrl", "https://auth.example.test/token"),
                ("trampolineUrl", "https://trampoline.example.test/go"), ("OidcConfiguration", "https://auth.example.test/.well-known")))
            {
                fixture.Send(Request(11, "cfg", payload: "{\"storeUrl\":\"" + fixture.StoreUrl + "\"}"));

                JObject reply = fixture.Reply("cfg");
                Assert.Equal(21, (int)reply["id"]);
                Assert.True(Succeeded(reply));
                Assert.Equal(fixture.StoreUrl, (string)reply["payload"]["activeStore"]);
                JToken store = reply["payload"]["stores"][0][fixture.StoreUrl];
                Assert.Equal(fixture.StoreUrl, (string)store["endpointsInfo"]["storeUrl"]);
                Assert.Equal("https://auth.example.test/token", (string)store["endpointsInfo"]["tokenService"]);
                Assert.Equal("trampoline.example.test", (string)store["endpointsInfo"]["trampolineService"]);
                Assert.Equal("auth.example.test", (string)store["parsedAccountXml"]["authDomain"]);
                Assert.Equal("https://auth.example.test/.well-known", (string)store["parsedAccountXml"]["oidcConfiguration"]);
            }
        }

        [Fact]
        public void SecondaryTokenComesFromTheOnPremStoresSignIn()
        {
            using (var fixture = new BrowserFixture(("isCloudAccount", "False"), ("secureBrowserPolicyUrl", "http://127.0.0.1:1/policy")))
            {
                fixture.Send(Request(14, "tok", payload: "{\"storeUrl\":\"" + fixture.StoreUrl + "\"}"));

                JObject reply = fixture.Reply("tok");
                Assert.Equal(30, (int)reply["id"]);
                Assert.StartsWith("Bearer ", (string)reply["secondaryDSAuthToken"]);
            }
        }

        [Fact]
        public void NgsCookieComesFromTheStoresNgsEndpointForCloudAndOnPremStores()
        {
            using (var onPrem = new BrowserFixture(("isCloudAccount", "False")))
            {
                onPrem.Send(Request(6, "onprem", payload: "{\"storeUrl\":\"" + onPrem.StoreUrl + "\"}"));

                JObject reply = onPrem.Reply("onprem");
                Assert.Equal(5, (int)reply["id"]);
                Assert.StartsWith("NGSSESSION=", (string)reply["NGSCookie"]);
            }

            using (var cloud = new BrowserFixture(("isCloudAccount", "True"), ("CustomerId", "teststore"), ("AuthDomain", "127.0.0.1:{port}/stores")))
            {
                cloud.Send(Request(6, "cloud", payload: "{\"storeUrl\":\"" + cloud.StoreUrl + "\"}"));

                JObject reply = cloud.Reply("cloud");
                Assert.Equal(5, (int)reply["id"]);
                Assert.StartsWith("NGSSESSION=", (string)reply["NGSCookie"]);
            }
        }

        [Fact]
        public void AddStoreAndCheckForUpdatesReachTheProgramsEvents()
        {
            using (var fixture = new BrowserFixture())
            {
                AddStoreArgs addStore = null;
                CheckForUpdatesArgs update = null;
                EventHandler onAddStore = (s, e) => { addStore = (AddStoreArgs)e; addStore.callback(addStore.requestId, "{\"status\":0}"); };
                EventHandler onUpdate = (s, e) => update = (CheckForUpdatesArgs)e;
                EventManager.Register("AddStore", onAddStore);
                EventManager.Register("CheckForUpdates", onUpdate);
                fixture.OnDispose(() => { EventManager.Unregister("AddStore", onAddStore); EventManager.Unregister("CheckForUpdates", onUpdate); });

                fixture.Send(Request(19, "add", payload: "{\"storeType\":1,\"storeInfo\":{\"url\":\"https://new.example.test/\"}}"));
                JObject added = fixture.Reply("add");
                Assert.Equal(GenericResponse, (int)added["id"]);
                Assert.Equal(0, (int)added["payload"]["status"]);
                Assert.Equal(1, addStore.storeType);
                Assert.Equal("CEB", addStore.source);
                Assert.Equal("https://new.example.test/", (string)JObject.Parse(addStore.storeInfo)["url"]);

                fixture.Send(Request(28, "upd"));
                Assert.True(Succeeded(fixture.Reply("upd")));
                Assert.Equal("CEB", update.source);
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
                Assert.Equal(new[] { "Editor", "Full Desktop" }, reply["payload"]["resources"].Select(r => (string)r["name"]).ToArray());
            }
        }

        [Fact]
        public void LogOffSignsOutOfTheStoreAndAnUnknownStoreFails()
        {
            using (var fixture = new BrowserFixture(("userName", "bob@example.test")))
            {
                fixture.Send(Request(26, "off", fixture.StoreUrl));
                Assert.True(Succeeded(fixture.Reply("off")));
                Assert.Null(fixture.State.Providers.Single().UserName);

                fixture.Send(Request(26, "off2", "http://127.0.0.1:1/nostore/"));
                Assert.False(Succeeded(fixture.Reply("off2")));
            }
        }

        [Fact]
        public void DeleteStoreRemovesItFromTheRegistryAndAnUnknownStoreFails()
        {
            using (var fixture = new BrowserFixture())
            {
                string id = fixture.State.Providers.Single().ID;
                fixture.Send(Request(27, "del", fixture.StoreUrl));

                Assert.True(Succeeded(fixture.Reply("del")));
                Assert.Empty(fixture.State.Providers);
                using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(StoreProviderFactory.SitesKey))
                {
                    Assert.DoesNotContain(id, sites.GetSubKeyNames());
                }

                fixture.Send(Request(27, "del2", fixture.StoreUrl));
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
                string install = Path.Combine(fixture.DataFolder, "client") + Path.DirectorySeparatorChar;
                string tools = Path.Combine(install, "Receiver", "DiagnosticTools");
                Directory.CreateDirectory(tools);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiagnosticTool.exe"), Path.Combine(tools, "DiagnosticTool.exe"));
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Obrotro\Install\ICA Client"))
                {
                    key.SetValue("InstallFolder", install);
                }

                fixture.OnDispose(() => Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Obrotro\Install\ICA Client", false));

                fixture.Send(Request(29, "logs"));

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
                Assert.False((bool)fixture.Reply("appp0")["AppPRunning"]);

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

                JObject exit = fixture.Expect(m => (int)m["id"] == 2);
                Assert.Equal("Unsupported browser version", (string)exit["reason"]);
                Assert.Null(fixture.Expect(m => (int)m["id"] == 14, 500));
            }
        }
    }
}
