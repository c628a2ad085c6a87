/*
 * Defines the outcome codes a session launch can report, as one enum whose members carry implicit
 * integer values.
 */
namespace Lanrora.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// Warning: Do not change the orders or add a new enum option in the middle, add at the end
    /// </summary>
    public enum LaunchResult
    {
        /// <summary>
        /// Success is the only member with an explicit value. Each later member takes the previous
        /// value plus one, so a member's numeric code equals its position counted from here.
        /// </summary>
        Success = 0,
        MissingSoftware,
        CouldNotFindStore,
        CouldNotContactStore,
        NoCredentials,
        Error,
        Cancelled,
        NotDownloaded,
        CertificateError,
        PassthroughClientError,
        AppRemoved,
        UnavailableDesktop,
        NotLicensed,
        CouldNotConnectToWorkstation,
        WorkstationInMaintenance,
        SessionLimitExceeded,
        AuthProtocolError,
        /// <summary>
        /// The numbering continues unbroken, so IcaFileDownloadStart is 17.
        /// </summary>
        IcaFileDownloadStart,
        ConnectionLeaseLaunchStart,
        IcaFileLaunchError,
        IcaFileRetrieveError,
        ResourceError,
        AuthCancelled,
        ReconnectionStarted,
        IcaHandOverToHDX,
        LaunchStartTime,
        ResourceDisabled,
        ResourceNotFound,
        ICAFileRetrieveErrorReconnection,
        CCMInitFailed,
        CCMLoadFailed,
        AppExiting,
        UTFConversionFailed,
        InvalidIcaParams,
        CCMError,
        UnavailableAppProtectedDesktop,
        NoConnectionToVda,
        PrepareResultFailed,
        PrepareResultOverload,
        PrepareResultCredsNotSupported,
        /// <summary>
        /// ProtocolMismatch works out to 40 by the same counting.
        /// </summary>
        ProtocolMismatch, 
        MaxTotalInstancesExceeded,
        MaxPerUserInstancesExceeded,
        MaxPerMachineInstancesExceeded,
        MaxPerEntitlementInstancesExceeded,
        MachinePowerOffInProgress,
        NoMachineToRestart,
        MachinePowerOffFailed,
        ApplicationDisabled,
        GeneralFail,
        NoSessionToReconnect,
        SpinUpFailed,
        GeneralRestartCWAError,
        RequestTimeout,
        /// <summary>
        /// NetworkError, the last member, is 54. An option appended after it would take 55 and
        /// leave every existing code unchanged.
        /// </summary>
        NetworkError,
    };
}
