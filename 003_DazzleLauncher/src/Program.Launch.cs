using System;
using System.IO;
using System.Linq;
using System.Threading;
using AADSSO;
using Analytics;
using Dazzle.Browsers;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.CustomException;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher;
using Dazzle.Launcher.Models;
using Dazzle.LaunchUtils.Utils;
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

            StartAadSso();
            LaunchResult result = Launch(state, store, args[2], args.Length > 3 ? args[3] : string.Empty, LaunchSwitch);
            // A session launched with Azure AD sign-on gets its token when it asks for it (the
            // session manager's ready event): the program stays for that.
            for (int i = 0; i < 100 && Dazzle.BaseClassLibrary.AADSSO.CcmLaunchHandler.AnyWaiting; i++)
            {
                Thread.Sleep(100);
            }
            // A telemetry launch the launch scheduled (by the store's lease properties) fires
            // after its shadow delay: the program stays until it fired and its outcome came.
            while (TelemetryLaunch.Pending)
            {
                Thread.Sleep(100);
            }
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
            if (!string.IsNullOrEmpty(resource.ContentAddress))
            {
                // Web, SaaS and document resources are opened (ContentLaunchInfo), not launched by ICA file.
                var contentContext = new LaunchContext { ObrotroId = resource.RID, TransactionId = Guid.NewGuid().ToString() };
                var content = new ContentLaunchInfo { Url = resource.ContentAddress, SSOUrl = resource.ContentSSOAddress };
                LaunchResult opened = content.DoLaunch(store, state, contentContext, resource, new LaunchProgressUI(resource.RID), 0, helper);
                if (opened != LaunchResult.Success)
                {
                    ErrorHandler.Instance.DisplayLaunchError(new System.Collections.Generic.List<LaunchResult> { opened }, contentContext.TransactionId, resource, store, false);
                }
                return opened;
            }

            var mode = new LaunchMode(CtxAnalytics.GetAnalytics(), helper, LaunchProgressUI.CreateAndShow, LaunchProgressUI.UpdateLaunchBox,
                LaunchProgressUI.CloseLaunchBox, LaunchProgressUI.NotifyLaunchError, LaunchProgressUI.SetLaunchErrorCode, LaunchProgressUI.AddBreadCrumb, LaunchProgressUI.Cancel);
            // The ICA file (a reconnect's too) and launch.json go to the folder, taken from the
            // current directory when relative (LaunchUtility.GetIcaFilePath takes a rooted one).
            LaunchUtility.StoreBrowseFolder = folder = string.IsNullOrEmpty(folder) ? folder : Path.GetFullPath(folder);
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
            if (clInfo.LeaseSupported && clInfo.Preference == LaunchPreference.LeaseOnly)
            {
                // A lease-only launch has no ICA file to go on with: the session manager's call to
                // go on by ICA file (or to sign in again) is the failure of the lease launch.
                EventHandler leaseFailed = (sender, e) =>
                {
                    int.TryParse(((LaunchTypeEventArgs)e).errorCode, out int code);
                    resumedResult = LaunchErrorHandler.Instance.GetCCMExceptiontoLaunchResult(context.TransactionId, new CCMErrorException(code, "Connection lease launch failed"));
                    resumeStarted.Set();
                    leaseSettled.Set();
                };
                var leaseOnly = new LaunchHandler();
                leaseOnly.OnRaiseResumeIcaLaunch += leaseFailed;
                leaseOnly.OnRaiseCLExpired += leaseFailed;
                LaunchHandler.Add(info.Id, leaseOnly);
            }

            var progressUI = new LaunchProgressUI(resource.RID);
            uint launchId = progressUI.Show(context.TransactionId, string.Empty, resource.FriendlyName, store.IsCloudAccount());
            LaunchResult result = info.DoLaunch(store, state, mode, context, Reconnect, PostCLExpired, resource, progressUI, launchId, helper, clInfo, null, storeBrowseCmd, false, resume);

            bool leaseFirst = clInfo.LeaseSupported && (clInfo.Preference == LaunchPreference.LeaseFallbackToIca || clInfo.Preference == LaunchPreference.LeaseOnly);
            ProgressUIHandler leaseProgress = ProgressUIHandler.Get(launchId);
            if (leaseFirst && result == LaunchResult.LaunchSuccess && leaseProgress != null)
            {
                // The session manager answers the lease launch with a resolution event; when the
                // lease launch did not happen it raises the ICA resume right after it, on the same
                // thread. No resume within a second of the answer: the lease launched the session.
                DateTime deadline = DateTime.Now + LeaseOutcomeTimeout;
                DateTime? answered = null;
                while (!resumeStarted.IsSet && DateTime.Now < deadline &&
                       !(answered.HasValue && DateTime.Now - answered.Value > TimeSpan.FromSeconds(1)))
                {
                    if (!answered.HasValue && leaseProgress.GetCLResolutionTryCount() > 0)
                    {
                        answered = DateTime.Now;
                    }
                    Thread.Sleep(50);
                }
                if (resumeStarted.IsSet && leaseSettled.Wait(LeaseOutcomeTimeout))
                {
                    result = resumedResult;
                }
                else if (!answered.HasValue)
                {
                    Console.Error.WriteLine("No outcome of the connection lease launch of {0} yet", resource.FriendlyName);
                }
            }

            if (result != LaunchResult.LaunchSuccess && result != LaunchResult.Success)
            {
                ErrorHandler.Instance.DisplayLaunchError(new System.Collections.Generic.List<LaunchResult> { result }, context.TransactionId, resource, store, false);
            }
            LaunchUtility.StoreBrowseFolder = null;
            return result;
        }

        /// <summary>
        /// With Azure AD sign-on on (AADSSOEnabled), a launch asks the page for the access token:
        /// the program's web view and its AAD SSO controller (script object "aadsso", whose
        /// SetAADResponse / SetAADError the page calls) are set up, and the page (the console page
        /// stand-in) reads its calls from the standard input.
        /// </summary>
        private static void StartAadSso()
        {
            if (!Config.AADSSOEnabled || AADSSOController.GetInstance() != null)
            {
                return;
            }
            ICtxWebBrowser browser = new CTXBrowserFactory().GetBrowser(new BrowserEnvironment(Path.Combine(Path.GetTempPath(), "Dazzle.WebView")), "main", new BrowserOptions());
            var controller = new AADSSOController(browser, new CallsToJavascript(browser));
            browser.SetJavaScriptObjectRepository(controller, "aadsso", true);
            new Thread(() => Stubs.BrowserPage.ConsolePage.Instance.Run(Console.In)) { IsBackground = true }.Start();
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
