/*
 * Runs the program's store jobs as its start calls them, against a store server the fixture starts
 * and stops: adding a store, refreshing its resources, falling back to the disk cache, writing
 * settings and deleting a store. Stores persist in the user's registry, so a test writes with one
 * GlobalState, disposes it and checks the result through a fresh state from Program.CreateState,
 * as the next start would. StartWithOnly trims that state to the test's own store, and
 * CacheStoreAndStopServer leaves a store whose only source is its disk cache.
 */
using System.IO;
using System.Linq;
using Dazzle.Model;
using Microsoft.Win32;
using Xunit;

namespace Dazzle.Tests
{
    /// <summary>
    /// The program's jobs as its start joins them: stores loaded from the registry, refreshed
    /// from the store stand-in or the disk cache, their settings, their deletion.
    /// </summary>
    public class ProgramJobTests
    {
        /// <summary>
        /// The program's state as it starts, keeping only the test's store.
        /// </summary>
        internal static GlobalState StartWithOnly(string storeId)
        {
            // CreateState loads every store found in the registry, including ones left by other
            // tests or the user.
            GlobalState state = Program.CreateState();
            // ToList takes a copy first, so the removals don't change the collection being
            // enumerated.
            foreach (IProvider other in state.Providers.Where(p => p.ID != storeId).ToList())
            {
                state.Providers.Remove(other);
            }

            return state;
        }

        /// <summary>
        /// Adds the fixture's store, refreshes it once (its disk cache is written), then stops the
        /// store's server; returns the store's id.
        /// </summary>
        internal static string CacheStoreAndStopServer(StoreFixture fixture)
        {
            fixture.StartServer();
            string id;
            // The adding state is disposed before the server stops, so a later state knows the
            // store only from the registry and the disk cache.
            using (var state = new GlobalState(new PassthroughClientHelper()))
            {
                id = Program.AddStore(state, fixture.StoreName, fixture.StoreUrl).ID;
                Program.Refresh(state);
            }

            fixture.StopServer();
            return id;
        }

        [Fact]
        public void RefreshListsTheStoreResourcesAndCachesThem()
        {
            using (var fixture = new StoreFixture())
            {
                fixture.StartServer();
                using (var state = new GlobalState(new PassthroughClientHelper()))
                {
                    IProvider store = Program.AddStore(state, fixture.StoreName, fixture.StoreUrl);

                    Program.Refresh(state);

                    // The server's two resources, in this order.
                    Assert.Equal(new[] { "Editor", "Full Desktop" }, state.Resources.Select(r => r.FriendlyName).ToArray());
                    // LastKnown marks a refresh that reached the server; the cache file is named
                    // by the store id plus _Cache.xml.
                    Assert.Equal(LastRefreshStatus.LastKnown, store.LastRefreshStatus);
                    Assert.True(File.Exists(Path.Combine(Config.CacheDirectory, store.ID + "_Cache.xml")));
                    // The first resource's icon bytes are written to a file; the second has no
                    // icon, so it has no file path.
                    Assert.Equal(StoreFixture.EditorIcon, File.ReadAllBytes(state.Resources[0].ImageFile32));
                    Assert.Null(state.Resources[1].ImageFile32);
                }
            }
        }

        [Fact]
        public void RefreshWithTheServerStoppedListsTheDiskCache()
        {
            using (var fixture = new StoreFixture())
            {
                string id = ProgramJobTests.CacheStoreAndStopServer(fixture);
                using (GlobalState state = ProgramJobTests.StartWithOnly(id))
                {
                    // With the server stopped, the resources come from the cache and the status is
                    // Error.
                    Program.Refresh(state);

                    Assert.Equal(new[] { "Editor", "Full Desktop" }, state.Resources.Select(r => r.FriendlyName).ToArray());
                    Assert.Equal(LastRefreshStatus.Error, state.GetProviderById(id).LastRefreshStatus);
                }
            }
        }

