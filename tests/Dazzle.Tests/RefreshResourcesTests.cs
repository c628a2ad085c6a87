/*
 * Checks how a store provider's RefreshResources behaves against a store served by StoreFixture's
 * StoreServer.exe process. Each test builds a GlobalState in one of two ways: empty, with the
 * store added by Program.AddStore, or from a cache that ProgramJobTests.CacheStoreAndStopServer
 * wrote before stopping the server. It then refreshes with the resources that belong to that
 * store. The assertions look at the boolean result, any CommsError thrown, the store's
 * LastRefreshStatus and the CapAll and Unsubscribed flags of the resources left in the state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Xunit;

namespace Dazzle.Tests
{
    /// <summary>
    /// The rules of ProviderBase.RefreshResources, on a store of the stand-in server.
    /// </summary>
    public class RefreshResourcesTests
    {
        /// <summary>
        /// Copies the resources whose Provider is this same store object into a new list, so the
        /// argument does not change while the refresh adds to or removes from state.Resources.
        /// </summary>
        private static List<IResource> Local(GlobalState state, IProvider store)
        {
            return state.Resources.Where(r => r.Provider == store).ToList();
        }

        [Fact]
        public void UnreachableStoreWithoutCacheThrowsAndReportsError()
        {
            using (var fixture = new StoreFixture())
            using (var state = new GlobalState(new PassthroughClientHelper()))
            {
                IProvider store = Program.AddStore(state, fixture.StoreName, fixture.StoreUrl);

                // StartServer is never called, so nothing answers at the store URL, and the newly
                // named store has no cache to fall back on; the error is a real failure, not a
                // cancellation.
                var error = Assert.Throws<CommsError>(() => store.RefreshResources(Local(state, store), RefreshMode.Forced, false, null, UserIntent.Refresh));

                Assert.False(error.WasCancelled);
                Assert.Equal(LastRefreshStatus.Error, store.LastRefreshStatus);
                Assert.Empty(state.Resources);
            }
        }

        [Fact]
        public void CacheOrNetworkReadsTheCacheWithoutTheNetwork()
        {
            using (var fixture = new StoreFixture())
            {
                string id = ProgramJobTests.CacheStoreAndStopServer(fixture);
                using (GlobalState state = ProgramJobTests.StartWithOnly(id))
                {
                    IProvider store = state.GetProviderById(id);

                    // With the server stopped, CacheOrNetwork still returns without throwing: the
                    // result is false, and the two cached entries of resources.json, Editor and
                    // Full Desktop, fill the state.
                    bool fromServer = store.RefreshResources(Local(state, store), RefreshMode.CacheOrNetwork, false, null, UserIntent.Refresh);

                    Assert.False(fromServer);
                    Assert.Equal(2, state.Resources.Count);
                }
            }
        }

        [Fact]
        public void ResourceGoneFromAFullEnumerationIsMarkedAndKept()
        {
            using (var fixture = new StoreFixture())
            using (var state = new GlobalState(new PassthroughClientHelper()))
            {
                fixture.StartServer();
                IProvider store = Program.AddStore(state, fixture.StoreName, fixture.StoreUrl);
                Assert.True(store.RefreshResources(Local(state, store), RefreshMode.Forced, false, null, UserIntent.Refresh));
                // Rewritten between the two refreshes so that the second enumeration lists Editor
                // only.
                File.WriteAllText(fixture.ResourcesFile, "{ \"resources\": [ { \"id\": \"Editor\", \"name\": \"Editor\", \"type\": \"Application\" } ] }");

                Assert.True(store.RefreshResources(Local(state, store), RefreshMode.Forced, false, null, UserIntent.Refresh));

                IResource desk = state.Resources.Single(r => r.FriendlyName == "Full Desktop");
                // Masking with CapAll and comparing to CapAll requires every CapAll bit to be set
                // on the resource missing from the second enumeration, while Editor, still listed,
                // has none of them. The missing resource also stays in the state, or Single would
                // throw.
                Assert.Equal(SubscriptionState.CapAll, desk.State & SubscriptionState.CapAll);
                Assert.Equal(SubscriptionState.Null, state.Resources.Single(r => r.FriendlyName == "Editor").State & SubscriptionState.CapAll);
            }
        }

        [Fact]
        public void ResourceMissingFromTheCacheIsNotMarkedGone()
        {
            using (var fixture = new StoreFixture())
            {
                string id = ProgramJobTests.CacheStoreAndStopServer(fixture);
                using (GlobalState state = ProgramJobTests.StartWithOnly(id))
                {
                    IProvider store = state.GetProviderById(id);
                    // A resource of this store named Old that the cached list does not contain,
                    // starting out Unsubscribed.
                    var installed = new LocalResource(store, ResourceUtils.MakeRID(id, "Old"), SubscriptionState.Unsubscribed, "Old", "", null, null, null, null, false, false, null, null, null, false, null, 0);

                    Assert.Throws<CommsError>(() => store.RefreshResources(new List<IResource> { installed }, RefreshMode.Forced, false, null, UserIntent.Refresh));

                    // After the failed forced refresh, Old carries neither the Unsubscribed flag
                    // it began with nor any CapAll bit, so being absent from the cache alone does
                    // not mark it gone; the state still holds resources, three here.
                    Assert.Equal(SubscriptionState.Null, installed.State & (SubscriptionState.CapAll | SubscriptionState.Unsubscribed));
                    Assert.Equal(3, state.Resources.Count);
                }
            }
        }

        [Fact]
        public void StoreRequiringAuthenticationIsNotRefreshed()
        {
            using (var fixture = new StoreFixture())
            using (var state = new GlobalState(new PassthroughClientHelper()))
            {
                IProvider store = Program.AddStore(state, fixture.StoreName, fixture.StoreUrl);
                // No server runs here either, so a false result rather than a CommsError, with
                // LastRefreshStatus still Unknown, shows the refresh was skipped before any
                // request.
                store.StoreConfigurationStatus = StoreConfigurationStatus.RequiresAuth;

                Assert.False(store.RefreshResources(Local(state, store), RefreshMode.Forced, false, null, UserIntent.Refresh));
                Assert.Equal(LastRefreshStatus.Unknown, store.LastRefreshStatus);
            }
        }
    }
}
