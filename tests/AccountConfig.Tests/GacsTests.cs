/*
 * Checks the configuration (GACS) decisions against inline rows, then runs enroll, reconcile,
 * reset and discovery against the StandIns fixture's servers. The fixture is shared by the whole
 * class, but xUnit builds the class anew for each test, so every test gets its own Page. The
 * constructor and Dispose clear the configured store SRID, and Dispose also removes the registry
 * key, the common-flow flag and the shared config files, so that no test sees another's configured
 * store. Enrollment finishes in the background, so the tests poll or wait before they assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AccountConfig.GACS.CommonFlow;
using Dazzle;
using LibGacsClientService.Net;
using Microsoft.Win32;
using Xunit;

namespace AccountConfig.Tests
{
    /// <summary>The configuration (GACS) decisions, and the common flow's enroll and reconcile against the stand-in.</summary>
    public class GacsTests : IClassFixture<StandIns>, IDisposable
    {
        private readonly StandIns standIns;
        private readonly Page page = new Page();

        public GacsTests(StandIns standIns)
        {
            this.standIns = standIns;
            // Clear any SRID left behind, so that a stale value cannot satisfy the poll in the
            // enroll test or break the Null assertion in the service-down test.
            GacsRegistryUtility.DeleteGACSConfiguredStoreSRID();
        }

        public void Dispose()
        {
            ConfigUtils.RefreshCommonGacsFlowFlag(false);
            // The false argument keeps this from throwing when a test never created the key, as
            // with the decision theories.
            Registry.CurrentUser.DeleteSubKeyTree(GacsConfigurationHelper.KeyPath, false);
            GacsRegistryUtility.DeleteGACSConfiguredStoreSRID();
            ConfigUtils.DeleteSharedConfigFiles(true);
            page.Dispose();
        }

        /// <summary>
        /// Rows are handle, provider exists, has service record, expected action. A handle leads to
        /// FetchPublicDocument only when both flags are true. An empty handle with a provider but
        /// no record gives Enroll, and a null handle gives Skip even with a record.
        /// </summary>
        [Theory]
        [InlineData("handle", true, true, (int)StoreAddAction.FetchPublicDocument)]
        [InlineData("handle", true, false, (int)StoreAddAction.Skip)]
        [InlineData("handle", false, true, (int)StoreAddAction.Skip)]
        [InlineData("", true, false, (int)StoreAddAction.Enroll)]
        [InlineData(null, false, true, (int)StoreAddAction.Skip)]
        public void StoreAdd_UsesTheHandleOnlyForAConfirmedStore(string handle, bool providerExists, bool hasServiceRecord, int expected)
        {
            Assert.Equal(expected, (int)GacsCommonDecisions.DecideStoreAddAction(handle, providerExists, hasServiceRecord));
        }

        /// <summary>
        /// Rows are current SRID, stores, excluded, configured, synced, expected action, target.
        /// For example, "a" excluded with "b" configured promotes b. In the third row, dummySRID1
        /// is configured but gets skipped, so c is promoted. A current store that is neither
        /// configured nor synced gives KeepPending, a synced one gives Clear, and a current store
        /// missing from the list ("gone") also gives Clear.
        /// </summary>
        [Theory]
        [InlineData("a", "a,b", "", "a,b", "", (int)ReconcileAction.Keep, null)]
        [InlineData("a", "a,b", "a", "a,b", "", (int)ReconcileAction.Promote, "b")]
        [InlineData("", "dummySRID1,b,c", "", "dummySRID1,c", "", (int)ReconcileAction.Promote, "c")]
        [InlineData("a", "a,b", "", "", "", (int)ReconcileAction.KeepPending, null)]
        [InlineData("a", "a,b", "", "", "a", (int)ReconcileAction.Clear, null)]
        [InlineData("gone", "a", "", "", "", (int)ReconcileAction.Clear, null)]
        [InlineData("", "a", "", "", "", (int)ReconcileAction.Noop, null)]
        public void Reconcile_KeepsAConfiguredStore_ElsePromotesTheFirstOther(string current, string stores, string excluded, string configured, string synced, int action, string target)
        {
            // RemoveEmptyEntries makes "" an empty array, so an empty column means no stores, no
            // exclusions and predicates that are always false.
            Func<string, string[]> list = s => s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var decision = GacsCommonDecisions.DecideReconcile(current, list(stores), new HashSet<string>(list(excluded)),
                id => list(configured).Contains(id), id => list(synced).Contains(id));

            Assert.Equal(action, (int)decision.Action);
            // Rows other than Promote expect a null target.
            Assert.Equal(target, decision.TargetServiceRecordId);
        }

        /// <summary>
        /// Writes the service URL and turns the common flow on before the store is added and
        /// enrolled, so that enrollment finds both; Dispose undoes them.
        /// </summary>
        private Dazzle.Model.IProvider EnrollWithServiceAt(string serviceUrl)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(GacsConfigurationHelper.KeyPath))
            {
                key.SetValue("ServiceUrl", serviceUrl);
            }
            ConfigUtils.RefreshCommonGacsFlowFlag(true);
            // A store address of its own: the GACS client keeps its handles by address for the run.
            string storeUrl = "http://127.0.0.1:" + standIns.StorePort + "/stores/" + Guid.NewGuid().ToString("N") + "/";
            page.Host.AddStore("gacs", storeUrl, false, null, null, 0, out var store);
            GacsConfigLifecycle.EnrollStoreAndRegisterObserver(store);
            return store;
        }

        [Fact]
        public void Enroll_SyncsTheStoresSettings_AndReconcilePromotesItAsTheConfiguredStore()
        {
            var store = EnrollWithServiceAt(standIns.ConfigUrl);

            // Polls up to 100 × 100 ms (about 10 s) and stops early once reconcile has made this
            // store the configured one; the assertion below reports a timeout.
            for (int i = 0; i < 100 && GacsRegistryUtility.GetGACSConfiguredStoreSRID() != store.ServiceRecordId; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(store.ServiceRecordId, GacsRegistryUtility.GetGACSConfiguredStoreSRID());
            Assert.True(GacsConfigLifecycle.IsStoreGacsConfigured(store.ServiceRecordId));
        }

        [Fact]
        public void Reset_RemovesTheStoresConfigurations()
        {
            var store = EnrollWithServiceAt(standIns.ConfigUrl);
            // Same 10 s poll, here until the store's configuration has been synced.
            for (int i = 0; i < 100 && !GacsConfigLifecycle.IsStoreGacsConfigured(store.ServiceRecordId); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(GacsConfigLifecycle.IsStoreGacsConfigured(store.ServiceRecordId));

            // At least one removal is expected, because this test's store was confirmed as
            // configured just above.
            Assert.True(GacsConfigLifecycle.RemoveAllStoresGacsConfigurationForReset() >= 1);
            Assert.False(GacsConfigLifecycle.IsStoreGacsConfigured(store.ServiceRecordId));
        }

        [Fact]
        public void Enroll_WithTheServiceDown_LeavesNoConfiguredStore()
        {
            var store = EnrollWithServiceAt("http://127.0.0.1:" + (standIns.ConfigPort + 1) + "/");

            // A fixed wait rather than a poll, since the expected outcome is that nothing happens;
            // a promotion within these 2 s would fail the Null check.
            Thread.Sleep(2000);
            Assert.Null(GacsRegistryUtility.GetGACSConfiguredStoreSRID());
            Assert.False(GacsConfigLifecycle.IsStoreGacsConfigured(store.ServiceRecordId));
        }

        [Fact]
        public void AppConfigDiscovery_GivesThePageTheStoresOfTheAddressDocument()
        {
            // Only the service URL is set here: no flag and no enrolled store are needed for the
            // discovery document.
            using (var key = Registry.CurrentUser.CreateSubKey(GacsConfigurationHelper.KeyPath))
            {
                key.SetValue("ServiceUrl", standIns.ConfigUrl);
            }

            // The test plays the page: it calls the native method with request id "r-1", and the
            // reply's argument 1 holds the JSON result.
            page.Call("accountConfigNative.getAppConfigDiscoveryDocument(\"r-1\", {\"address\": \"user@example.com\"})");
            var reply = Page.Json(page.Expect("onGetAppConfigDiscoveryDocumentComplete")[1]);

            Assert.Equal(0, (int)reply["status"]);
            // The expected store URL is fixed at port 18080 and store demo, not built from
            // standIns.StorePort.
            Assert.Equal("http://127.0.0.1:18080/stores/demo", (string)reply["payload"]["storeUrls"][0]["url"]);
            Assert.False(string.IsNullOrEmpty((string)reply["payload"]["gacsClientHandle"]["id"]));
        }

        [Fact]
        public void Discovery_ThePagesErrorReplyGivesNoResult()
        {
            // Runs on a task because the discovery waits for the page's reply, which the test
            // sends only after seeing the request.
            var discovery = System.Threading.Tasks.Task.Run(() => page.Host.AccountConfig.PerformGACSDiscovery("d-1", "user@example.com"));
            var args = page.Expect("performGACSDiscovery");
            Assert.Equal("d-1", args[0]);

            // Status 1 with an error payload for request d-1 must end the waiting call with a null
            // result within 5 s.
            page.Call("accountConfigNative.onPerformGACSDiscoveryComplete(\"d-1\", {\"status\": 1, \"payload\": {\"errorCode\": 404, \"errorDescription\": \"no discovery\"}})");

            Assert.True(discovery.Wait(5000));
            Assert.Null(discovery.Result);
        }
    }
}
