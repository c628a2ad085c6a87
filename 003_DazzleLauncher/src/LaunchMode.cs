/*
 * Launches a remote app or desktop either from a connection-lease file or from an ICA file fetched
 * from the store, and reports progress through UI callbacks supplied by the host. The ICA path
 * first tries to bring an already running desktop forward. If that fails, it fetches the ICA
 * content, then reconnects to existing sessions and launches new ones, in an order that depends on
 * workspace-control configuration. It can also register a persistent-ICA handler that relaunches
 * the session through the same method. Both paths share one mutable analytics properties object
 * per launch and send start, end, error and handover events through it. Registry timestamps and
 * static helper registries (ProgressUIHandler, CcmLaunchHandler, PersistentICAManager) hold state
 * beyond a single call.
 */
using AADSSO;
using AuthmanLite.Exceptions;
using Dazzle.BaseClassLibrary.AADSSO;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.CustomException;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Launcher.Models;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Resources;
using LaunchUtils.Launcher;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Threading.Tasks;
using Windows.Win32;
using System.Linq;
using Analytics;
using System.Windows;
using Dazzle.LaunchUtils.Utils;
using Dazzle.Launcher.Contracts;
using Dazzle.LaunchUtils.PersistentICA;
using Dazzle.BaseClassLibrary.PersistentICA;
using LaunchUtils;

namespace Dazzle.Launcher
{
    using CcmLaunchHandler = Dazzle.BaseClassLibrary.AADSSO.CcmLaunchHandler;
    using CWAHardwareSupportDetector = UtilityDotNet.CWAHelper;
    using ICALauncherType = Dazzle.LaunchUtils.ICALauncherType;
    using LaunchArgs = Dazzle.Launcher.Models.LaunchArgs;
    using LauncherContext = Dazzle.LaunchUtils.LauncherContext;
    using LauncherFactory = Dazzle.LaunchUtils.LauncherFactory;
    using SessionLaunchAnalyticsProperties = Dazzle.BaseClassLibrary.SessionLaunchEvent.SessionLaunchAnalyticsProperties;
    using TraceKind = Dazzle.Logger.TraceKind;

    /// <summary>
    /// Entry point for Launch process.
    /// </summary>
    public class LaunchMode : ILaunchMode
    {
        private const int RESOURCE_UNAVAILABLE_MAX_ATTEMPTS = 5;
        private const int RESOURCE_UNAVAILABLE_RETRY_WAIT_SECONDS = 2;
        private const string ICA_PARAMETER_HIDE_STATUS_INDICATOR = "HideStatusIndicator=1";
        private const string ICA_PARAMETER_INITIAL_PROGRAM = "InitialProgram";
        private const string RETRY_REASON_AWAITING_REGISTRATION = "awaiting-registration";
        private const string RETRY_POWERING_ON = "powering-on";

        /// <summary>
        /// Progress callback taking launch box id, title, progress count, message and whether the
        /// cancel button is enabled. It is called directly and is also handed to the ICA fetch
        /// context and to the reconnect action, so all three report into the same box.
        /// </summary>
        private readonly Action<uint, string, uint, string, bool> UpdateLaunchBox;
        /// <summary>
        /// Takes a launch id and a transaction id. Only the instant-desktop path calls it, and only
        /// when the new launch experience flag for the store type is on.
        /// </summary>
        private readonly Action<uint, string> CloseLaunchBox;
        /// <summary>
        /// This class never invokes this delegate, SetLaunchErrorCode or CreateAndShow itself;
        /// ReconnectAppOrDesktop passes all three unchanged to the reconnect action on LaunchArgs.
        /// </summary>
        private readonly Action<string, string, string, string, string, string> NotifyLaunchError;
        private readonly Action<string, string, string> SetLaunchErrorCode;
        /// <summary>
        /// Takes a transaction id, then a message. It records milestones of the ICA fetch and
        /// handover against that transaction.
        /// </summary>
        private readonly Action<string, string> AddBreadCrumbForLaunch;
        /// <summary>
        /// May be null: the instant-desktop path checks for it, but every SessionLaunchEvent
        /// receives it unchecked.
        /// </summary>
        private readonly ICtxAnalytics _ctxAnalytics;
        private readonly Func<string, string, string, string, bool?, uint> CreateAndShow;
        /// <summary>
        /// Takes a launch box id and a flag. Only HandleLaunchBoxStatus calls it, when a
        /// connection-lease resolution reports the instant launch was discontinued or its cached
        /// session discarded.
        /// </summary>
        private readonly Action<uint, bool> CancelLaunch;
        /// <summary>
        /// Used to detect and show an already launched desktop, and captured by persistent-ICA
        /// restart handlers.
        /// </summary>
        private LaunchHelper _launchHelper;

        private static bool _eventsRegisteredForSessionManager = false;

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="launchHelper">Object of LaunchHelper</param>
        /// <param name="createAndShowLaunchBox">The method to create and show LaunchBox </param>
        /// <param name="updateLaunchBox">The method to Update LaunchBox </param>
        /// <param name="closeLaunchBox">The method to close LaunchBox </param>
        /// <param name="notifyLaunchError">The method to Notify about the launch error by passing the parameters for migration flow</param>
        /// <param name="setLaunchErrorCode">The method to set the launch error code</param>
        /// <param name="addBreadCrumb">The method to add the breadcrumb logs for launch</param>
        public LaunchMode(ICtxAnalytics ctxAnalytics, LaunchHelper launchHelper, Func<string, string, string, string, bool?, uint> createAndShowLaunchBox, Action<uint, string, uint, string, bool> updateLaunchBox, Action<uint, string> closeLaunchBox, Action<string, string, string, string, string, string> notifyLaunchError, Action<string, string, string> setLaunchErrorCode, Action<string, string> addBreadCrumb, Action<uint, bool> cancelLaunch)
        {
            // Nothing is null-checked here. The delegates are later invoked without guards, so a
            // null one throws NullReferenceException the first time its step runs.
            _ctxAnalytics = ctxAnalytics;
            _launchHelper = launchHelper;
            CreateAndShow = createAndShowLaunchBox;
            UpdateLaunchBox = updateLaunchBox;
            CloseLaunchBox = closeLaunchBox;
            NotifyLaunchError = notifyLaunchError;
            SetLaunchErrorCode = setLaunchErrorCode;
            AddBreadCrumbForLaunch = addBreadCrumb;
            CancelLaunch = cancelLaunch;
        }

