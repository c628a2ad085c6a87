using System;
using System.Linq;
using System.Threading;
using Analytics;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher;
using Dazzle.Launcher.Models;
using Dazzle.Model;

namespace Dazzle
{
    /// <summary>
    /// The launch job of the program's start: "-launch store resource [folder]", the store browse
    /// launch command, launches a resource of a store by its ICA file (or by connection lease, as
    /// the resource's launch preference says) through the launcher (IcaLaunchInfo, ICARunner,
    /// LaunchMode), with the progress UI and error display of LaunchProgressUI.
    /// </summary>
    public static partial class Program
    {
        public const string LaunchSwitch = "-launch";

        /// <summary>
        /// How long a launch that starts by connection lease waits for the lease's outcome.
        /// </summary>
        public static TimeSpan LeaseOutcomeTimeout { get; set; } = TimeSpan.FromSeconds(15);

        private static int LaunchCommand(GlobalState state, string[] args)
        {
            IProvider store = state.GetProviderById(args[1]);
            if (store == null)
            {
                Console.Error.WriteLine("No store " + args[1]);
                return 2;
            }

            LaunchResult result = Launch(state, store, args[2], args.Length > 3 ? args[3] : string.Empty, LaunchSwitch);
            Console.WriteLine("Launch of {0} from store {1}: {2}", args[2], store.ID, result);
            return result == LaunchResult.LaunchSuccess || result == LaunchResult.Success ? 0 : 1;
        }

        /// <summary>
        /// Launches the store's resource (its RID, its id at the store, or its name). The store's
        /// resources are fetched first when none is known. folder, when given, is where the ICA
        /// file (and the store browse launch.json) is written.
        /// </summary>
        public static LaunchResult Launch(GlobalState state, IProvider store, string resourceName, string folder, string storeBrowseCmd)
        {
            if (!state.Resources.Any(r => r.Provider == store))
            {
                try
                {
                    store.RefreshResources(state.Resources.ToList(), RefreshMode.Forced, false, null, UserIntent.Refresh);
                }
                catch (CommsError e)
                {
                    Console.Error.WriteLine("Store {0} not reached: {1}", store.ID, e.Message);
                }
            }

            IResource resource = state.Resources.FirstOrDefault(r => r.Provider == store &&
                (string.Equals(r.RID, resourceName, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(r.IdWithinFarm, resourceName, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(r.FriendlyName, resourceName, StringComparison.OrdinalIgnoreCase)));
            if (resource == null)
            {
                Console.Error.WriteLine("No resource {0} in store {1}", resourceName, store.ID);
                return LaunchResult.ResourceUnavailable;
            }

            var helper = new LaunchHelper();
            var mode = new LaunchMode(CtxAnalytics.GetAnalytics(), helper, LaunchProgressUI.CreateAndShow, LaunchProgressUI.UpdateLaunchBox,
                LaunchProgressUI.CloseLaunchBox, LaunchProgressUI.NotifyLaunchError, LaunchProgressUI.SetLaunchErrorCode, LaunchProgressUI.AddBreadCrumb, LaunchProgressUI.Cancel);
            var context = new LaunchContext
            {
                ObrotroId = resource.RID,
                AppCommandLine = folder,
                TransactionId = Guid.NewGuid().ToString(),
                IsCallFromStorebrowse = storeBrowseCmd == LaunchSwitch
            };
            var info = new IcaLaunchInfo { Id = resource.IdWithinFarm ?? resource.RID, DisplayName = resource.FriendlyName, ResourceKey = resource.ResourceKey };
            var clInfo = new CLInfo(resource.ResourceKey, resource.LaunchPreference, resource.LeaseSupported, resource.LeaseType, resource.LeaseVersion, resource.FriendlyName);

            // A lease-first launch goes on by ICA file when the session manager says the lease
            // launch did not happen (ResumeICALaunch); its outcome arrives after DoLaunch returns.
            var leaseSettled = new ManualResetEventSlim();
            var resumeStarted = new ManualResetEventSlim();
            LaunchResult resumedResult = LaunchResult.LaunchSuccess;
            Action resume = () =>
            {
                resumeStarted.Set();
                var resumeUI = new LaunchProgressUI(resource.RID);
                uint resumeId = resumeUI.Show(context.TransactionId, string.Empty, resource.FriendlyName, store.IsCloudAccount());
                resumedResult = info.DoLaunch(store, state, mode, context, Reconnect, PostCLExpired, resource, resumeUI, resumeId, helper, clInfo, null, storeBrowseCmd, true);
                leaseSettled.Set();
            };

            var progressUI = new LaunchProgressUI(resource.RID);
            uint launchId = progressUI.Show(context.TransactionId, string.Empty, resource.FriendlyName, store.IsCloudAccount());
            LaunchResult result = info.DoLaunch(store, state, mode, context, Reconnect, PostCLExpired, resource, progressUI, launchId, helper, clInfo, null, storeBrowseCmd, false, resume);

            bool leaseFirst = clInfo.LeaseSupported && (clInfo.Preference == LaunchPreference.LeaseFallbackToIca || clInfo.Preference == LaunchPreference.LeaseOnly);
            ProgressUIHandler leaseProgress = ProgressUIHandler.Get(launchId);
            if (leaseFirst && result == LaunchResult.LaunchSuccess && leaseProgress != null)
            {
                leaseProgress.OnCLResolutionEvent += (sender, e) =>
                {
                    if (e.state == CLResolutionEventArgs.CLResolutionState.CLCompleted && !resumeStarted.IsSet)
                    {
                        // The session manager raises the ICA resume right after completing the
                        // resolution, on the same thread: give it that moment.
                        ThreadPool.QueueUserWorkItem(_ => { if (!resumeStarted.Wait(1000)) leaseSettled.Set(); });
                    }
                };
                if (!leaseSettled.Wait(LeaseOutcomeTimeout))
                {
                    Console.Error.WriteLine("No outcome of the connection lease launch of {0} yet", resource.FriendlyName);
                }
                else if (resumeStarted.IsSet)
                {
                    result = resumedResult;
                }
            }

            if (result != LaunchResult.LaunchSuccess && result != LaunchResult.Success)
            {
                ErrorHandler.Instance.DisplayLaunchError(new System.Collections.Generic.List<LaunchResult> { result }, context.TransactionId, resource, store, false);
            }
            return result;
        }

        /// <summary>
        /// After a connection lease expired, the store signs in again by fetching its resources.
        /// </summary>
        public static void PostCLExpired(IProvider store)
        {
            Console.WriteLine("Connection lease of store {0} expired: signing in again", store.ID);
            store.RefreshResources(new IResource[0], RefreshMode.Forced, true, null, UserIntent.Refresh);
        }
    }
}
