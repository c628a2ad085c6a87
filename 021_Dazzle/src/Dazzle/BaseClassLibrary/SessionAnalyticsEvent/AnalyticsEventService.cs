using Analytics;

namespace Dazzle.BaseClassLibrary.SessionAnalyticsEvent
{
    /// <summary>
    /// Sends the app launch events of one store's user to the analytics; without the store's
    /// analytics service only anonymous sending is refused, nothing else is sent.
    /// </summary>
    public class AnalyticsEventService
    {
        private readonly ICtxAnalytics analytics;
        private readonly string configUrl;
        private readonly string serviceRecordId;
        private readonly string userName;
        private readonly bool allowAnonymous;

        public AnalyticsEventService(ICtxAnalytics analytics, string configUrl, string serviceRecordId, string userName, bool allowAnonymous)
        {
            this.analytics = analytics;
            this.configUrl = configUrl;
            this.serviceRecordId = serviceRecordId;
            this.userName = userName;
            this.allowAnonymous = allowAnonymous;
        }

        /// <summary>
        /// Returns whether the event was handed to the analytics.
        /// </summary>
        public bool SendAnalyticsEvent(CASEventCode code, string user, string transactionId, string appName, string status)
        {
            if (analytics == null || (!allowAnonymous && string.IsNullOrEmpty(user ?? userName)))
            {
                return false;
            }
            var properties = new[]
            {
                new AnalyticsProperty { Name = "ConfigUrl", Value = configUrl },
                new AnalyticsProperty { Name = "ServiceRecordId", Value = serviceRecordId },
                new AnalyticsProperty { Name = "UserName", Value = user ?? userName },
                new AnalyticsProperty { Name = "TransactionId", Value = transactionId },
                new AnalyticsProperty { Name = "AppName", Value = appName }
            };
            analytics.LogEventWithProperties("AppLaunch", code.ToString(), status, 1, properties, properties.Length, true);
            return true;
        }
    }
}
