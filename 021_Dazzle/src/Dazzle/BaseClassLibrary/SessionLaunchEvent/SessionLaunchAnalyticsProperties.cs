/*
 * A settable bag with no checks. SessionLaunchEvent sends its strings as event properties and
 * drops the null ones; it sends EventType and LaunchResult by name, as the event's action and
 * label.
 */
namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// The analytics properties of one session launch, handed through the launch and reconnect
    /// calls.
    /// </summary>
    public class SessionLaunchAnalyticsProperties
    {
        public string TransactionId { get; set; }
        public string UserSAMAccountName { get; set; }
        public string UserId { get; set; }
        public string UserUPN { get; set; }
        public string UserSID { get; set; }
        public string ResourceId { get; set; }
        public string ResourceName { get; set; }
        public string CwaVersion { get; set; }
        public string WindowsVersion { get; set; }
        /// <summary>
        /// Sent as the text True or False, so unlike the strings it is never left out.
        /// </summary>
        public bool LaunchedFromPersistentICAHandler { get; set; }
        public EventType EventType { get; set; }
        public LaunchResult LaunchResult { get; set; }
        public string ErrorCode { get; set; }
    }
}
