/*
 * Program entry point. It builds a GlobalState holding one store provider per subkey of the stores
 * key under the current user, then runs the job named by the first argument. Each job returns 0 on
 * success and 2 for bad arguments or an unknown store. Refresh fetches each store's resources and
 * falls back to what is already loaded. Settings finds writable properties by reflection and
 * checks every assignment before applying any. AddStore and LoadStores both go through
 * StoreProviderFactory on the same registry key. The state is disposed when the job returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;

namespace Dazzle
{
    /// <summary>
    /// The program's start: creates the global state and one provider per store configured under
    /// Software\Obrotro\Dazzle\Sites, then runs the job its command line names.
    /// </summary>
    public static partial class Program
    {
        /// <summary>
        /// How the launcher asks a store to reconnect the user's sessions before a launch.
        /// </summary>
        public delegate ReconnectStatus ReconnectAction(
            IProvider store,
            string appName,
            Func<string, string, string, string, bool?, uint> show,
            Action<uint, string, uint, string, bool> updateLaunchBox,
            Action<string, string, string, string, string, string> notifyLaunchError,
            Action<string, string, string> setLaunchErrorCode,
            Action<string, string> addBreadCrumb,
            SessionLaunchEvent sessionLaunchEvent,
            SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties);

        /// <summary>
        /// Printed to the error output for an unknown job or a wrong argument count.
        /// </summary>
        private const string Usage =
            "Dazzle [-refresh]                      refresh every store's resources and list them\n" +
            "       -addstore <name> <url>          add a store\n" +
            "       -settings <store> [Name=value]  show a store's settings, or change them\n" +
            "       -delete <store>                 delete a store (its sign-out answered by the page on input)\n" +
            "       -launch <store> <resource> [<folder>]  launch a resource (ICA file written to folder)\n" +
            "       -browserchannel [port]          serve the Enterprise Browser on 127.0.0.1 until input ends\n" +
            "       -cleanup [-once <id>] [-run <steps>] [-norun <steps>]  reset: remove the stores, cache, settings and files\n" +
            "       -page                           the account and sign-in page: script calls from input";

        public static int Main(string[] args)
        {
            // Crash reports, when the feature flag allows them.
            new SentryCrashReportingHelper.SentryCrashReporting().InitCrashReporting();
            // Disposes the state on every return from the switch and on exceptions too.
            using (GlobalState state = CreateState())
            {
                // No arguments means -refresh. Only the job name is lower-cased, so "-LAUNCH"
                // matches while store and resource names keep their case.
                string job = args.Length == 0 ? "-refresh" : args[0].ToLowerInvariant();
                switch (job)
                {
                    case "-refresh":
                        Refresh(state);
                        return 0;
                    // The when guards send a known job with the wrong argument count to the
                    // default case, printing usage and returning 2.
                    case "-addstore" when args.Length == 3:
                        // Checked here so a bad URL returns 2 rather than letting the
                        // ArgumentException from AddStore escape.
                        if (!new StoreProviderFactory().ValidateURLFormat(args[2]))
                        {
                            Console.Error.WriteLine("Not a store URL: " + args[2]);
                            return 2;
                        }

                        IProvider added = AddStore(state, args[1], args[2]);
                        Console.WriteLine("Added store {0}: {1}", added.ID, added.ConfigURL);
                        return 0;
                    case "-settings" when args.Length >= 2:
                        return Settings(state, args[1], args.Skip(2).ToArray());
                    case "-delete" when args.Length == 2:
                        return Delete(state, args[1], Console.In);
                    // LaunchSwitch is "-launch" and needs at least a store and a resource; a
                    // folder is optional.
                    case LaunchSwitch when args.Length >= 3:
                        return LaunchCommand(state, args);
                    case "-browserchannel":
                        // The optional second argument is the port; without it the configured port
                        // is used.
                        return BrowserChannel.Serve(state, args.Length > 1 ? int.Parse(args[1]) : Config.EnterpriseBrowserPort);
                    case CleanupCommand.Switch:
                        // Cleanup gets the raw arguments and not the state.
                        return CleanupCommand.Run(args);
                    case "-page":
                        return AccountHost.RunPage(state, Console.In);
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
        }

        /// <summary>
        /// The global state with one provider per store key.
        /// </summary>
        public static GlobalState CreateState()
        {
            var state = new GlobalState(new PassthroughClientHelper());
            // Loads every store key, because the new state has no providers yet.
            LoadStores(state);
            return state;
        }

        /// <summary>
        /// Loads the store keys that have no provider yet (also those another program, the
        /// receiver, configured since).
        /// </summary>
        public static void LoadStores(GlobalState state)
        {
            var factory = new StoreProviderFactory();
            // CreateSubKey opens the key or creates it, so a first run sees an empty key and loads
            // no stores.
            using (RegistryKey sites = Registry.CurrentUser.CreateSubKey(StoreProviderFactory.SitesKey))
            {
                // Names that already have a provider are skipped, so calling this again adds only
                // new keys and never duplicates a store.
                foreach (string name in sites.GetSubKeyNames().Where(name => state.GetProviderById(name) == null))
                {
                    // Opened read-only; the factory builds the provider from this key's values.
                    using (RegistryKey key = sites.OpenSubKey(name, false))
                    {
                        state.Providers.Add(factory.Load(state, key));
                    }
                }
            }
        }

        /// <summary>
        /// The reconnect action the launcher is given: the store reconnects the user's sessions.
        /// </summary>
        public static ReconnectStatus Reconnect(IProvider store, string appName, Func<string, string, string, string, bool?, uint> show, Action<uint, string, uint, string, bool> updateLaunchBox, Action<string, string, string, string, string, string> notifyLaunchError, Action<string, string, string> setLaunchErrorCode, Action<string, string> addBreadCrumb, SessionLaunchEvent sessionLaunchEvent, SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties)
        {
            // Adapts the ReconnectAction signature to the provider's ReconnectUserSessions,
            // passing the launcher's callbacks and analytics objects through unchanged.
            return store.ReconnectUserSessions(true, appName, null, show, updateLaunchBox, notifyLaunchError, setLaunchErrorCode, addBreadCrumb, false, false, sessionLaunchEvent, sessionLaunchAnalyticsProperties);
        }

        public static IProvider AddStore(GlobalState state, string name, string url)
        {
            var factory = new StoreProviderFactory();
            // Validated again here for callers that did not check, such as ones other than Main.
            if (!factory.ValidateURLFormat(url))
            {
                throw new ArgumentException("Not a store URL: " + url);
            }

            using (RegistryKey sites = Registry.CurrentUser.CreateSubKey(StoreProviderFactory.SitesKey))
            {
                // The provider is created under the stores key and added to the state at once, so
                // GetProviderById finds it right away.
                IProvider provider = factory.Create(state, sites, name, url, string.Empty);
                state.Providers.Add(provider);
                return provider;
            }
        }

        /// <summary>
        /// Refreshes every store from its server; a store whose server cannot be reached keeps
        /// the list of its disk cache. Then lists the resources with their icons (image cache).
        /// </summary>
        public static void Refresh(GlobalState state)
        {
            // Marks a network refresh for the whole loop; the flag returns to None after the last
            // store.
            state.IsRefreshInProgress = RefreshInProgress.Network;
            // Iterates over a snapshot of the provider list, not the live list.
            foreach (IProvider provider in state.Providers.ToList())
            {
                // This provider's resources, handed to the refresh as the current list.
                List<IResource> local = state.Resources.Where(r => r.Provider == provider).ToList();
                string outcome;
                try
                {
                    provider.RefreshResources(local, RefreshMode.Forced, false, null, UserIntent.Refresh);
                    // The disk cache is rewritten only after a successful refresh, so a failed
                    // store leaves its cache as it was.
                    provider.CacheResourceList(true, state.Resources.Where(r => r.Provider == provider));
                    outcome = "refreshed from the store";
                }
                catch (CommsError e)
                {
                    // For example: "store not reached (timeout), list from the disk cache" when
                    // the store still has resources in the state.
                    outcome = "store not reached (" + e.Message + "), " +
                              (state.Resources.Any(r => r.Provider == provider) ? "list from the disk cache" : "no cached list");
                }

                Console.WriteLine("Store {0} ({1}) {2}: {3}", provider.ID, provider.FriendlyName, provider.ConfigURL, outcome);
                // Listed in DisplayOrder; icons are fetched lazily before each line so ImageFile32
                // can be printed.
                foreach (IResource resource in state.Resources.Where(r => r.Provider == provider).OrderBy(r => r.DisplayOrder))
                {
                    (resource as ResourceImageCacheBase)?.LazyGetIcons();
                    Console.WriteLine("  {0,-30} {1,-25} {2,-12} {3,-15} {4}", resource.RID, resource.FriendlyName, resource.ResourceType, string.Join(", ", resource.PublishedCategories), resource.ImageFile32);
                }
            }

            state.IsRefreshInProgress = RefreshInProgress.None;
        }

        /// <summary>
        /// Without assignments, prints the store's settings; each Name=value sets a setting that
        /// the store keeps (ProviderSettings first, then the provider itself). Every assignment is
        /// checked before any is made: on an error nothing changes.
        /// </summary>
        public static int Settings(GlobalState state, string storeId, string[] assignments)
        {
            IProvider provider = state.GetProviderById(storeId);
            if (provider == null)
            {
                Console.Error.WriteLine("No store " + storeId);
                return 2;
            }

            var changes = new List<Action>();
            foreach (string assignment in assignments)
            {
                // "Enabled" gives eq -1 and "=x" gives eq 0. Both are rejected below, as is a name
                // no writable property matches.
                int eq = assignment.IndexOf('=');
                string name = eq > 0 ? assignment.Substring(0, eq) : assignment;
                // The settings object is searched first, so a name found on both the settings and
                // the provider changes the settings.
                object target = provider.Settings;
                PropertyInfo property = FindWritable(target, name);
                if (property == null)
                {
                    target = provider;
                    property = FindWritable(target, name);
                }

                if (eq <= 0 || property == null)
                {
                    Console.Error.WriteLine("Not a store setting that can be changed: " + name);
                    return 2;
                }

                string text = assignment.Substring(eq + 1);
                object value;
                try
                {
                    // An empty text gives null for a reference type. For a value type the
                    // converter still runs, so "Enabled=" fails and returns 2, while
                    // "Enabled=true" gives true.
                    value = text.Length == 0 && !property.PropertyType.IsValueType
                        ? null
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    // The converters throw FormatException, ArgumentException or Exception itself.
                    Console.Error.WriteLine("Not a value of {0}: {1}", property.Name, text);
                    return 2;
                }

                // Captures the target of this iteration, so each deferred setter writes to its own
                // object.
                object owner = target;
                changes.Add(() => property.SetValue(owner, value));
            }

            // Runs only after every assignment was checked, in the order given; a later assignment
            // to the same name wins.
            changes.ForEach(change => change());
            Console.WriteLine("Store {0}", provider.ID);
            // These are read through IProvider by name; the settings follow below.
            foreach (string name in new[] { "FriendlyName", "Description", "ConfigURL", "ServiceRecordId", "Enabled", "EnabledUserOverride" })
            {
                Console.WriteLine("  {0} = {1}", name, typeof(IProvider).GetProperty(name).GetValue(provider));
            }

            foreach (PropertyInfo property in typeof(IProviderSettings).GetProperties())
            {
                Console.WriteLine("  {0} = {1}", property.Name, property.GetValue(provider.Settings));
            }

            return 0;
        }

        /// <summary>
        /// A setting the store keeps: a value of its key (StoreProvider) or of its settings key
        /// (ProviderSettings). ServiceRecordId names those keys; IsMandatory is kept in memory only.
        /// </summary>
        private static PropertyInfo FindWritable(object target, string name)
        {
            // Case-insensitive, so "friendlyname" finds FriendlyName.
            PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // The property's declaring type must be exactly StoreProvider or ProviderSettings.
            // Properties declared on any other type in the hierarchy are refused, and
            // ServiceRecordId and IsMandatory are never offered.
            bool kept = (property?.DeclaringType == typeof(StoreProvider) || property?.DeclaringType == typeof(ProviderSettings))
                && property.Name != nameof(IProvider.ServiceRecordId) && property.Name != nameof(IProviderSettings.IsMandatory);
            // Also requires a public setter, which GetSetMethod returns only when it is public.
            return kept && property.CanWrite && property.GetSetMethod() != null ? property : null;
        }

        /// <summary>
        /// Removes the store as the account side does (AccountHost.RemoveStore), the page reading
        /// from input as in the -page job.
        /// </summary>
        public static int Delete(GlobalState state, string storeId, System.IO.TextReader page)
        {
            IProvider provider = state.GetProviderById(storeId);
            if (provider == null)
            {
                Console.Error.WriteLine("No store " + storeId);
                return 2;
            }

            // The page job runs with a callback that removes the store; the success message
            // follows once RunPage returns.
            AccountHost.RunPage(state, page, host => host.RemoveStore(provider));
            Console.WriteLine("Deleted store {0}", storeId);
            return 0;
        }
    }
}
