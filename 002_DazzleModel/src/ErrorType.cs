/*
 * 28 error kinds with implicit values 0 to 27, so the default is UnavailableDesktop. Inserting a
 * member anywhere but the end renumbers every member after it, which changes any stored or
 * compared numeric values.
 */
namespace Dazzle.Model
{
  public enum ErrorType
  {
    UnavailableDesktop,
    SessionLimitExceeded,
    AppRemoved,
    NotLicensed,
    CouldNotConnectToWorkstation,
    WorkstationInMaintenance,
    ServiceUnavailable,
    RequestTimeout,
    ResourceDisabled,
    ResourceNotFound,
    UnavailableAppProtectedDesktop,
    NoConnectionToVda,
    PrepareResultFailed,
    PrepareResultOverload,
    PrepareResultCredsNotSupported,
    ProtocolMismatch,
    MaxTotalInstancesExceeded,
    MaxPerUserInstancesExceeded,
    MaxPerMachineInstancesExceeded,
    MaxPerEntitlementInstancesExceeded,
    GeneralError,
    ApplicationDisabled,
    SpinUpFailed,
    NoSessionToReconnect,
    GeneralFail,
    NoMachineToRestart,
    MachinePowerOffFailed,
    MachinePowerOffInProgress
  }
}