        [Fact]
        public void DeletedStoreIsGoneFromTheRegistry()
        {
            using (var fixture = new StoreFixture())
            {
                string id;
                string srid;
                string icon;
                using (var state = new GlobalState(new PassthroughClientHelper()))
                {
                    fixture.StartServer();
                    IProvider store = Program.AddStore(state, fixture.StoreName, fixture.StoreUrl);
                    id = store.ID;
                    srid = store.ServiceRecordId;
                    Program.Refresh(state);
                    icon = state.Resources[0].ImageFile32;
                    // A configured-store value pointing at this store's service record id;
                    // deleting the store must clear it.
                    using (RegistryKey dazzle = Registry.CurrentUser.CreateSubKey(Config.DazzleRegistryKey))
                    {
                        dazzle.SetValue("GACSConfiguredStoreSRID", srid);
                    }

                    // TextReader.Null gives Delete no input; 0 means it succeeded and the store
                    // left the state.
                    Assert.Equal(0, Program.Delete(state, id, TextReader.Null));
                    Assert.Empty(state.Providers);
                }

                // Removed as the account side removes a store: its configuration settings state too.
                Assert.Null(Config.ReadValue("GACSConfiguredStoreSRID"));

                // The store's Sites key, its service record key, its cache file and its icon file
                // are all gone.
                Assert.Null(Registry.CurrentUser.OpenSubKey(ResourceProvider.StoreProviderFactory.SitesKey + @"\" + id));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Receiver\SR\Store\" + srid));
                Assert.False(File.Exists(Path.Combine(Config.CacheDirectory, id + "_Cache.xml")));
                Assert.False(File.Exists(icon));
                // A new start finds no trace of the store.
                using (GlobalState state = Program.CreateState())
                {
                    Assert.Null(state.GetProviderById(id));
                }
            }
        }

        [Fact]
        public void RefreshWithTheServerStoppedKeepsWhatALaunchReads()
        {
            using (var fixture = new StoreFixture())
            {
                // A lease-capable application and a URL resource, so both kinds of launch data
                // pass through the cache.
                File.WriteAllText(fixture.ResourcesFile, "{ \"resources\": [ { \"id\": \"Vault\", \"name\": \"Vault\", \"type\": \"Application\", \"resourceKey\": \"VaultKey\"," +
                    " \"launchPreference\": \"LeaseFallbackToIca\", \"leaseSupported\": true }, { \"id\": \"Wiki\", \"name\": \"Wiki\", \"type\": \"Url\", \"url\": \"http://127.0.0.1/wiki\" } ] }");
                string id = CacheStoreAndStopServer(fixture);
                using (GlobalState state = StartWithOnly(id))
                {
                    Program.Refresh(state);

                    IResource vault = state.Resources.Single(r => r.FriendlyName == "Vault");
                    // The application keeps its key, preference and lease support and has no
                    // content address; the URL keeps its address and has none of the lease values.
                    Assert.Equal(("VaultKey", "LeaseFallbackToIca", true, (string)null), (vault.ResourceKey, vault.LaunchPreference, vault.LeaseSupported, vault.ContentAddress));
                    IResource wiki = state.Resources.Single(r => r.FriendlyName == "Wiki");
                    Assert.Equal(((string)null, (string)null, false, "http://127.0.0.1/wiki"), (wiki.ResourceKey, wiki.LaunchPreference, wiki.LeaseSupported, wiki.ContentAddress));
                }
            }
        }

        [Fact]
        public void BadInputExitsWith2AndChangesNothing()
        {
            using (var fixture = new StoreFixture())
            {
                // An ftp store URL is refused with exit code 2.
                Assert.Equal(2, Program.Main(new[] { "-addstore", fixture.StoreName, "ftp://127.0.0.1/stores/teststore/" }));
                string id;
                using (var state = new GlobalState(new PassthroughClientHelper()))
                {
                    IProvider store = Program.AddStore(state, fixture.StoreName, fixture.StoreUrl);
                    id = store.ID;

                    // Each batch has one bad entry: an unparsable boolean, an unknown name, or a
                    // setting not open to change. Each gives code 2, and the valid Description in
                    // the same batch is not applied either.
                    Assert.Equal(2, Program.Settings(state, id, new[] { "Description=changed", "HideStore=maybe" }));
                    Assert.Equal(2, Program.Settings(state, id, new[] { "Description=changed", "NoSuchSetting=1" }));
                    Assert.Equal(2, Program.Settings(state, id, new[] { "IsMandatory=false" }));
                    Assert.Equal(2, Program.Settings(state, id, new[] { "ServiceRecordId=other" }));
                    Assert.Null(store.Description);
                }

                // A fresh start confirms nothing was persisted.
                using (GlobalState state = StartWithOnly(id))
                {
                    Assert.Null(state.GetProviderById(id).Description);
                    Assert.False(state.GetProviderById(id).Settings.HideStore);
                }
            }
        }

        [Fact]
        public void StoreSettingsWrittenAreReadAtTheNextStart()
        {
            using (var fixture = new StoreFixture())
            {
                string id;
                using (var state = new GlobalState(new PassthroughClientHelper()))
                {
                    id = Program.AddStore(state, fixture.StoreName, fixture.StoreUrl).ID;

                    // Three valid settings succeed with 0; then a batch holding only an unknown
                    // name gives 2.
                    Assert.Equal(0, Program.Settings(state, id, new[] { "HideStore=true", "AutoInstallSubscribedApps=false", "FriendlyName=Renamed" }));
                    Assert.Equal(2, Program.Settings(state, id, new[] { "NoSuchSetting=1" }));
                }

                // Read back through a fresh state, as at the next start.
                using (GlobalState state = StartWithOnly(id))
                {
                    IProvider store = state.GetProviderById(id);
                    Assert.True(store.Settings.HideStore);
                    Assert.False(store.Settings.AutoInstallSubscribedApps);
                    Assert.Equal("Renamed", store.FriendlyName);
                    // The hidden store reads back as InvisibleNonservice.
                    Assert.Equal(StoreType.InvisibleNonservice, store.StoreType);
                }
            }
        }
    }
}
