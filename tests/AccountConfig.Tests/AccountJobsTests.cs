/*
 * Tests account jobs end to end: each test drives the page through page.Call, waits for the
 * matching completion callback with page.Expect, and checks the JSON reply, the registry and
 * page.State. The StandIns fixture is shared by the whole class and supplies the store and
 * configuration URLs and the signing key and CA. AddOnPremStore is the common first step that adds
 * the fixture's store and returns the reply text. xUnit builds a new instance for each test, so
 * the constructor and Dispose clear the registry values and shared config files before and after
 * every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dazzle;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AccountConfig.Tests
{
    /// <summary>The account jobs the page starts, through the program's AccountHost and the stand-ins.</summary>
    public class AccountJobsTests : IClassFixture<StandIns>, IDisposable
    {
        private readonly StandIns standIns;
        private readonly Page page = new Page();

        public AccountJobsTests(StandIns standIns)
        {
            this.standIns = standIns;
            // Clears a value that an earlier run may have left, so each test starts without it.
            DeleteDazzleValues("GACSConfiguredStoreSRID");
        }

        /// <summary>
        /// Runs after every test and undoes what the store flows wrote: shared config files, one
        /// account key for each provider, the page, and the Dazzle value.
        /// </summary>
        public void Dispose()
        {
            ConfigUtils.DeleteSharedConfigFiles(true);
            // This loop reads page.State.Providers, so it has to run before page.Dispose.
            foreach (var provider in page.State.Providers)
            {
                Registry.CurrentUser.DeleteSubKeyTree(UtilityDotNet.CWAHelper.GalretiaAccountKey + provider.ID, false);
            }
            page.Dispose();
            DeleteDazzleValues("GACSConfiguredStoreSRID");
        }

        /// <summary>
        /// Passing false to DeleteValue means a missing value is skipped instead of throwing.
        /// </summary>
        private static void DeleteDazzleValues(params string[] names)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(Config.DazzleRegistryKey, true))
            {
                foreach (var name in names)
                {
                    // OpenSubKey returns null when the Dazzle key does not exist yet, so the null
                    // check makes this a no-op.
                    key?.DeleteValue(name, false);
                }
            }
        }

        /// <summary>
        /// Starts the on-prem flow for the fixture's store URL and returns the second callback
        /// argument, which is the reply JSON as text. Any extra properties are merged into the
        /// arguments: passing gacsSettingsEndpoints and gacsDiscoveryInfo gives a four-property
        /// object next to userInputUrl and storeType.
        /// </summary>
        private string AddOnPremStore(object extra = null)
        {
            var args = JObject.FromObject(new { userInputUrl = standIns.StoreUrl, storeType = "onprem" });
            if (extra != null)
            {
                args.Merge(JObject.FromObject(extra));
            }
            page.Call("accountConfigNative.startOnPremStoreFlow(\"add1\", " + args.ToString(Formatting.None) + ")");
            var reply = page.Expect("onOnPremStoreComplete");
            // The first callback argument echoes the request id, which ties the reply to this
            // call.
            Assert.Equal("add1", reply[0]);
            return (string)reply[1];
        }

        [Fact]
        public void AddStoreByUrl_StoreLandsInRegistryAndIsRefreshed()
        {
            var reply = Page.Json(AddOnPremStore());

            // Status 0 means the store was added, and the payload then carries the new store's id.
            Assert.Equal(0, (int)reply["status"]);
            string storeId = (string)reply["payload"]["storeId"];
            using (var key = Registry.CurrentUser.OpenSubKey(StoreProviderFactory.SitesKey + "\\" + storeId))
            {
                Assert.Equal(standIns.StoreUrl, key.GetValue("configUrl"));
            }
            var provider = page.State.Providers.Single();
            // Three resources for the single provider show that the store was refreshed after it
            // was added, not just registered.
            Assert.Equal(3, page.State.Resources.Count(r => r.Provider == provider));
        }

        [Fact]
        public void AddStore_WithBadUrl_FailsWithoutStore()
        {
            page.Call("accountConfigNative.startOnPremStoreFlow(\"bad\", {\"userInputUrl\": \"not a url\"})");
            var reply = Page.Json(page.Expect("onOnPremStoreComplete")[1]);

            // A URL that cannot be parsed gives status 1 with ONPREM_FLOW_ERROR, and no provider
            // is created.
            Assert.Equal(1, (int)reply["status"]);
            Assert.Equal(FailureCodes.ONPREM_FLOW_ERROR, (int)reply["payload"]["errorCode"]);
            Assert.Empty(page.State.Providers);
        }

        [Fact]
        public void GetAccounts_ListsTheProgramsStores()
        {
            AddOnPremStore();

            page.Call("accountConfigNative.getAccounts(\"req\")");
            var reply = page.Expect("onGetAccountsComplete");

            var accounts = (JArray)Page.Json(reply[1])["payload"]["accounts"];
            Assert.Equal(standIns.StoreUrl, (string)accounts.Single()["storeURL"]);
        }

        [Fact]
        public void ShouldAddAccountProceed_NotForAStoreThatIsThere()
        {
            AddOnPremStore();

            // The first pair is the store that was just added, which must not proceed. Appending
            // "other/" gives a different URL, which must proceed.
            foreach (var (url, proceeds) in new[] { (standIns.StoreUrl, false), (standIns.StoreUrl + "other/", true) })
            {
                page.Call("accountConfigNative.shouldAddAccountProceed(\"p\", " + JsonConvert.SerializeObject(new { storeUrl = url }) + ")");
                Assert.Equal(proceeds, (bool)Page.Json(page.Expect("onShouldAddAccountProceedComplete")[1])["payload"]["status"]);
            }
        }

        [Fact]
        public void WebToNativeMigration_GatewayUrlWithAPath_FindsTheAccountOfThatPath()
        {
            // Both stores share one host and differ only by path, so a match on the host alone
            // could not tell them apart.
            Program.AddStore(page.State, "proxy", "https://gateway.example.com/proxy");
            Dazzle.Model.IProvider vpn = Program.AddStore(page.State, "vpn", "https://gateway.example.com/vpn");

            var migration = new AccountConfig.WebToNativeAccountMigration.WebToNativeAccountMigrationController(null, null);

            // The trailing slash on the requested URL still resolves to the vpn store and not the
            // proxy store.
            Assert.Same(vpn, migration.GetProvider(page.State, string.Empty, "https://gateway.example.com/vpn/"));
            // A gateway URL without a path still finds an account on its host.
            Assert.NotNull(migration.GetProvider(page.State, string.Empty, "https://gateway.example.com"));
        }

        [Fact]
        public void SwitchStore_MakesTheChosenStoreCurrent_KeptAsThePrimaryAccount()
        {
            AddOnPremStore();
            // Adds a second store with the same URL, so two accounts exist and either one can be
            // chosen.
            page.Host.AddStore("Second", standIns.StoreUrl, false, null, null, FailureCodes.ONPREM_FLOW_ERROR, out var second);

            // Switches to the second store and then back to the first, so the current flag is seen
            // moving both ways.
            foreach (var chosen in new[] { second, page.State.Providers.First() })
            {
                page.Call("accountConfigNative.sendAction(" + JsonConvert.SerializeObject(chosen.ServiceRecordId) + ")");
                page.Call("accountConfigNative.getAccounts(\"req\")");
                var accounts = (JArray)Page.Json(page.Expect("onGetAccountsComplete")[1])["payload"]["accounts"];

                // Exactly one account may be flagged current, and its storeID must be the one that
                // was just chosen.
                Assert.Equal(chosen.ID, (string)accounts.Single(a => (bool)a["isCurrentStore"])["storeID"]);
                // The primary store record id is compared without regard to case.
                Assert.Equal(chosen.ServiceRecordId, new UtilityDotNet.CWAHelper().GetPrimaryStoreServiceRecordId(), StringComparer.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void AddedStoreWithSettingsEndpoint_SettingsAreFetchedAndApplied_ResetRemovesThem()
        {
            // Builds a raw discovery response that names a public settings endpoint on the config
            // service. It is signed with the fixture's key and CA so the flow accepts it.
            string raw = JsonConvert.SerializeObject(new { workspace = new { gacsSettingsEndpoints = new[] { new { name = "public", url = standIns.ConfigUrl + "settings" } } } });
            string signature = ConfigService.DocumentSigner.Sign(raw, StandIns.SigningKey, StandIns.SigningCA);

            AddOnPremStore(new
            {
                gacsSettingsEndpoints = new { @public = new { url = standIns.ConfigUrl + "settings" } },
                gacsDiscoveryInfo = new { address = standIns.StoreUrl, signature, rawDiscoveryResponse = raw }
            });

            // Polled instead of read once, because the setting may not be written yet when the
            // flow's reply arrives.
            Assert.Equal("Demo Workspace", WaitForDazzleValue("BrandName"));
            // The applied settings switch off adding stores.
            Assert.False(Config.AllowAddStore);

            // The reset (027) removes the applied settings.
            ConfigUtils.DeleteSharedConfigFiles(true);
            // After the reset the brand value is gone and adding stores is allowed again.
            Assert.Null(Config.ReadValue("BrandName"));
            Assert.True(Config.AllowAddStore);
        }

        /// <summary>
        /// The -page job: a store found for an address runs GACS discovery, which waits for the
        /// page's answer; meanwhile the page goes on reading, lists the accounts and answers it.
        /// </summary>
        [Fact]
        public void PageJob_ThePageAnswersTheDiscoveryThatWaitsForIt_AndListsTheAccounts()
        {
            // Dazzle.exe is found four directories above the test output directory and is run
            // under mono with -page. Commands go to its standard input, and callbacks are read
            // from its standard output.
            string dazzle = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../003_DazzleLauncher/bin/Debug/Dazzle.exe"));
            // UseShellExecute must be false for standard input and output to be redirected.
            var psi = new System.Diagnostics.ProcessStartInfo("mono", "\"" + dazzle + "\" -page") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var program = System.Diagnostics.Process.Start(psi))
            {
                program.StandardInput.WriteLine("accountConfigNative.setAddressDiscoveredStoreUrls(" + JsonConvert.SerializeObject(new { address = "jane@acme.test", isEmail = true, storeUrls = new[] { new { storeUrl = standIns.StoreUrl, type = "serviceURL", isSelected = true, gacsStoreAllowType = "multiple" } } }) + ")");
                program.StandardInput.Flush();
                string line;
                // Skips output until the program asks for GACS discovery, or stops at end of
                // stream, in which case line is null.
                while ((line = program.StandardOutput.ReadLine()) != null && !line.Contains("performGACSDiscovery("))
                {
                }
                // The discovery id is the first double-quoted token: performGACSDiscovery("d7",
                // ...) split on '"' gives "d7" at index 1.
                string discovery = line?.Split('"')[1];
                // getAccounts is sent before the discovery answer, so the listing has to work
                // while discovery is still waiting.
                program.StandardInput.WriteLine("accountConfigNative.getAccounts(\"g1\")");
                program.StandardInput.WriteLine("accountConfigNative.onPerformGACSDiscoveryComplete(\"" + discovery + "\", " + JsonConvert.SerializeObject(new
                {
                    status = 0,
                    payload = new { storeUrls = new[] { new { isSelected = true, settingsAvailability = "settingsAvailable" } }, gacsSettingsEndpoints = new { @public = new { url = standIns.ConfigUrl + "settings" } } }
                }) + ")");
                program.StandardInput.WriteLine("wait 3000");
                // Closing standard input marks the end of the commands sent to the program.
                program.StandardInput.Close();
                // Output is read asynchronously before waiting, so the program cannot stall on a
                // full output pipe while the test waits for it to exit.
                var output = program.StandardOutput.ReadToEndAsync();
                bool ended = program.WaitForExit(30000);
                if (!ended)
                {
                    program.Kill();
                }

                // The captured output becomes the failure message, which shows what the program
                // printed.
                Assert.True(ended && program.ExitCode == 0, output.Result);
                Assert.Contains("onGetAccountsComplete(\"g1\"", output.Result);
            }

            // Reloads the stores into page.State so the store saved by the separate process can be
            // checked from here.
            Program.LoadStores(page.State);
            Assert.Equal(standIns.ConfigUrl + "settings", page.State.Providers.Single(p => p.ConfigURL == standIns.StoreUrl).GetPublicGACSSettingsEndpoint());
        }

        /// <summary>
        /// The legacy flow: the receiver (a separate program) configures the store, the account it
        /// found is trusted, and the store is among the program's accounts.
        /// </summary>
        [Fact]
        public void LegacyStoreFlow_TheReceiverConfiguresTheStore_ItIsInTheAccounts()
        {
            page.Call("accountConfigNative.startLegacyStoreFlow(\"leg\", {\"url\": \"" + standIns.StoreUrl + "\"})");
            // The account's configuration discovery: the page has none for it.
            string discovery = (string)page.Expect("performGACSDiscovery")[0];
            // Answers discovery with status 1 and errorCode 404. The legacy flow must still finish
            // with status 0.
            page.Call("accountConfigNative.onPerformGACSDiscoveryComplete(\"" + discovery + "\", {\"status\": 1, \"payload\": {\"errorCode\": 404}})");
            Assert.Equal(0, (int)Page.Json(page.Expect("onLegacyStoreComplete")[1])["status"]);

            page.Call("accountConfigNative.getAccounts(\"req\")");

            var accounts = (JArray)Page.Json(page.Expect("onGetAccountsComplete")[1])["payload"]["accounts"];
            Assert.Equal(standIns.StoreUrl, (string)accounts.Single()["storeURL"]);
            // Removes the receiver's account key, which Dispose does not clear.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Receiver\CtxAccount", false);
        }

        [Fact]
        public void LegacyStoreFlow_AStoreThatDoesNotAnswer_FailsWithTheReceiversStatus()
        {
            // Uses a loopback port taken from Loopback.FreePort, where the test expects no store
            // to answer.
            page.Call("accountConfigNative.startLegacyStoreFlow(\"leg\", {\"url\": \"http://127.0.0.1:" + Loopback.FreePort() + "/stores/none/\"})");

            var reply = Page.Json(page.Expect("onLegacyStoreComplete")[1]);
            // The failure reply passes on the receiver's network error status as its errorCode.
            Assert.Equal((int)ErrorStatus.NetworkError, (int)reply["payload"]["errorCode"]);
            Assert.Empty(page.State.Providers);
        }

        /// <summary>
        /// A document the configuration service signed is accepted as served; a changed payload, a
        /// signature made with another key in the service's name, and a chain that is not trusted are refused.
        /// </summary>
        [Theory]
        [InlineData("served", true)]
        [InlineData("changed", false)]
        [InlineData("wrongKey", false)]
        [InlineData("untrusted", false)]
        public void SignedDocument_IsValidOnlyAsTheServiceSignedIt(string signedAs, bool valid)
        {
            // The payload and its detached signature come from the config service: the body and
            // the Signature response header.
            string payload, signature;
            using (var client = new WebClient())
            {
                payload = client.DownloadString(standIns.ConfigUrl + "discovery?address=http://example.com");
                signature = client.ResponseHeaders["Signature"];
            }
            // The forger certificate is loaded from the test output directory with an empty
            // password.
            string forger = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "forger.pfx");
            switch (signedAs)
            {
                case "changed":
                    // Changing one port in the payload leaves the signature unchanged, so it no
                    // longer matches the content.
                    payload = payload.Replace("127.0.0.1:18080", "127.0.0.1:18081");
                    break;
                case "wrongKey":
                    // The forger's certificate has the service's name and key identifier but another key.
                    var signer = new CmsSigner(SubjectIdentifierType.SubjectKeyIdentifier, new X509Certificate2(forger, string.Empty)) { IncludeOption = X509IncludeOption.None };
                    // With IncludeOption None the forger's own certificate is left out, and only
                    // the genuine signing certificate and the CA are sent with the signature.
                    signer.Certificates.Add(new X509Certificate2(StandIns.SigningKey, string.Empty));
                    signer.Certificates.Add(new X509Certificate2(StandIns.SigningCA));
                    // The true argument makes the signature detached, so only the signature is
                    // encoded and the payload travels separately, as with the service's header.
                    var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(payload)), true);
                    cms.ComputeSignature(signer);
                    signature = Convert.ToBase64String(cms.Encode());
                    break;
                case "untrusted":
                    // Signed with the forger certificate alone, so the chain does not lead to the
                    // CA the page trusts.
                    signature = ConfigService.DocumentSigner.Sign(payload, forger);
                    break;
            }

            page.Call("accountConfigNative.validateCertChainAndPayload(\"v\", " + JsonConvert.SerializeObject(new { signature, payload }) + ")");

            Assert.Equal(valid, (bool)Page.Json(page.Expect("onValidateCertChainAndPayloadComplete")[1])["payload"]["isValid"]);
        }

        [Fact]
        public void RemoveAccount_SignsTheStoreOutThenDeletesIt()
        {
            string storeId = (string)Page.Json(AddOnPremStore())["payload"]["storeId"];
            var store = page.State.Providers.Single();
            // Sends AuthmanLiteReady with an empty object before the removal starts.
            page.Call("ctxsNative.AuthmanLiteReady(\"{}\")");

            // RemoveStore runs on another task because it waits for the page's
            // SetLoggedOffComplete, which this thread must send.
            var removal = System.Threading.Tasks.Task.Run(() => page.Host.RemoveStore(store));
            var logOff = page.Expect("handleLogOffForStore");
            // The log-off request carries its request id first and the store URL second.
            Assert.Equal(standIns.StoreUrl, logOff[1]);
            // Echoing the log-off request id releases the removal that is waiting.
            page.Call("ctxsNative.SetLoggedOffComplete(\"" + logOff[0] + "\", \"{}\")");

            // The removal must finish within 30 seconds. After that the provider and its registry
            // key must both be gone.
            Assert.True(removal.Wait(30000));
            Assert.Empty(page.State.Providers);
            Assert.Null(Registry.CurrentUser.OpenSubKey(StoreProviderFactory.SitesKey + "\\" + storeId));
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about 10 seconds). Returns the value as a string,
        /// or null if it is still missing or is not a string.
        /// </summary>
        private static string WaitForDazzleValue(string name)
        {
            for (int i = 0; i < 100 && Config.ReadValue(name) == null; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return Config.ReadValue(name) as string;
        }
    }
}
