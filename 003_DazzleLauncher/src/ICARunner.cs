/*
 * Chooses how to start a resource session: by ICA file, by connection lease, or one after the
 * other, and returns the final LaunchResult. Launch first checks for missing software. It then
 * either goes straight to an ICA-file launch or, when CLInfo allows leasing, builds a dictionary
 * of CL_ options and branches on the lease preference. The supplied ILaunchMode performs the
 * actual launches; this class picks the order. It also registers LaunchHandler objects keyed by
 * resource id, whose events call ReconnectToWorkspaceOnCLExpired, ResumeIcaLaunch or the shared
 * TelemetryLaunch. A "-launch" store-browse command also writes the options to launch.json, and
 * store-browse calls log the final result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher.Models;
using Dazzle.Launcher.Contracts;
using Dazzle.LaunchUtils;
using global::LaunchUtils.Launcher;
using LaunchUtils;
using Analytics;
using Newtonsoft.Json;
using Dazzle.Logger;

namespace Dazzle.Launcher
{
    public static class ICARunner
    {
        /// <summary>
        /// Shared by every launch. Its callbacks are subscribed only in the IcaFallbackToLease path
        /// when the ICA result does not lead to a lease fallback.
        /// </summary>
        public static TelemetryLaunch telemetryLaunch = new TelemetryLaunch();
        const int RESOURCE_UNAVAILABLE_MAX_ATTEMPTS = 5;
        const int RESOURCE_UNAVAILABLE_RETRY_WAIT_SECONDS = 2;
        const string RETRY_REASON_POWERING_ON = "powering-on";

        /// <summary>
        /// Returns AppLaunchError only if no branch assigns a result, for example a preference
        /// outside the four handled cases. LaunchICAOnly overrides clinfo entirely, and
        /// ResumeICALaunch is wired up only in the LeaseFallbackToIca branch.
        /// </summary>
        public static LaunchResult Launch(LaunchArgs launchArgs, ILaunchMode mode, Action<Model.IProvider> postCLExpired, ICLInfo clinfo, ICtxAnalytics analytics, LaunchHelper launchHelper, string storeBrowseCmd = "", bool LaunchICAOnly = false, Action ResumeICALaunch = null)
        {
            LaunchResult result = LaunchResult.AppLaunchError;

            // The check's MissingPendingSoftware is reported to the caller as
            // LaunchMissingSoftware. This happens before any tracing or option building.
            if (launchHelper.CheckForMissingSoftware() == LaunchResult.MissingPendingSoftware)
                return LaunchResult.LaunchMissingSoftware;

            var transactionId = launchArgs.LaunchContext.TransactionId;

            var resourceName = clinfo.DisplayName;
            var preference = clinfo.Preference.ToString();
            var cloudOffline = launchArgs.LaunchContext.IsCloudOffline.ToString();
            
            Tracer.ConnectionLeasing.Trace($"{transactionId}:Launching Resource - {resourceName} with Launch Preference - {clinfo.Preference} CloudOffline={cloudOffline}");

            // This path and the not-supported path below call LaunchViaICAFile without lease
            // options, so no CL_ values reach that launch.
            if (LaunchICAOnly)
            {
                Tracer.ConnectionLeasing.Trace(Logger.TraceKind.Info, "Preference to launch is ICAOnly, Launching through ICA File");
                result = mode.LaunchViaICAFile(launchArgs);
            }
            else
            {
                if (clinfo.LeaseSupported)
                {
                    // Returns an empty string when the folder is missing or the lookup throws. The
                    // launch still proceeds with an empty CL_CLSYNCFOLDER.
                    string clFolderPath = GetClSyncPath(launchArgs.BaseLaunchArgs.Store.UserGuid, launchArgs.BaseLaunchArgs.Store.StoreGuid);
                    // All values are strings, and empty sync-status fields become "Not Available".
                    // Dictionary Add throws on a duplicate key, so keys added later must differ
                    // from those listed here.
                    var launchOptions = new Dictionary<string, string>
                    {
                        {"CL_RESOURCEKEY", clinfo.ResourceKey},
                        {"CL_CLSYNCFOLDER", clFolderPath},
                        {"CL_RESOURCEID", launchArgs.ResourceId},
                        {"CL_USERNAME", launchArgs.BaseLaunchArgs.Store.UserName},
                        {"CL_CORRELATIONID", transactionId},
                        {"CL_LAUNCHPREF", preference},
                        {"CL_CLOUD_OFFLINE", cloudOffline},
                        {"CL_DISPLAYNAME", resourceName},
                        {"CL_STORE_URL", launchArgs.BaseLaunchArgs.Store.ConfigURL},
                        {"CL_SERVICERECORD_ID", launchArgs.BaseLaunchArgs.Store.ServiceRecordId},
                        {"CL_LAUNCHER","SSP"},

                        {"CL_LASTCLSYNCCYCLECOMPLETEDSTATUS", string.IsNullOrEmpty(launchArgs.BaseLaunchArgs.Store.LastClSyncCycleCompletedStatus) ? "Not Available" : launchArgs.BaseLaunchArgs.Store.LastClSyncCycleCompletedStatus},
                        {"CL_CLSYNCLASTSUCCESS", string.IsNullOrEmpty(launchArgs.BaseLaunchArgs.Store.GetClSyncLastSuccessTime()) ? "Not Available" : launchArgs.BaseLaunchArgs.Store.GetClSyncLastSuccessTime()},
                        {"CL_CLSYNCLASTSYNCSTATUS", string.IsNullOrEmpty(launchArgs.BaseLaunchArgs.Store.Lease_LastLeaseSyncStatus) ? "Not Available" : launchArgs.BaseLaunchArgs.Store.Lease_LastLeaseSyncStatus},
                        {"CL_TRIGGERFROMPERSISTENTICAHANDLER", launchArgs.LaunchContext.TriggerFromPersistentICAHandler.ToString()}
                    };

                    // Only a true IsCloudAccount adds CL_ISCLOUDSTORE; false or null leave the key
                    // out.
                    if (launchArgs.BaseLaunchArgs.Store.IsCloudAccount() == true)
                    {
                        launchOptions.Add("CL_ISCLOUDSTORE", ((launchArgs.BaseLaunchArgs.Store.IsCloudAccount().HasValue) && launchArgs.BaseLaunchArgs.Store.IsCloudAccount().Value).ToString());
                    }

                    // Both cancellation options are added together, and only when the resource has
                    // a non-empty cancel URL. The transaction id is reused as the cancellation
                    // token.
                    if ((launchArgs.BaseLaunchArgs.OptResource != null) &&
                        (launchArgs.BaseLaunchArgs.OptResource.LaunchCancelUrl != null) &&
                        (!string.IsNullOrEmpty(launchArgs.BaseLaunchArgs.OptResource.LaunchCancelUrl.ToString())))
                    {
                        launchOptions.Add("CL_LAUNCHCANCELURL", launchArgs.BaseLaunchArgs.OptResource.LaunchCancelUrl.ToString());
                        launchOptions.Add("CL_LAUNCHCANCELLATIONTOKEN", launchArgs.LaunchContext.TransactionId);
                    }

                    // Runs after the options above are added, so launch.json holds them but not
                    // CL_ICAFAILUREREASON, which is added later in the fallback path. The returned
                    // bool is not checked.
                    ProcessStoreBrowseCmd(storeBrowseCmd, launchArgs.LaunchContext.AppCommandLine, launchOptions);

                    // Obtained before the switch, even though the IcaOnly branch does not use it.
                    CLLauncher clLauncher = LauncherFactory.GetCLLauncher();

                    // For example, IcaFallbackToLease with the cloud online tries the ICA file
                    // first; with the cloud offline it goes straight to the lease.
                    switch (clinfo.Preference)
                    {
                        case LaunchPreference.IcaOnly:
                            Tracer.ConnectionLeasing.Trace(Logger.TraceKind.Info, "Preference is ICAOnly, Launching through ICA File");
                            Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " TransactionId - " + transactionId + ". Preference is ICAOnly, Launching through ICA File");
                            result = mode.LaunchViaICAFile(launchArgs, launchOptions);
                            break;
                        case LaunchPreference.LeaseOnly:
                            Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is Lease Only, Initiating Connection Lease Based Launch");
                            Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " TransactionId - " + transactionId + ". Preference is Lease Only, Initiating Connection Lease Based Launch");
                            // Lease-only launches turn the fix button off, passing the flag as the
                            // text "False".
                            LaunchProgressUI.ShouldEnableFixButton(transactionId, false.ToString());
                            result = mode.LaunchViaConnectionLease(clLauncher, launchArgs.BaseLaunchArgs, launchOptions);
                            break;
                        case LaunchPreference.IcaFallbackToLease:
                            // A cloud-offline launch skips the ICA-file attempt. A handler
                            // carrying only the expiry callback is registered before the lease
                            // launch starts.
                            if (launchArgs.LaunchContext.IsCloudOffline)
                            {
                                Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is IcaFallbackToLease but Cloud is Offline - Initiating Connection Lease based launch as a optimization");
                                Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " TransactionId - " + transactionId + ". Preference is Lease Only, Initiating Connection Lease Based Launch");
                                var handler1 = new LaunchHandler();
                                handler1.OnRaiseCLExpired += (sender, e) => ReconnectToWorkspaceOnCLExpired(sender, e, mode, launchArgs.BaseLaunchArgs.Store, postCLExpired);
                                LaunchHandler.Add(launchArgs.ResourceId, handler1);
                                result = mode.LaunchViaConnectionLease(clLauncher, launchArgs.BaseLaunchArgs, launchOptions);
                            }
                            else
                            {
                                Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is IcaFallbackToLease, Launching through ICA File");
                                Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " TransactionId - " + transactionId + ". Preference is IcaFallbackToLease, Launching through ICA File");
                                result = mode.LaunchViaICAFile(launchArgs, launchOptions);
                                // Lease fallback runs only for ICA results outside the list in
                                // IsLeaseLaunchFeasible. Success, a connection to the current
                                // session and connectivity, policy or lock failures return the ICA
                                // result unchanged.
                                if (IsLeaseLaunchFeasible(result))
                                {
                                    // The failed ICA result is shown to the user through
                                    // DisplayLaunchError before the lease attempt begins.
                                    List<LaunchResult> results = new List<LaunchResult>() { result };
                                    LaunchErrorHandler.Instance.DisplayLaunchError(results, transactionId, launchArgs.BaseLaunchArgs.OptResource, launchArgs.BaseLaunchArgs.Store, false);
                                    Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is IcaFallbackToLease. But ICA file launch failed with Error " + result.ToString() + " Initiating Connection Lease based launch");
                                    Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " TransactionId - " + transactionId + ". Preference is IcaFallbackToLease. But ICA file launch failed with Error " + result.ToString() + ". Initiating Connection Lease based launch");
                                    var handler2 = new LaunchHandler();
                                    handler2.OnRaiseCLExpired += (sender, e) => ReconnectToWorkspaceOnCLExpired(sender, e, mode, launchArgs.BaseLaunchArgs.Store, postCLExpired);
                                    LaunchHandler.Add(launchArgs.ResourceId, handler2);
                                    // Added after launch.json was written, so only the lease
                                    // launch sees the ICA failure reason.
                                    launchOptions.Add("CL_ICAFAILUREREASON", result.ToString());
                                    // Worked case: ICA returns ICAFileIssue, so the lease is
                                    // tried. If the lease succeeds, the GA event carries
                                    // "ICAFileIssue" and Launch returns LaunchSuccess. If the
                                    // lease fails, the GA event carries the lease error, but
                                    // Launch still returns ICAFileIssue from result.
                                    LaunchResult result1 = mode.LaunchViaConnectionLease(clLauncher, launchArgs.BaseLaunchArgs, launchOptions);
                                    if (result1 != LaunchResult.LaunchSuccess)
                                    {
                                        Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is IcaFallbackToLease.ConnectionLease launch failed with Error " + result1.ToString());
                                        Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " TransactionId - " + transactionId + ". Preference is IcaFallbackToLease. ConnectionLease launch failed with Error " + result1.ToString());
                                        AnalyticsEventSender.Instance.SendLaunchFailureEventsToGA(null, result1.ToString());
                                    }
                                    else
                                    {
                                        AnalyticsEventSender.Instance.SendLaunchFailureEventsToGA(null, result.ToString());
                                        result = result1;
                                    }
                                }
                                else
                                {
                                    // Reached for ICA results that are not lease-feasible,
                                    // LaunchSuccess included. Telemetry callbacks are registered
                                    // only when DoTelemetryLaunch returns true.
                                    if (telemetryLaunch.DoTelemetryLaunch(launchArgs.BaseLaunchArgs.Store, mode, launchArgs.LaunchContext.ObrotroId, launchOptions, launchArgs.BaseLaunchArgs.OptResource) == true)
                                    {
                                        var handler3 = new LaunchHandler();
                                        handler3.OnSuccessfulTelemetryLaunch += (sender, e) => telemetryLaunch.OnSuccessfulTelemetryLaunch(sender, e, launchArgs.BaseLaunchArgs.Store);
                                        handler3.OnFailedTelemetryLaunch += (sender, e) => telemetryLaunch.OnFailedTelemetryLaunch(sender, e, launchArgs.BaseLaunchArgs.Store);
                                        LaunchHandler.Add(launchArgs.ResourceId, handler3);
                                    }
                                }
                            }
                            break;
                        case LaunchPreference.LeaseFallbackToIca:
                            Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is LeaseFallbackToIca, Initiating Connection Lease based launch");
                            Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " TransactionId - " + transactionId + ". Preference is LeaseFallbackToIca, Initiating Connection Lease based launch");
                            // Registered before the lease launch. The resume event calls the
                            // ResumeICALaunch delegate given to Launch, so any ICA fallback
                            // happens through that delegate, not in this method.
                            var handler = new LaunchHandler();
                            handler.OnRaiseResumeIcaLaunch += (sender, e) => ResumeIcaLaunch(ResumeICALaunch);
                            handler.OnRaiseCLExpired += (sender, e) => ReconnectToWorkspaceOnCLExpired(sender, e, mode, launchArgs.BaseLaunchArgs.Store, postCLExpired);
                            
                            LaunchHandler.Add(launchArgs.ResourceId, handler);
                            
                            result = mode.LaunchViaConnectionLease(clLauncher, launchArgs.BaseLaunchArgs, launchOptions);
                            break;
                    }
                }
                else
                {
                    // LeaseSupported is false when the resource does not support leasing, has a
                    // blank key or has an unparsable preference (see CLInfo).
                    Tracer.ConnectionLeasing.Trace("Connection Lease launch is not supported for the Resource '" + resourceName + "'. Launching through ICA File");
                    Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " Connection Lease launch is not supported for the Resource \"" + resourceName + "\". Launching through ICA File");
                    result = mode.LaunchViaICAFile(launchArgs);
                }
            }
            // Runs after every launch path, including ICA-only; only the early missing-software
            // return skips it.
            if (launchArgs.LaunchContext.IsCallFromStorebrowse)
            {
                Tracer.ConnectionLeasing.Trace($"selfservice storebrowse launch status: {result}");
                analytics.LogEvent(CtxAnalyticsConst.CATEGORY_STOREBROWSE, CtxAnalyticsConst.ACTION_STOREBROWSE_LAUNCH_CMD, result.ToString());
            }

            return result;
        }

        /// <summary>
        /// Defaults to true, so any result not named in the condition, such as ICAFileIssue, starts
        /// the lease fallback.
        /// </summary>
        private static bool IsLeaseLaunchFeasible(LaunchResult result)
        {
            if (result == LaunchResult.LaunchSuccess ||
                LaunchResult.LaunchedApplicationCurrentSession == result ||
                LaunchResult.UserCannotClaimBecauseUserRedirectionAlreadyOccurred == result ||
                LaunchResult.AppLocked == result ||
                LaunchResult.PolicyViolation == result ||
                LaunchResult.ConnectivityTimeout == result ||
                LaunchResult.ConnectivityFailure == result ||
                LaunchResult.ConnectivityError == result ||
                LaunchResult.LocalConnectivityFailure == result
                )
                return false;
            return true;
        }

        private static String GetClSyncPath(String userGuid, String storeGuid)
        {
            try
            {
                var connectionLeasesRootFolder = ConfigUtils.GetConnectionLeaseRootFolder();
                string _connectionLeasesFolderPath = Path.Combine(connectionLeasesRootFolder, storeGuid, userGuid);
                Tracer.ConnectionLeasing.Trace("Connection Lease Folder Path " + _connectionLeasesFolderPath);
                if (Directory.Exists(_connectionLeasesFolderPath))
                {
                    Tracer.ConnectionLeasing.Trace("Valid Connection Leases folder Path");
                    return _connectionLeasesFolderPath;
                }
                else
                {
                    Tracer.ConnectionLeasing.Error("Invalid Connection Leases folder Path");
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.Error(ex, "Failed to get Connection Leases Folder path");
                return string.Empty;
            }
        }

        /// <summary>
        /// A null delegate is ignored, so without ResumeICALaunch the resume event only writes a
        /// trace.
        /// </summary>
        private static void ResumeIcaLaunch(Action ResumeICALaunch = null)
        {
            Tracer.ConnectionLeasing.Trace(Logger.TraceKind.Info, "Resuming the ICA Launch");
            if (ResumeICALaunch != null)
            {
                ResumeICALaunch();
            }

        }

        /// <summary>
        /// Passes to the launch mode the store and postCLExpired captured when Launch registered
        /// the handler.
        /// </summary>
        private static void ReconnectToWorkspaceOnCLExpired(object sender, EventArgs e, ILaunchMode mode, Model.IProvider store, Action<Model.IProvider> postCLExpired)
        {
            Tracer.ConnectionLeasing.Trace(Logger.TraceKind.Info, "Reconnecting to Obrotro Workspace on CL expired or Invalid");
            mode.ReconnectToWorkspaceOnCLExpired(store, postCLExpired);
        }

        /// <summary>
        /// Acts only when storeBrowseCmd equals "-launch", ignoring case; any other value, the
        /// default empty string included, returns true and writes nothing. The options are written
        /// as JSON to launch.json in the AppCommandLine folder, or in the ICA file cache directory
        /// when that folder is empty, overwriting any earlier file. Errors are logged and return
        /// false.
        /// </summary>
        private static bool ProcessStoreBrowseCmd(string storeBrowseCmd, string fileLocation, Dictionary<string, string> clLaunchArgs)
        {
            bool result = true;

            if (String.Equals(storeBrowseCmd, "-launch", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    string outputStringJson = JsonConvert.SerializeObject(clLaunchArgs);
                    string outputLaunchFilePath = string.Empty;

                    if (!string.IsNullOrEmpty(fileLocation))
                        outputLaunchFilePath = fileLocation;
                    else
                        outputLaunchFilePath = Config.GetIcaFileCacheDirectory();

                    // CreateDirectory also creates any missing parent folders.
                    if (!Directory.Exists(outputLaunchFilePath))
                        Directory.CreateDirectory(outputLaunchFilePath);

                    File.WriteAllText(Path.Combine(outputLaunchFilePath, "launch.json"), outputStringJson);
                }
                catch (Exception ex)
                {
                    Tracer.StoreBrowse.Error($"Failed to process Storebrowse Option. {ex.ToString()}");
                    result = false;
                }
            }

            return result;
        }
    }
}
