using System.Collections.Generic;
using System.Linq;
using Analytics;

namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// The supportability record of one session launch, handed through the launch and reconnect
    /// calls: each launch step (point of interest) is sent as an analytics event of category
    /// SessionLaunch with the launch's properties, when the store has the analytics service.
    /// </summary>
    public class SessionLaunchEvent
    {
        private readonly ICtxAnalytics analytics;
        private readonly string configUrl;
        private readonly string serviceRecordId;
        private readonly string userName;
        private readonly bool isCasEnabled;
        private readonly Dictionary<string, string> leasingProperties = new Dictionary<string, string>();

        public SessionLaunchEvent(ICtxAnalytics analytics, string configUrl, string serviceRecordId, string userName, bool isCasEnabled)
        {
            this.analytics = analytics;
            this.configUrl = configUrl;
            this.serviceRecordId = serviceRecordId;
            this.userName = userName;
            this.isCasEnabled = isCasEnabled;
        }

        /// <summary>
        /// The store's connection lease state, sent with the following events.
        /// </summary>
        public void SetConnectionLeasingProperties(SessionLaunchAnalyticsProperties properties, string isCloudStore, string connectionLeaseEnabled,
            string connectionLeaseFolderPresent, string lastClSyncCycleCompletedStatus, string clSyncLastSuccessTime, string lastLeaseSyncStatus, string userLastLoggedOutTime)
        {
            leasingProperties["IsCloudStore"] = isCloudStore;
            leasingProperties["ConnectionLeaseEnabled"] = connectionLeaseEnabled;
            leasingProperties["ConnectionLeaseFolderPresent"] = connectionLeaseFolderPresent;
            leasingProperties["LastClSyncCycleCompletedStatus"] = lastClSyncCycleCompletedStatus;
            leasingProperties["ClSyncLastSuccessTime"] = clSyncLastSuccessTime;
            leasingProperties["LastLeaseSyncStatus"] = lastLeaseSyncStatus;
            leasingProperties["UserLastLoggedOutTime"] = userLastLoggedOutTime;
        }

        /// <summary>
        /// Sends the launch step; false when the store has no analytics service or there is no analytics.
        /// </summary>
        public bool SendSessionLaunchPOIStatusCasEvent(SessionLaunchAnalyticsProperties properties)
        {
            return Send(properties.EventType.ToString(), properties.LaunchResult.ToString(), Describe(properties));
        }

        /// <summary>
        /// Sends whether the Azure AD access token of a launch was fetched.
        /// </summary>
        public bool SendAADAccessTokenFetchCasEvent(SessionLaunchAnalyticsProperties properties, bool tokenFetched)
        {
            return Send("AADAccessTokenFetch", tokenFetched ? "Success" : "Failure", Describe(properties));
        }

        private Dictionary<string, string> Describe(SessionLaunchAnalyticsProperties p)
        {
            var values = new Dictionary<string, string>(leasingProperties)
            {
                ["ConfigUrl"] = configUrl,
                ["ServiceRecordId"] = serviceRecordId,
                ["UserName"] = userName,
                ["TransactionId"] = p.TransactionId,
                ["UserSAMAccountName"] = p.UserSAMAccountName,
                ["UserId"] = p.UserId,
                ["UserUPN"] = p.UserUPN,
                ["UserSID"] = p.UserSID,
                ["ResourceId"] = p.ResourceId,
                ["ResourceName"] = p.ResourceName,
                ["CwaVersion"] = p.CwaVersion,
                ["WindowsVersion"] = p.WindowsVersion,
                ["LaunchedFromPersistentICAHandler"] = p.LaunchedFromPersistentICAHandler.ToString(),
                ["ErrorCode"] = p.ErrorCode
            };
            return values;
        }

        private bool Send(string action, string label, Dictionary<string, string> values)
        {
            if (!isCasEnabled || analytics == null)
            {
                return false;
            }
            AnalyticsProperty[] properties = values.Where(v => v.Value != null).Select(v => new AnalyticsProperty { Name = v.Key, Value = v.Value }).ToArray();
            analytics.LogEventWithProperties(CtxAnalyticsConst.CATEGORY_SESSION_LAUNCH, action, label, 1, properties, properties.Length, true);
            return true;
        }
    }
}
