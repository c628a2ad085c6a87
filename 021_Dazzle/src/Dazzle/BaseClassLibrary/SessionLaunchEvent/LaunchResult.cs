/*
 * Member values are implicit and count up by one from Success = 0, so each outcome's number is its
 * position in the list.
 */
namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// Outcome of a launch as the launcher reports it. Add new members at the end.
    /// </summary>
    public enum LaunchResult
    {
        /// <summary>
        /// For example, LaunchSuccess is 1 and LaunchCancelled is 3; inserting a member above any
        /// other renumbers everything after it.
        /// </summary>
        Success = 0,
        LaunchSuccess,
        LaunchStarting,
        LaunchCancelled,
        Cancelled,
        FailedOther,
        AppLaunchError,
        AppLocked,
        AuthenticationError,
        SSOAuthenticationFailure,
        BrowserNotAvailable,
        ConnectivityError,
        ConnectivityFailure,
        ConnectivityTimeout,
        LocalConnectivityFailure,
        HardCodedResource,
        ICAFileIssue,
        IcaDownloadInProgress,
        IcaFileContentCreationFailed,
        IcaFileRetrivalFailed,
        LaunchMissingSoftware,
        MissingPendingSoftware,
        LaunchedApplicationCurrentSession,
        PolicyViolation,
        ResourceUnavailable,
        SessionHandover,
        UserCannotClaimBecauseUserRedirectionAlreadyOccurred,
    }
}