        /// <summary>
        /// To launch the Connection lease resource via CLFile
        /// </summary>
        /// <param name="clLauncher">The CLLauncher object</param>
        /// <param name="launchArgs">The BaseLaunchArgs object</param>
        /// <param name="clLaunchArgs">The clLaunch parameters</param>
        /// <returns></returns>
        public LaunchResult LaunchViaConnectionLease(CLLauncher clLauncher, BaseLaunchArgs launchArgs, Dictionary<string, string> clLaunchArgs)
        {
            // The dictionary indexer throws KeyNotFoundException for a missing key. This lookup
            // and the folder and resource-key lookups below run before the try, so that exception
            // reaches the caller instead of becoming a LaunchResult.
            var transactionId = clLaunchArgs["CL_CORRELATIONID"];

            // An empty or null sync folder stops the launch before anything is written or shown,
            // with FailedOther.
            if (string.IsNullOrEmpty(clLaunchArgs["CL_CLSYNCFOLDER"]))
            {
                Tracer.ConnectionLeasing.Error($"{transactionId}: Not doing Connection lease Launch as ClSyncfolder:{clLaunchArgs["CL_CLSYNCFOLDER"]} is Empty");
                return LaunchResult.FailedOther;
            }
            Tracer.ConnectionLeasing.Trace($"{transactionId}:Launch Via CL File ResourceKey:{clLaunchArgs["CL_RESOURCEKEY"]} ClSyncFolder:{clLaunchArgs["CL_CLSYNCFOLDER"]}");

            try
            {
                // Filled by reference from LaunchViaCLFile. It stays 0 unless the launcher reports
                // a session, and 0 later suppresses the start event.
                long clSessionId = 0;
                // A telemetry launch only stamps the registry and runs the file launch. It builds
                // no analytics event, touches no launch box and leaves the progress UI undisposed.
                if (clLaunchArgs.ContainsKey("CL_TELEMETRY_LAUNCH"))
                {
                    // Writes under the current user's per-store Sites key, named by the store ID.
                    // SetValue creates the key if absent, and the time is formatted in the current
                    // culture.
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + launchArgs.Store.ID, @"LastTelemetryLaunchTriggeredTime", DateTime.Now.ToString());
                    clLauncher.LaunchViaCLFile(clLaunchArgs, ref clSessionId);
                    Tracer.ConnectionLeasing.Trace($"{transactionId}:Successfully initiated Telemetry Launch");
                }
                else
                {
                    // CAS counts as enabled whenever the store returns a non-null analytics URL,
                    // even an empty one.
                    bool isCas = launchArgs.Store.GetAnalyticsStoreURL() != null;
                    Tracer.Launch.Trace($"Is store CAS enabled: {isCas}");
                    SessionLaunchEvent sessionLaunchEvent = new SessionLaunchEvent(_ctxAnalytics, launchArgs.Store.ConfigURL, launchArgs.Store.ServiceRecordId, launchArgs.Store.UserName, isCas);

                    bool isLaunchFromWrapper = false;
                    CWAHardwareSupportDetector detector = new CWAHardwareSupportDetector();
                    // LaunchedFromPersistentICAHandler is true only if the key exists and its
                    // value parses as a bool that is true. For example "True" gives true, while
                    // "yes" fails TryParse and gives false. The display name falls back to "Not
                    // Available" here, but the lines below index it directly.
                    SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = new SessionLaunchAnalyticsProperties()
                    {
                        TransactionId = transactionId,
                        UserSAMAccountName = launchArgs.Store.UserName,
                        ResourceId = launchArgs.ObrotroId,
                        ResourceName = clLaunchArgs.ContainsKey("CL_DISPLAYNAME") ? clLaunchArgs["CL_DISPLAYNAME"] : "Not Available",
                        CwaVersion = detector.GetAppVersionForWindows(),
                        WindowsVersion = detector.GetOSTypeForWindows(),
                        LaunchedFromPersistentICAHandler = clLaunchArgs.ContainsKey("CL_TRIGGERFROMPERSISTENTICAHANDLER")
                        && bool.TryParse(clLaunchArgs["CL_TRIGGERFROMPERSISTENTICAHANDLER"], out isLaunchFromWrapper) ? isLaunchFromWrapper : false
                    };
                    // A missing user info still lets the event go out, with "Not available" in all
                    // three identity fields.
                    var userInfo = launchArgs.Store.GetUserInfo();
                    if (userInfo != null)
                    {
                        sessionLaunchAnalyticsProperties.UserId = userInfo.UserOid;
                        sessionLaunchAnalyticsProperties.UserUPN = userInfo.UserUPN;
                        sessionLaunchAnalyticsProperties.UserSID = userInfo.UserSID;
                    }
                    else
                    {
                        Tracer.Launch.Error($"Failed to fetch user info (UserOid, UserUPN & UserSID).");
                        sessionLaunchAnalyticsProperties.UserId = "Not available";
                        sessionLaunchAnalyticsProperties.UserUPN = "Not available";
                        sessionLaunchAnalyticsProperties.UserSID = "Not available";
                    }

                    // The properties start as an EventStart with LaunchStarting. Connection-lease
                    // details are attached just before sending.
                    sessionLaunchAnalyticsProperties.EventType = EventType.EventStart;
                    sessionLaunchAnalyticsProperties.LaunchResult = LaunchResult.LaunchStarting;
                    // A missing CL_DISPLAYNAME key throws here. Since this is inside the try, it
                    // ends as FailedOther and no launch is attempted.
                    UpdateLaunchBoxForResource(launchArgs.LaunchId, clLaunchArgs["CL_DISPLAYNAME"], launchArgs.OptResource.ResourceType, false);
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + launchArgs.Store.ID, @"LastLeaseLaunchTriggeredTime", DateTime.Now.ToString());

                    // Registers a resolution handler keyed by the launch id and gets that same id
                    // back. It is written into the args so the launched file carries the box id
                    // that resolution events refer to.
                    var launchBoxId = HandleProgressUI(clLaunchArgs["CL_DISPLAYNAME"], launchArgs.LaunchId);
                    clLaunchArgs["CL_LAUNCHBOXID"] = launchBoxId.ToString();
                    clLauncher.LaunchViaCLFile(clLaunchArgs, ref clSessionId);
                    // Links the session id returned by the file launch to the handler registered
                    // under the box id. Because this must follow LaunchViaCLFile, the ref value is
                    // already filled in.
                    ProgressUIHandler.SetCLSessionId(launchBoxId, clSessionId);
                    // Grants foreground permission after handoff so the launched session window
                    // can come forward; the ICA paths call the same helper after their launch.
                    LaunchUtility.AllowSetForegroundWindowToWfcrun32();
                    // The caller's progress UI is disposed only on this non-telemetry success
                    // path. Exceptions skip it.
                    launchArgs.LaunchProgressUI.Dispose();
                    Tracer.ConnectionLeasing.Trace($"{transactionId}:Successfully initiated Connection lease Launch");

                    sessionLaunchEvent.SetConnectionLeasingProperties(sessionLaunchAnalyticsProperties, (launchArgs.Store.IsCloudAccount() ?? false).ToString(), launchArgs.Store.GetConnectionLeaseEnabled(), ConfigUtils.IsConnectionLeaseFolderForStoreAndUserPresent(launchArgs.Store.StoreGuid, launchArgs.Store.UserGuid).ToString(), launchArgs.Store.LastClSyncCycleCompletedStatus, launchArgs.Store.GetClSyncLastSuccessTime(), launchArgs.Store.Lease_LastLeaseSyncStatus, launchArgs.Store.GetUserLastLoggedOutTime());
                    // A zero id means the launcher reported no session, so no start event is sent
                    // for a launch that produced nothing to track.
                    if (clSessionId != 0)
                    {
                        bool casEventSentStatus = sessionLaunchEvent.SendSessionLaunchPOIStatusCasEvent(sessionLaunchAnalyticsProperties);
                        Tracer.Launch.Trace($"Connection lease launch start event for transactionId: {transactionId} sent to Obrotro Analytics Service" +
                            $" successfully: {casEventSentStatus}");
                    }
                    else
                    {
                        Tracer.Launch.Trace($"CL Session Id is 0, hence not sending Connection lease launch start event for transactionId: {transactionId} to Obrotro Analytics Service");
                    }
                }
            }
            catch (CCMErrorException ccmException)
            {
                // CCM failures map to a specific LaunchResult per transaction. The catch for them
                // must come before the general Exception catch, which turns everything else into
                // FailedOther.
                Tracer.ConnectionLeasing.CallCompletedWithError(ccmException, $"{transactionId}:Error launching Connection lease Launch");
                return LaunchErrorHandler.Instance.GetCCMExceptiontoLaunchResult(transactionId, ccmException);
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.CallCompletedWithError(ex, $"{transactionId}:Error launching Connection lease Launch");
                return LaunchResult.FailedOther;
            }

