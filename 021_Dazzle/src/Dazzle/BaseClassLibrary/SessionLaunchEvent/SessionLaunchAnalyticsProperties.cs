namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// The analytics properties of one session launch, handed through the launch and reconnect
    /// calls.
    /// </summary>
    public class SessionLaunchAnalyticsProperties
    {
    }
}
