namespace Dazzle.BaseClassLibrary.SessionAnalyticsEvent
{
    /// <summary>
    /// Outcome of a web or SaaS app launch, as sent to the analytics service.
    /// </summary>
    public enum CASEventCode
    {
        Unknown,
        AppLaunchSuccess,
        AppLaunchFailure,
        AppLaunchCancel
    }
}