            // Reached by both the telemetry and the normal path once LaunchViaCLFile returns
            // without throwing. The result does not depend on clSessionId being non-zero.
            return LaunchResult.LaunchSuccess;
        }

        /// <summary>
        /// Launches resource using ICA content.
        /// Fetches for ICA content, launches new/existing session and reconnects to disconnected sessions.
        /// </summary>
        /// <param name="launchArgs">object of Dazzle.Launcher.Models.LaunchArgs</param>
        /// <returns>Returns the launch result.</returns>
        public LaunchResult LaunchViaICAFile(LaunchArgs launchArgs, Dictionary<string, string> clLaunchArgs = null)
        {
            Tracer.Launch.Trace(TraceKind.Misc, $"Launch {launchArgs.ResourceName} Via ICA File");
            // The store must implement IICAProvider, because the fetch loop below takes it as the
            // source of the ICA file. Otherwise nothing is shown or sent.
            IICAProvider provider = launchArgs.BaseLaunchArgs.Store as IICAProvider;
            if (provider == null)
            {
                Tracer.Launch.CallCompletedWithError("Provider is not an ICA Provider");
                return LaunchResult.FailedOther;
            }

            // Milliseconds since the Unix epoch. The "{0:0}" format rounds to a whole number, so
            // 1234.6 becomes "1235". The string becomes LaunchTime in the launcher context.
            var t = (DateTime.UtcNow - new DateTime(1970, 1, 1));
            var launchTime = string.Format("{0:0}", t.TotalMilliseconds);

            var content = "";
            var launchedFrom = "";
            // Stays LaunchSuccess unless a fetch failure assigns it. The finally block below reads
            // it to pick EventEnd or EventError, and LaunchAppOrDesktop later overwrites it.
            LaunchResult launchResult = LaunchResult.LaunchSuccess;

            // When User double clicks the desktop/saved app icon even though it is already launched, this flow will trigger.
            if (_launchHelper.IsDesktopAlreadyLaunched(launchArgs.ResourceName)
                && _launchHelper.ConnectToNamePipeServerAndShowDesktop(launchArgs.BaseLaunchArgs.Store.ServiceRecordId,
                launchArgs.ResourceName))
            {
                // On an instant desktop the method returns early, so this quick-launch event
                // (value 1) is the only analytics it sends.
                if (_ctxAnalytics != null)
                {
                    _ctxAnalytics.LogEvent(CtxAnalyticsConst.CATEGORY_HDX_SESSION,
                        CtxAnalyticsConst.ACTION_QUICK_LAUNCH,
                        CtxAnalyticsConst.LABEL_SILENT_SESSION_CONNECTED,
                        1);
                }
                // A cloud store selects IsNewLaunchExpEnabled. A null store, or IsCloudAccount()
                // returning false or null, selects the SF flag instead.
                if ((launchArgs.BaseLaunchArgs.Store != null && launchArgs.BaseLaunchArgs.Store.IsCloudAccount() == true) ? Config.IsNewLaunchExpEnabled : Config.IsNewLaunchExperienceForSFEnabled)
                {
                    CloseLaunchBox(launchArgs.BaseLaunchArgs.LaunchId, launchArgs.LaunchContext.TransactionId);
                }
                Tracer.Launch.Trace($"Instant Desktop Launch Succeded");
                // Returns LaunchSuccess without fetching an ICA file, sending CAS events or
                // disposing the progress UI.
                return launchResult;
            }

            //Send session launch tau telemetry event for POI CAS
            bool isCAS = launchArgs.BaseLaunchArgs.Store.GetAnalyticsStoreURL() != null;
            // One SessionLaunchEvent and one properties object serve the whole launch. They go on
            // to reconnect and launch, so each stage mutates the same properties before sending.
            Tracer.Launch.Trace($"Is store CAS enabled: {isCAS}");
            SessionLaunchEvent sessionLaunchEvent = new SessionLaunchEvent(_ctxAnalytics, launchArgs.BaseLaunchArgs.Store.ConfigURL, launchArgs.BaseLaunchArgs.Store.ServiceRecordId, launchArgs.BaseLaunchArgs.Store.UserName, isCAS);
            CWAHardwareSupportDetector detector = new CWAHardwareSupportDetector();
            SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = new SessionLaunchAnalyticsProperties()
            {
                TransactionId = launchArgs.LaunchContext.TransactionId,
                UserSAMAccountName = launchArgs.BaseLaunchArgs.Store.UserName,
                ResourceId = launchArgs.BaseLaunchArgs.ObrotroId,
                ResourceName = launchArgs.ResourceName,
                CwaVersion = detector.GetAppVersionForWindows(),
                WindowsVersion = detector.GetOSTypeForWindows(),
                LaunchedFromPersistentICAHandler = launchArgs.LaunchContext.TriggerFromPersistentICAHandler
            };
            // Unlike the connection-lease path, no placeholders are set. The identity fields stay
            // at whatever the properties object starts with.
            var userInfo = launchArgs.BaseLaunchArgs.Store.GetUserInfo();
            if (userInfo != null)
            {
                sessionLaunchAnalyticsProperties.UserId = userInfo.UserOid;
                sessionLaunchAnalyticsProperties.UserUPN = userInfo.UserUPN;
                sessionLaunchAnalyticsProperties.UserSID = userInfo.UserSID;
            }
            else
            {
                Tracer.Launch.Error($"Failed to fetch user info (UserOid, UserUPN & UserSID).");
            }

            try
            {
                // The integrity levels of two named processes go to the trace, the important-info
                // log and the breadcrumb, all under the current transaction.
                ProcessHelper processHelper = new ProcessHelper();
                string selfServiceIntegrityLevel = processHelper.GetProcessIntegrityLevel("selfservice");
                string wfcrun32IntegrityLevel = processHelper.GetProcessIntegrityLevel("wfcrun32");
                Tracer.Launch.Trace($"SelfService Integrity Level: {selfServiceIntegrityLevel}, Wfcrun32 Integrity Level: {wfcrun32IntegrityLevel}");
                Tracer.Launch.AOLogImportantInfo($"SelfService Integrity Level: {selfServiceIntegrityLevel}, Wfcrun32 Integrity Level: {wfcrun32IntegrityLevel}");
                AddBreadCrumbForLaunch(launchArgs.LaunchContext.TransactionId, $"SelfService Integrity Level: {selfServiceIntegrityLevel}, Wfcrun32 Integrity Level: {wfcrun32IntegrityLevel}");
                sessionLaunchAnalyticsProperties.EventType = EventType.EventStart;
                sessionLaunchAnalyticsProperties.LaunchResult = LaunchResult.IcaDownloadInProgress;
                sessionLaunchEvent.SetConnectionLeasingProperties(sessionLaunchAnalyticsProperties, (launchArgs.BaseLaunchArgs.Store.IsCloudAccount() ?? false).ToString(), launchArgs.BaseLaunchArgs.Store.GetConnectionLeaseEnabled(), ConfigUtils.IsConnectionLeaseFolderForStoreAndUserPresent(launchArgs.BaseLaunchArgs.Store.StoreGuid, launchArgs.BaseLaunchArgs.Store.UserGuid).ToString(), launchArgs.BaseLaunchArgs.Store.LastClSyncCycleCompletedStatus, launchArgs.BaseLaunchArgs.Store.GetClSyncLastSuccessTime(), launchArgs.BaseLaunchArgs.Store.Lease_LastLeaseSyncStatus, launchArgs.BaseLaunchArgs.Store.GetUserLastLoggedOutTime());
                // The start event is sent before the fetch, with IcaDownloadInProgress. The
                // finally block sends the matching end or error event.
                bool casEventSentStatus = sessionLaunchEvent.SendSessionLaunchPOIStatusCasEvent(sessionLaunchAnalyticsProperties);
                Tracer.Launch.Trace($"Ica file download start event for transactionId: {launchArgs.LaunchContext.TransactionId} sent to Obrotro Analytics Service" +
                    $" successfully: {casEventSentStatus}");

                // The cancel button stays enabled during the fetch. The fetch context reads the
                // resulting Cancelled flag.
                UpdateLaunchBox(
                    launchArgs.BaseLaunchArgs.LaunchId,
                    CommonResource.LaunchProgressUI_FetchingInfo,
                    0,
                    CommonResource.LaunchProgressUI_RetrievingICAFile,
                    true);

                // Get Ica file content
                Tracer.Launch.Trace(TraceKind.Misc, "Get ica file for '{0}' within timeout {1}", launchArgs.BaseLaunchArgs.ObrotroId, launchArgs.BaseLaunchArgs.Store.Settings.LaunchTimeout);
                AddBreadCrumbForLaunch(launchArgs.LaunchContext.TransactionId, $"Ica download for the resource- {launchArgs.BaseLaunchArgs.OptResource} started");
                // IsLaunchCancelled is a lambda, so the retry loop sees the UI's Cancelled flag
                // live on each check rather than a copy taken now.
                var context = new IcaFetchContext()
                {
                    StrJasonLaunchParam = launchArgs.LaunchContext.StrJasonLaunchParam,
                    LaunchUrl = launchArgs.ResourceId,
                    IsRequestForPreLaunch = launchArgs.IsRequestForPreLaunch,
                    TransactionId = launchArgs.LaunchContext.TransactionId,
                    LaunchId = launchArgs.BaseLaunchArgs.LaunchId,
                    UpdateLaunchBox = UpdateLaunchBox,
                    IsLaunchCancelled = () => launchArgs.BaseLaunchArgs.LaunchProgressUI.Cancelled
                };

                // Saving the file or a call from store browse selects the Broker launcher,
                // otherwise Ccm. LaunchAppOrDesktop repeats the same choice for the launch itself.
                var launcher = LauncherFactory.GetICALauncher(launchArgs.LaunchContext.IsIcaFileTobeSaved || launchArgs.LaunchContext.IsCallFromStorebrowse ? ICALauncherType.Broker : ICALauncherType.Ccm);
                var originalIcaFile = string.Empty;
                // Also returns launchedFrom and the unmodified ICA text through out parameters.
                // The original text is kept on launchArgs so the launcher context can carry it
                // later.
                content = launcher.GetICAFileRetryLoop(provider, context, out launchedFrom, out originalIcaFile);
                launchArgs.OriginalIcaContent = originalIcaFile;
            }
            #region Catch Block
            catch (CommsError commsError)
            {
                LaunchUtility.logIcaError($"Failed to get ICA file with Exception : {commsError}");
                Tracer.Launch.AOLogUserActivityFatal($"{Config.SupportabilityPrefix}{Config.SupportabilityLaunch} ICA file download failed. Exception - {commsError.Message}");
                // launchResult is assigned before returning so that the finally block, which still
                // runs, reports this mapped result as an EventError. The mapping also takes
                // whether the user had already cancelled.
                launchResult = LaunchErrorHandler.Instance.GetCommsErrorToLaunchResult(launchArgs.BaseLaunchArgs.LaunchProgressUI.Cancelled, commsError);
                // Stores the comms error id against the transaction, separately from the returned
                // result.
                LaunchErrorHandler.Instance.SetCommsErrorCodeForTheTransactionId(launchArgs.LaunchContext.TransactionId, commsError.ErrorId);
                return launchResult;
            }
            catch (Exception ex)
            {
                Tracer.Launch.AOLogUserActivityFatal($"{Config.SupportabilityPrefix}{Config.SupportabilityLaunch} ICA file download failed. Exception - {ex.Message}");
                // Assigned before the return for the same reason as the comms branch: the finally
                // block sends it as an error event.
                launchResult = LaunchResult.IcaFileRetrivalFailed;
                Tracer.Launch.CallCompletedWithError(ex, "Failed to get ICA file");
                string error = $"Failed to get ICA file with Exception : {ex}";
                AnalyticsEventSender.Instance.SendLaunchFailureEventsToGA(null, ex.Message.ToString());
                LaunchUtility.logIcaError(error);
                return launchResult;
            }
            #endregion
            finally
            {
                // Runs on success and on both failures. For example, a fetch that ends in
                // IcaFileRetrivalFailed is sent with EventError and that result, while a clean
                // fetch is sent with EventEnd and LaunchSuccess.
                LaunchUtility.SaveTimeStampForTelemetry("IFDT");
                sessionLaunchAnalyticsProperties.EventType = (launchResult.Equals(LaunchResult.LaunchSuccess)) ? EventType.EventEnd : EventType.EventError;
                sessionLaunchAnalyticsProperties.LaunchResult = launchResult;
                sessionLaunchEvent.SetConnectionLeasingProperties(sessionLaunchAnalyticsProperties, (launchArgs.BaseLaunchArgs.Store.IsCloudAccount() ?? false).ToString(), launchArgs.BaseLaunchArgs.Store.GetConnectionLeaseEnabled(),
                    ConfigUtils.IsConnectionLeaseFolderForStoreAndUserPresent(launchArgs.BaseLaunchArgs.Store.StoreGuid, launchArgs.BaseLaunchArgs.Store.UserGuid).ToString(), launchArgs.BaseLaunchArgs.Store.LastClSyncCycleCompletedStatus, launchArgs.BaseLaunchArgs.Store.GetClSyncLastSuccessTime(), launchArgs.BaseLaunchArgs.Store.Lease_LastLeaseSyncStatus, launchArgs.BaseLaunchArgs.Store.GetUserLastLoggedOutTime());
                bool casEventSentStatus = sessionLaunchEvent.SendSessionLaunchPOIStatusCasEvent(sessionLaunchAnalyticsProperties);
                Tracer.Launch.Trace($"Ica file download status: {launchResult} for transactionId: {launchArgs.LaunchContext.TransactionId} sent to" +
                    $" Obrotro Analytics Service successfully: {casEventSentStatus}");
                AddBreadCrumbForLaunch(launchArgs.LaunchContext.TransactionId, $"Ica download for the resource- {launchArgs.BaseLaunchArgs.OptResource} completed with the status - {launchResult}");
            }

            // A cancel that did not make the fetch throw is caught here, before any reconnect or
            // launch starts.
            if (launchArgs.BaseLaunchArgs.LaunchProgressUI.Cancelled)
            {
                Tracer.Launch.Trace($"Launch cancelled by user");
                return LaunchResult.Cancelled;
            }

            // The cancel button is disabled from here on, but the Cancelled flag is still checked
            // between the reconnect and launch steps.
            UpdateLaunchBox(
                launchArgs.BaseLaunchArgs.LaunchId,
                CommonResource.LaunchProgressUI_SettingUp,
                0,
                CommonResource.LaunchProgressUI_CheckingDisconnectedSessions,
                false
                );

            // Stays 0 unless the CCM launcher runs; the AAD route, saving the file and Vprefer all
            // leave it 0.
            int ccmSessionId = 0;
            // A null IsCloudAccount() value counts as not cloud, so this branch is not taken.
            if (Config.WorkspaceControlReconnectionPromptEnabled && launchArgs.BaseLaunchArgs.Store.IsCloudAccount() == true && Config.SupportWorkspaceControl)
            {
                // Here a new session is launched first and reconnect runs afterwards. The
                // reconnect's shouldReturn is ignored and its result is only traced, so the
                // method's result comes from LaunchAppOrDesktop.
                launchResult = LaunchAppOrDesktop(launchArgs, content, launchTime, launchedFrom, out ccmSessionId, clLaunchArgs, sessionLaunchEvent, sessionLaunchAnalyticsProperties);
                if (launchArgs.BaseLaunchArgs.LaunchProgressUI.Cancelled)
                {
                    Tracer.Launch.Trace($"Launch cancelled by user");
                    return LaunchResult.Cancelled;
                }
                bool shouldReturn = false;
                var result = ReconnectAppOrDesktop(launchArgs, content, sessionLaunchEvent: sessionLaunchEvent, sessionLaunchAnalyticsProperties: sessionLaunchAnalyticsProperties, out shouldReturn);
                if (result != LaunchResult.LaunchSuccess)
                {
                    Tracer.Launch.Trace($"Reconnection failed with the error:{result.ToString()}");
                }
            }
            else
            {
                var shouldReturn = false;
                // Reconnect runs first. A current-session app, an interactive error, a cancel or
                // an app already found ends the launch with the reconnect's result.
                LaunchResult result = ReconnectAppOrDesktop(launchArgs, content, sessionLaunchEvent: sessionLaunchEvent, sessionLaunchAnalyticsProperties: sessionLaunchAnalyticsProperties, out shouldReturn);
                if (shouldReturn)
                {
                    return result;
                }
                if (launchArgs.BaseLaunchArgs.LaunchProgressUI.Cancelled)
                {
                    Tracer.Launch.Trace($"Launch cancelled by user");
                    return LaunchResult.Cancelled;
                }
                // Launch app/desktop
                launchResult = LaunchAppOrDesktop(launchArgs, content, launchTime, launchedFrom, out ccmSessionId, clLaunchArgs, sessionLaunchEvent, sessionLaunchAnalyticsProperties);
            }

            // Registration happens after either branch and regardless of launchResult. The handler
            // is keyed by ccmSessionId, which may be 0 when no CCM launch happened.
            if (IsPersistentICAEnabled(launchArgs.ResourceName))
            {
                // Runs on every persistent-ICA launch, including relaunches that OnPersistentICA
                // triggers.
                LaunchUtils.SessionManager.Instance.RegisterPersistentICA(PersistentICAManager.Instance);
                Tracer.PersistentICA.Trace($"PersistentICA is enabled for resource: {launchArgs.ResourceName}, resourceId: {launchArgs.BaseLaunchArgs.OptResource.RID}, add CCM Session {ccmSessionId} to ICA handler");
                Tracer.PersistentICA.Trace($"ResourceId: {launchArgs.ResourceId}, LaunchBoxId: {launchArgs.BaseLaunchArgs.LaunchProgressUI.launchBoxId}, " +
                    $"LaunchId: {launchArgs.BaseLaunchArgs.LaunchId}, Transactionid: {launchArgs.LaunchContext.TransactionId}");
                // The closure captures this launchArgs and session id. A restart therefore reuses
                // the same arguments, transaction and progress UI reference.
                PersistentICAHandler persistentICAHandler = new PersistentICAHandler(launchArgs.BaseLaunchArgs.OptResource.RID, launchArgs.ResourceName, (object sender, PersistentICAEventArgs e) => OnPersistentICA(sender, e, _launchHelper, launchArgs, ccmSessionId));
                PersistentICAManager.Instance.RegisterLaunchHandler(ccmSessionId, persistentICAHandler);
            }

            // The final update shows the starting message without a cancel button, and the
            // progress UI is then disposed. The CL path calls the same helper before its launch.
            UpdateLaunchBoxForResource(launchArgs.BaseLaunchArgs.LaunchId, launchArgs.ResourceName, launchArgs.BaseLaunchArgs.OptResource.ResourceType, false);
            launchArgs.BaseLaunchArgs.LaunchProgressUI.Dispose();

            // This is LaunchAppOrDesktop's result, or LaunchSuccess if neither branch changed it.
            return launchResult;
        }

        /// <summary>
        /// For the Connection lease workflow, reauthenticates the account through the given callback when it is not logged on to the auth service.
        /// </summary>
        /// <param name="store">Store object</param>
        /// <param name="postCLExpired">a callback to proceed after we know that CL has expired - and we need to reauth the account</param>
        /// <returns>LaunchResult</returns>
        public LaunchResult ReconnectToWorkspaceOnCLExpired(IProvider store, Action<IProvider> postCLExpired)
        {
            // Never reassigned, so the method returns FailedOther whether or not the callback ran.
            // The callback is its only effect.
            LaunchResult result = LaunchResult.FailedOther;
            // Sign into store, if necessary
            if (!store.IsLoggedOnToAuthService(store.GetTokenServiceUrl()))
            {
                // Called only when the store is not logged on to its own token service URL. The
                // store is passed back so the caller can start re-authentication.
                postCLExpired(store);
            }
            return result;
        }

        /// <summary>
        /// To Update the LaunchBox during the Launch happening from the Resource
        /// </summary>
        /// <param name="launchId">It refers to default value if there is only one instance of LaunchUI else if there are multiple LaunchUI instances it refers to the Id of it</param>
        /// <param name="resourceName">It refers to the ResourceName</param>
        /// <param name="resourceType">It refers to the Resouce Type like Desktop/App</param>
        private void UpdateLaunchBoxForResource(uint launchId, string resourceName, ResourceType resourceType, bool isCancelButtonEnabled = true)
        {
            //update launch box so user is aware that something is happening
            string title = CommonResource.LaunchProgressUI_Starting;
            // The same resource string serves as the title and as the message format, with
            // resourceName filling its {0} placeholder. The title therefore keeps the raw format
            // text.
            string message = string.Format(Resources.CommonResource.LaunchProgressUI_Starting, resourceName);
            // isCancelButtonEnabled defaults to true, but both callers in this class pass false.
            UpdateLaunchBox(launchId, title, 0, message, isCancelButtonEnabled);
        }

        private bool IsPersistentICAEnabled(string resourceName)
        {
            // Needs the global switch plus a case-insensitive exact match with the one configured
            // app, so "Notepad" matches "notepad". resourceName must be non-null because Equals is
            // called on it.
            bool ret = Config.PersistentICAEnabled && resourceName.Equals(Config.PersistICAConfiguredApp, StringComparison.InvariantCultureIgnoreCase);
            Tracer.PersistentICA.Trace($"ResourceName: {resourceName}, ConfiguredApp: {Config.PersistICAConfiguredApp}, Enabled: {ret}");
            return ret;
        }

        private void OnPersistentICA(object sender, EventArgs e, LaunchHelper launchHelper, LaunchArgs launchArgs, int ccmSessionId)
        {
            // The `as` cast gives null for any other EventArgs type. The handler registered in
            // LaunchViaICAFile always passes PersistentICAEventArgs.
            PersistentICAEventArgs persistentICAEventArgs = e as PersistentICAEventArgs;
            Tracer.PersistentICA.Trace($"OnPersistentICA. \"{persistentICAEventArgs.PersistentIcaEvent}\" event received. Args: {persistentICAEventArgs.PersistentIcaEvent} {persistentICAEventArgs.CcmSessionId} {persistentICAEventArgs.ResourceId}. CCMSessionId: {ccmSessionId}");

            // Events for other resources are ignored. Only this launch's RID triggers a restart.
            if (persistentICAEventArgs.ResourceId == launchArgs.BaseLaunchArgs.OptResource.RID)
            {
                // Setting this on the shared LaunchContext makes the relaunch's analytics report
                // LaunchedFromPersistentICAHandler as true.
                launchArgs.LaunchContext.TriggerFromPersistentICAHandler = true;
                Tracer.PersistentICA.Trace($"Restarting the session");

                int maxRetries = Config.MaxRetryCountForPersistentICA;
                // The event supplies the retry count, and the limit comes from configuration. They
                // only choose the text shown.
                int retryCount = persistentICAEventArgs.CurrentRetryCount;
                Tracer.PersistentICA.Trace($"ResourceId: {launchArgs.ResourceId}, LaunchBoxId: {launchArgs.BaseLaunchArgs.LaunchProgressUI.launchBoxId}, " +
                    $"LaunchId: {launchArgs.BaseLaunchArgs.LaunchId}, Transactionid: {launchArgs.LaunchContext.TransactionId}, ResourceName: {launchArgs.ResourceName} maxRetry:{maxRetries}, retryCount:{retryCount}");

                // A new progress box is shown for the relaunch. LaunchViaICAFile runs
                // synchronously inside this using block, so the box is disposed only after the
                // relaunch returns.
                using (LaunchProgressUI launchProgressUI = new LaunchProgressUI(""))
                {
                    var launchBoxId = 0U;
                    launchBoxId = launchProgressUI.Show(launchArgs.LaunchContext.TransactionId, "", launchArgs.ResourceName, null);

                    // Show error message only in last retry attempt
                    int showErrorMsg = retryCount != maxRetries ? 1 : 0;
                    // showErrorMsg is 1 whenever retryCount differs from maxRetries. With a
                    // maximum of 3, counts 1 and 2 pass 1 and count 3 passes 0.
                    LaunchProgressUI.SetSSPErrorMsg(launchBoxId, CommonResource.LaunchProgressUI_IntermidiateICASessionError, showErrorMsg);
                    // The first retry shows the plain relaunch text. Later ones format the
                    // reattempt text with count and maximum, for example 2 and 3. The relaunch may
                    // register a fresh handler for the new session.
                    if (retryCount == 1)
                    {
                        LaunchProgressUI.UpdateLaunchBox(launchBoxId, launchArgs.ResourceName, 0, CommonResource.LaunchProgressUI_ReLaunchingICASession);
                    }
                    else
                    {
                        LaunchProgressUI.UpdateLaunchBox(launchBoxId, launchArgs.ResourceName, 0, String.Format(CommonResource.LaunchProgressUI_ReLaunchingICASession_Reattempt, retryCount, maxRetries));
                    }

                    // Restart session
                    LaunchViaICAFile(launchArgs);
                }
            }
        }

        /// <summary>
        /// Launch App/Desktop using the content of ica file.
        /// </summary>
        /// <param name="launchArgs">App/Desktop launch parameters</param>
        /// <param name="icacontent">Content of ica file</param>
        /// <param name="launchTime">Launch time</param>
        /// <param name="launchedFrom">Launched from - API or IE</param>
        /// <returns>LaunchResult</returns>
        private LaunchResult LaunchAppOrDesktop(LaunchArgs launchArgs, string icacontent, string launchTime, string launchedFrom, out int ccmSessionId,
            Dictionary<string, string> clLaunchArgs = null, SessionLaunchEvent sessionLaunchEvent = null, SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = null)
        {
            // Set first so the out parameter is 0 on every return, including exceptions and the
            // Vprefer path.
            ccmSessionId = 0;
            var launchResult = LaunchResult.LaunchSuccess;

            // VPrefer flag will be true when Store domain is not a cloud domain. It is false otherwise.
            if (!launchArgs.LaunchContext.Vprefer)
            {
                try
                {
                    // The ICA file location comes from the application command line and is passed
                    // to the launcher as FileLocation.
                    string icaFilePath = LaunchUtility.GetIcaFilePath(launchArgs.LaunchContext.AppCommandLine);

                    if (Config.AADSSOEnabled)
                    {
                        string icaFileNameForAAD = string.Empty;
                        // With AAD SSO on, a non-empty registry value naming an ICA file overrides
                        // the fetched content, the original content and the file location
                        // directory. A missing file throws, which is caught below as
                        // IcaFileContentCreationFailed.
                        icaFileNameForAAD = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\", "AadSso_IcaFile", null);
                        if (!string.IsNullOrEmpty(icaFileNameForAAD))
                        {
                            icaFilePath = Path.GetDirectoryName(icaFileNameForAAD);
                            var icaContent = File.ReadAllText(icaFileNameForAAD);
                            icacontent = icaContent;
                            launchArgs.OriginalIcaContent = icaContent;
                        }
                    }

                    // Same Broker or Ccm choice as the fetch, so content fetched by one launcher
                    // type is launched by the same type.
                    var launcher = LauncherFactory.GetICALauncher(launchArgs.LaunchContext.IsIcaFileTobeSaved || launchArgs.LaunchContext.IsCallFromStorebrowse ? ICALauncherType.Broker : ICALauncherType.Ccm);
                    // The cancel URL becomes an empty string when absent, and a null original
                    // content becomes an empty string, so the launcher gets no nulls from these
                    // two fields.
                    LauncherContext context = new LauncherContext()
                    {
                        Content = icacontent,
                        CmdLine = launchArgs.LaunchContext.AppCommandLine,
                        StoreURL = launchArgs.BaseLaunchArgs.Store.ConfigURL,
                        StoreSR = launchArgs.BaseLaunchArgs.Store.ServiceRecordId,
                        Username = launchArgs.BaseLaunchArgs.Store.UserName,
                        LaunchTime = launchTime,
                        FileLocation = icaFilePath,
                        IsCloudStore = (launchArgs.BaseLaunchArgs.Store.IsCloudAccount() ?? false).ToString(),
                        IsCallFromStorebrowse = launchArgs.LaunchContext.IsCallFromStorebrowse,
                        LaunchCancelUrl = (launchArgs.BaseLaunchArgs.OptResource.LaunchCancelUrl != null) ? launchArgs.BaseLaunchArgs.OptResource.LaunchCancelUrl.ToString() : string.Empty,
                        OriginalIcaContent = launchArgs.OriginalIcaContent ?? string.Empty
                    };

                    LaunchUtility.SaveTimeStampForTelemetry("IFET");
                    // PrepareICA must run before SetCLArgsForFallback and before either launch
                    // route, which rely on the prepared context. clLaunchArgs may be null here
                    // because of its default.
                    launcher.PrepareICA(context);
                    launcher.SetCLArgsForFallback(clLaunchArgs);
                    AddBreadCrumbForLaunch(launchArgs.LaunchContext.TransactionId, $"Ica file handover to the engine");
                    // The AAD route hands the prepared launcher to the AAD SSO controller instead
                    // of launching here. ccmSessionId stays 0 and foreground permission is not
                    // granted on this path.
                    if (Config.AADSSOEnabled && launcher.IsAzureADLogonType())
                    {
                        Tracer.Misc.Trace("In LaunchMode, calling HandleAADSSOLaunch");
                        AADSSOController.GetInstance().HandleAADSSOLaunch(launcher, launchArgs.LaunchContext.TransactionId, launchArgs.LaunchContext.IsIcaFileTobeSaved, launchedFrom, launchArgs.BaseLaunchArgs.Store);
                    }
                    else
                    {
                        // When the file is only to be saved, no session is launched, but
                        // foreground permission is still granted below.
                        if (!launchArgs.LaunchContext.IsIcaFileTobeSaved)
                        {
                            ccmSessionId = launcher.Launch(launchedFrom, launchArgs.LaunchContext.TransactionId, launchArgs.BaseLaunchArgs.OptResource);
                            // The handover event needs both a non-zero session and analytics
                            // properties. Callers pass properties and event together, so
                            // sessionLaunchEvent is non-null whenever this is entered.
                            if (ccmSessionId != 0 && sessionLaunchAnalyticsProperties != null)
                            {
                                sessionLaunchAnalyticsProperties.EventType = EventType.EventStart;
                                sessionLaunchAnalyticsProperties.LaunchResult = LaunchResult.SessionHandover;
                                sessionLaunchEvent.SetConnectionLeasingProperties(sessionLaunchAnalyticsProperties, (launchArgs.BaseLaunchArgs.Store.IsCloudAccount() ?? false).ToString(), launchArgs.BaseLaunchArgs.Store.GetConnectionLeaseEnabled(), ConfigUtils.IsConnectionLeaseFolderForStoreAndUserPresent(launchArgs.BaseLaunchArgs.Store.StoreGuid, launchArgs.BaseLaunchArgs.Store.UserGuid).ToString(), launchArgs.BaseLaunchArgs.Store.LastClSyncCycleCompletedStatus, launchArgs.BaseLaunchArgs.Store.GetClSyncLastSuccessTime(), launchArgs.BaseLaunchArgs.Store.Lease_LastLeaseSyncStatus, launchArgs.BaseLaunchArgs.Store.GetUserLastLoggedOutTime());
                                bool casEventSentStatus = sessionLaunchEvent.SendSessionLaunchPOIStatusCasEvent(sessionLaunchAnalyticsProperties);
                                Tracer.Launch.Trace($"Ica file handover to the engine for transactionId: {sessionLaunchAnalyticsProperties.TransactionId} sent to Obrotro Analytics Service" +
                                    $" successfully: {casEventSentStatus}");
                            }
                        }

                        LaunchUtility.AllowSetForegroundWindowToWfcrun32();
                    }
                }
                catch (CCMErrorException ccmException)
                {
                    Tracer.Launch.CallCompletedWithError(ccmException, "Error launching the ICA file");
                    LaunchUtility.logIcaError($"Failed to launch the resource due to the following CCM error : {ccmException.ToString()}");
                    // The CCM error is logged to the ICA error log and mapped per transaction.
                    // ccmSessionId stays 0.
                    return LaunchErrorHandler.Instance.GetCCMExceptiontoLaunchResult(launchArgs.LaunchContext.TransactionId, ccmException);
                }

                catch (Exception ex)
                {
                    Tracer.Launch.CallCompletedWithError(ex, "Error launching the ICA file");
                    LaunchUtility.logIcaError($"Failed to create ICAFile contents with Exception : {ex.ToString()}");
                    // Any other failure, including reading the AAD override file, becomes
                    // IcaFileContentCreationFailed.
                    return LaunchResult.IcaFileContentCreationFailed;
                }
            }
            else
            {
                Tracer.Launch.Trace($"VPrefer is set as true so not launching server file");
            }
            // LaunchSuccess both after a launch attempt that did not throw and when Vprefer
            // skipped the launch entirely.
            return launchResult;
        }

        /// <summary>
        /// Reconnect to App/Desktop
        /// </summary>
        /// <param name="launchArgs">App/Desktop launch placeholders.</param>
        /// <param name="icacontent">Content of ica file</param>
        /// <param name="shouldReturn">If method result need to be returned by the caller.</param>
        /// <returns>LaunchResult</returns>
        private LaunchResult ReconnectAppOrDesktop(LaunchArgs launchArgs, string icacontent, SessionLaunchEvent sessionLaunchEvent,
            SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties, out bool shouldReturn)
        {
            LaunchResult launchResult = LaunchResult.LaunchSuccess;
            shouldReturn = false;
            // Without a reconnect action the method returns LaunchSuccess with shouldReturn false,
            // so the caller goes on to launch.
            if (launchArgs.IcaReconnectAction != null)
            {
                // The internal application name parsed from the ICA content is used for the
                // current-session check and for the reconnect action.
                string appName = LaunchUtility.GetInternalNameFromICAFileContent(icacontent);
                // A connection to the current session is aborted here, before any reconnect runs.
                if (!launchArgs.BaseLaunchArgs.State.PassthroughHelper.IsAppLaunchAllowed(appName))
                {
                    string error = string.Format(
                        "Connection to {0} has been aborted because it is a connection to the current session.",
                        appName);
                    Tracer.Launch.Trace(error);
                    launchResult = LaunchResult.LaunchedApplicationCurrentSession;
                    shouldReturn = true;
                    return launchResult;
                }

                // VPrefer flag will be true when Store domain is not a cloud domain. It is false otherwise.
                if (!launchArgs.LaunchContext.Vprefer)
                {
                    ReconnectStatus reconnectStatus;
                    try
                    {
                        // The action receives the store, the app name, all UI and error delegates
                        // and the shared analytics objects, so it can show its own prompts and
                        // send events.
                        reconnectStatus = launchArgs.IcaReconnectAction(
                            launchArgs.BaseLaunchArgs.Store,
                            appName,
                            CreateAndShow,
                            UpdateLaunchBox,
                            NotifyLaunchError,
                            SetLaunchErrorCode,
                            AddBreadCrumbForLaunch,
                            sessionLaunchEvent,
                            sessionLaunchAnalyticsProperties);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Launch.Trace(TraceKind.Exception, "Reconnect Launch failed {0}", ex.Message);
                        Tracer.Launch.Error(ex, "Exception detail");
                        // Exceptions become SilentFailure, so a failing reconnect never stops the
                        // launch that follows.
                        reconnectStatus = ReconnectStatus.SilentFailure;
                    }

                    // depending on result, continue launch or return
                    if (reconnectStatus == ReconnectStatus.InteractiveError)
                    {
                        Tracer.Launch.Trace("Reconnect triggered abort");
                        shouldReturn = true;
                        // An interactive error stops the launch with FailedOther.
                        // ReconnectionInProgress is not reset on this branch.
                        launchResult = LaunchResult.FailedOther;
                    }
                    else if (reconnectStatus == ReconnectStatus.Cancel)
                    {
                        Tracer.Launch.Trace("Reconnect triggered abort");
                        shouldReturn = true;
                        // The in-progress flag is cleared so that a cancelled reconnect does not
                        // leave it set for later launches.
                        LaunchUtility.ReconnectionInProgress = false;
                        launchResult = LaunchResult.Cancelled;
                    }
                    else if (reconnectStatus == ReconnectStatus.Success_AppFound)
                    {
                        Tracer.Launch.Trace("Reconnect found app. abort launch but treat as success");
                        // The app was found and reconnected: the launch is aborted with a success
                        // result.
                        shouldReturn = true;
                        launchResult = LaunchResult.LaunchSuccess;
                    }
                    // SilentFailure keeps shouldReturn false, so the caller continues to a fresh
                    // launch after the flag is cleared. Any status not tested here also continues
                    // with LaunchSuccess.
                    if (reconnectStatus == ReconnectStatus.SilentFailure)
                    {
                        LaunchUtility.ReconnectionInProgress = false;
                    }
                }
                else
                {
                    Tracer.Launch.Trace($"VPrefer is set as true so not reconnecting to server and launching it");
                }
            }
            return launchResult;
        }

        /// <summary>
        /// Cancels or updates the launch box depending on the CL resolution state.
        /// </summary>
        /// <param name="sender">
        /// Sender of the event
        /// </param>
        /// <param name="e">
        /// CL state event information
        /// </param>
        /// <param name="id">
        /// Launch box id
        /// </param>
        /// <param name="resourceName">
        /// Resource name
        /// </param>
        /// <param name="progressCount">
        /// Retry count
        /// </param>
        private void HandleLaunchBoxStatus(object sender, CLResolutionEventArgs e, uint id, string resourceName, uint progressCount)
        {
            Tracer.Launch.Trace("Handling the LaunchBox Status for " + resourceName + " with " + id.ToString());
            // Either of these two states withdraws the box through CancelLaunch. Every other state
            // updates it with the resource name as title, the try count, an empty message and the
            // cancel button enabled.
            if (e.state == CLResolutionEventArgs.CLResolutionState.INSTANT_LAUNCH_DISCONTINUED
                || e.state == CLResolutionEventArgs.CLResolutionState.INSTANT_LAUNCH_CACHE_SESSION_DISCARDED)
            {
                Tracer.Launch.Trace("Cancelling the LaunchBox Status of Id - " + id.ToString());
                CancelLaunch(id, false);
            }
            else
            {
                Tracer.Launch.Trace("Updating the LaunchBox Status of Id - " + id.ToString());
                UpdateLaunchBox(id, resourceName, progressCount, "", true);
            }
        }

        /// <summary>
        /// This method handls the launch box for the CL Launch Flow
        /// </summary>
        /// <param name="displayName">
        /// Display name of the Resource for which CL has been initiated
        /// </param>
        /// <returns id="id">
        /// It returns the launch box id
        /// </returns>
        private uint HandleProgressUI(string displayName, uint id)
        {
            // One handler per connection-lease launch, created with the configured display
            // timeout.
            ProgressUIHandler progressUIHandler = new ProgressUIHandler(Config.ProgressUIDisplayTimeout);
            // The lambda reads GetCLResolutionTryCount when each event fires, so the count shown
            // is current rather than the value at subscription.
            progressUIHandler.OnCLResolutionEvent += (object sender, CLResolutionEventArgs e) => HandleLaunchBoxStatus(sender, e, id, displayName, progressUIHandler.GetCLResolutionTryCount());
            // Registered in a static table keyed by the launch id, which SetCLSessionId later
            // looks up. The id is returned unchanged.
            ProgressUIHandler.Add(id, progressUIHandler);
            return id;
        }

        /// <summary>
        /// Delegate to connect to javascript event
        /// </summary>
        /// <param name="isIcaFileTobeSaved">isIcaFileTobeSaved</param>
        /// <param name="launcher">ICALauncher passed by caller</param>
        /// <param name="launchedFrom">Launch Entry Point</param>
        /// <param name="transactionId">transactionId</param>
        public delegate void HandleLaunch(bool isIcaFileTobeSaved, LaunchUtils.Launcher.IICALauncher launcher, string launchedFrom, string transactionId, Dictionary<string, string> response);

        /// <summary>
        /// Process AAD access token response
        /// </summary>
        /// <param name="task">Task</param>
        /// <param name="isIcaFileTobeSaved">isIcaFileTobeSaved</param>
        /// <param name="launcher">Launcher</param>
        /// <param name="launchedFrom">Launch from source</param>
        /// <param name="transactionId">transactionId</param>
        /// <returns>true for successful processing, false otherwise</returns>
        private bool ProcessAADSSOTokenResponse(Task<Dictionary<string, string>> task, bool isIcaFileTobeSaved, LaunchUtils.Launcher.IICALauncher launcher, string launchedFrom, string transactionId)
        {
            bool launchStatus = false;
            Dictionary<string, string> response = new Dictionary<string, string>();
            // A cancelled or faulted task leaves the response empty. Task.Result is read only on
            // the other branch because it would throw for these states.
            if (task.IsCanceled || task.IsFaulted)
            {
                Tracer.Launch.Error(transactionId + ": Failed to get AzureAD access token");
            }
            else
            {
                response = task.Result;
            }

            // Unless the file is only saved, the session is launched whatever the token outcome.
            // When it is saved, ccmSessionId stays 0 and the handler below is keyed by 0.
            var ccmSessionId = 0;
            if (!isIcaFileTobeSaved)
            {
                ccmSessionId = launcher.Launch(launchedFrom, transactionId);
            }

            string accessToken = string.Empty;
            string aadNonce = string.Empty;

            // launchStatus becomes true only when an access token entry exists and is non-empty.
            // An error entry or an empty response leaves it false.
            if (response.ContainsKey(AADSSOController.accessToken))
            {
                accessToken = response[AADSSOController.accessToken];
                if (!string.IsNullOrEmpty(accessToken))
                {
                    launchStatus = true;
                }
            }
            else if (response.ContainsKey(AADSSOController.error))
            {
                var error = string.Empty;
                if (string.IsNullOrEmpty(response[AADSSOController.error]))
                {
                    error = "Error in fetching AAD access token. Correlation Id : " + transactionId;
                }
                else
                {
                    error = response[AADSSOController.error] + " Correlation Id : " + transactionId;
                }

                // The error text is wrapped as a small JSON-style object in place of the token. An
                // error "x" with transaction T1 gives {"error":"x Correlation Id : T1"}.
                accessToken = string.Format("{{\"error\":\"{0}\"}}", error);
            }

            // The nonce is optional and stays an empty string when the response has none.
            if (response.ContainsKey(AADSSOController.aadNonce))
            {
                aadNonce = response[AADSSOController.aadNonce];
            }

            CcmLaunchHandler ccmLaunchHandler = new CcmLaunchHandler();
            // The lambda captures the final token or error string and nonce, and hands them to the
            // CCM handler when the session raises its AAD SSO event.
            ccmLaunchHandler.OnAADSSOEvent += (object sender, EventArgs e) => LaunchUtils.CCM.CCM.HandleAADSSOnEvent(sender, e, transactionId, accessToken, aadNonce);

            // Registered in a static table by session id after the launch, so that session's later
            // events find this handler.
            CcmLaunchHandler.Add(ccmSessionId, ccmLaunchHandler);
            LaunchUtility.AllowSetForegroundWindowToWfcrun32();
            // The return value reflects only whether a non-empty token was obtained, not whether
            // the launch succeeded.
            return launchStatus;
        }
    }
}
