namespace SSOnChecker
{
    /// <summary>The group policy value that controls MPR notifications on the running OS</summary>
    public enum MprGpo
    {
        /// <summary>No group policy: MPR notifications are always available</summary>
        None,
        /// <summary>EnableMPRNotifications ("Windows Logon Options"), Windows 11 22H2 up to 24H2 RTM</summary>
        Legacy,
        /// <summary>EnableMPR, Windows 11 24H2 RTM or later</summary>
        Current
    }
}
