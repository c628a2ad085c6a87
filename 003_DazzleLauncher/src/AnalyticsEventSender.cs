/*
 * Reports launch failures to two analytics sinks through a lazily created singleton.
 * SendLaunchFailureEventsToGA logs one short event per failure under a fixed category and action.
 * It uses the analytics object given to Initialize, or fetches a default one on first use.
 * SendLaunchFailureEventsToCAS builds a detailed session-launch event for each failure from the
 * store, the launch context and the optional resource, then posts it. Both methods remove
 * LaunchSuccess entries from the caller's list in place, so that list is changed after the call.
 * ICARunner calls the GA method with a null list and a label after lease-fallback launches.
 */
using System;
using System.Collections.Generic;

namespace Dazzle.Launcher
{
    public class AnalyticsEventSender
    {
        /// <summary>
        /// Created on the first read of Instance and then reused for the rest of the process.
        /// </summary>
        private static AnalyticsEventSender _instance = null;
        /// <summary>
        /// Static, so the object set through the singleton is the one every GA send uses. The CAS
        /// method does not read it.
        /// </summary>
        private static Analytics.ICtxAnalytics _ctxAnalytics = null;
        private AnalyticsEventSender() { }
        public static AnalyticsEventSender Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AnalyticsEventSender();
                return _instance;
            }
        }

        /// <summary>
        /// Replaces any earlier object. Passing null makes the next GA send log an error and fall
        /// back to CtxAnalytics.GetAnalytics.
        /// </summary>
        public void Initialize(Analytics.ICtxAnalytics ctxAnalytics)
        {
            _ctxAnalytics = ctxAnalytics;
        }

        /// <summary>
        /// Both arguments are optional and independent: a non-null label becomes one event, then
        /// each remaining list entry becomes another. For example, label "X" with [LaunchSuccess,
        /// ICAFileIssue] logs "X" and "ICAFileIssue", and leaves the caller's list holding only
        /// ICAFileIssue.
        /// </summary>
        public void SendLaunchFailureEventsToGA(List<BaseClassLibrary.SessionLaunchEvent.LaunchResult> launchResults = null, string label = null)
        {
            // Missing initialization is logged but does not stop the send. The fallback object is
            // stored, so later calls skip this branch.
            if (_ctxAnalytics == null)
            {
                Logger.Tracer.Launch.Error("AnalyticsEventSender is not initialized to send the events.");

                //Initialize analytics object.
                _ctxAnalytics = Analytics.CtxAnalytics.GetAnalytics();
            }

            if (label != null)
                _ctxAnalytics.LogEvent(Analytics.CtxAnalyticsConst.CATEGORY_SESSION_FAILURE, Analytics.CtxAnalyticsConst.ACTION_ICALAUNCH_FAILURE, label);

            // A null or empty list sends nothing here, leaving at most the label event.
            if (launchResults != null && launchResults.Count > 0)
            {
                // Remove LaunchSuccess before logging because this method is about failures only
                launchResults.RemoveAll(isLaunchSuccess);

                foreach (var status in launchResults)
                {
                    _ctxAnalytics.LogEvent(Analytics.CtxAnalyticsConst.CATEGORY_SESSION_FAILURE, Analytics.CtxAnalyticsConst.ACTION_ICALAUNCH_FAILURE, status.ToString());
                }
            }
        }

        /// <summary>
        /// Sends one CAS event per failure result; without optResource the events carry no
        /// resource name. store and launchContext are dereferenced inside the try, so any exception
        /// is logged here and is never passed to the caller. Success entries are removed from the
        /// caller's list.
        /// </summary>
        public void SendLaunchFailureEventsToCAS(List<BaseClassLibrary.SessionLaunchEvent.LaunchResult> launchResults, Model.IProvider store, Models.LaunchContext launchContext, Model.IResource optResource)
        {
            // A null launchResults sends nothing. Every event in the loop shares the same store
            // and context, so only LaunchResult differs between them.
            try
            {
                if (launchResults != null)
                {
                    // Remove LaunchSuccess before logging because this method is about failures only
                    launchResults.RemoveAll(isLaunchSuccess);

                    foreach (var launchResult in launchResults)
                    {
                        // A new event object is built per failure, each with a freshly fetched
                        // analytics object rather than _ctxAnalytics. The last argument records
                        // whether the store reports an analytics URL.
                        var analyticsEvent = new BaseClassLibrary.SessionLaunchEvent.SessionLaunchEvent(Analytics.CtxAnalytics.GetAnalytics(), store.ConfigURL, store.ServiceRecordId, store.UserName, store.GetAnalyticsStoreURL() != null);

                        var helper = new UtilityDotNet.CWAHelper();
                        var analyticsProperties = new BaseClassLibrary.SessionLaunchEvent.SessionLaunchAnalyticsProperties();
                        analyticsProperties.TransactionId = launchContext.TransactionId;
                        analyticsProperties.UserSAMAccountName = store.UserName;
                        analyticsProperties.ResourceId = launchContext.ObrotroId;
                        analyticsProperties.ResourceName = optResource?.FriendlyName;
                        analyticsProperties.CwaVersion = helper.GetAppVersionForWindows();
                        analyticsProperties.WindowsVersion = helper.GetOSTypeForWindows();

                        // User identity is optional: when GetUserInfo returns null these fields
                        // stay unset and the event is still sent.
                        Model.UserInfo userInfo = store.GetUserInfo();
                        if (userInfo != null)
                        {
                            analyticsProperties.UserId = userInfo.UserOid;
                            analyticsProperties.UserUPN = userInfo.UserUPN;
                            analyticsProperties.UserSID = userInfo.UserSID;
                        }
                        else
                        {
                            Logger.Tracer.Launch.Error("Failed to fetch user info (UserOid, UserUPN & UserSID).");
                        }

                        analyticsProperties.LaunchedFromPersistentICAHandler = launchContext.TriggerFromPersistentICAHandler;

                        string ccmErrorCode = LaunchErrorHandler.Instance.GetCCMErrorCode(launchContext.TransactionId);
                        // Contains tests the whole filtered list, not the current entry. If any
                        // entry is ICAFileIssue and a code exists, every event in the batch
                        // carries that code; otherwise ErrorCode is an empty string, not null.
                        if (launchResults.Contains(BaseClassLibrary.SessionLaunchEvent.LaunchResult.ICAFileIssue)
                            && !string.IsNullOrEmpty(ccmErrorCode))
                        {
                            analyticsProperties.ErrorCode = ccmErrorCode;
                        }
                        else
                        {
                            analyticsProperties.ErrorCode = string.Empty;
                            Logger.Tracer.Launch.Trace("No CCM error code found for transactionId: " + launchContext.TransactionId);
                        }

                        // The cloud flag is passed as the text True or False, and a null
                        // IsCloudAccount counts as False. Lease folder presence is also passed as
                        // text.
                        analyticsEvent.SetConnectionLeasingProperties(analyticsProperties,
                            (store.IsCloudAccount().HasValue) && store.IsCloudAccount().Value ? bool.TrueString : bool.FalseString,
                            store.GetConnectionLeaseEnabled(),
                            ConfigUtils.IsConnectionLeaseFolderForStoreAndUserPresent(store.StoreGuid, store.UserGuid).ToString(),
                            store.LastClSyncCycleCompletedStatus,
                            store.GetClSyncLastSuccessTime(),
                            store.Lease_LastLeaseSyncStatus,
                            store.GetUserLastLoggedOutTime());

                        analyticsProperties.EventType = BaseClassLibrary.SessionLaunchEvent.EventType.Failure;
                        analyticsProperties.LaunchResult = launchResult;
                        // The send result is only traced. A false return neither retries nor stops
                        // the remaining failures.
                        bool isEventSentToCas = analyticsEvent.SendSessionLaunchPOIStatusCasEvent(analyticsProperties);
                        Logger.Tracer.Launch.Trace($"LaunchStatus: {launchResult} for transactionId: {launchContext.TransactionId} sent to" +
                                $" Obrotro Analytics Service successfully: {isEventSentToCas}");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so failures after the one that threw are not sent.
                Logger.Tracer.Launch.Error(ex, "Error while sending launch failure event to CAS");
            }
        }

        private static bool isLaunchSuccess(BaseClassLibrary.SessionLaunchEvent.LaunchResult launchResult)
        {
            return BaseClassLibrary.SessionLaunchEvent.LaunchResult.LaunchSuccess == launchResult;
        }
    }
}
