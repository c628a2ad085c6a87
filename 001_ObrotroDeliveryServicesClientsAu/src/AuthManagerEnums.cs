using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// Result codes returned by every ObrotroAuthManagerApi.dll export (0 is success).
    /// </summary>
    public enum AuthManagerError : uint
    {
        SUCCESS = 0,
        INVALID_PARAMETER = 1,
        INVALID_HANDLE = 2,
        NOT_INITIALIZED = 3,
        IPC_CALL_FAILED = 4,
        UNKNOWN_SERVER_ERROR = 5,
        CANCELLED = 6,
    }

    /// <summary>
    /// Outcome of creating or using a connection; the values match AuthManagerError.
    /// </summary>
    public enum ConnectionResult : uint
    {
        Success = AuthManagerError.SUCCESS,
        IpcCallFailed = AuthManagerError.IPC_CALL_FAILED,
        UnknownServerError = AuthManagerError.UNKNOWN_SERVER_ERROR,
    }

    [Flags]
    public enum AuthenticationFlags : uint
    {
        None = 0,
        AllowCredentialUI = 0x1,
        Silent = 0x2,
    }

    public enum AuthenticationResult : uint
    {
        Succeeded = 0,
        Failed = 1,
        Cancelled = 2,
        CredentialsRequired = 3,
    }

    public enum LogonStatus : uint
    {
        NotLoggedOn = 0,
        LogonOK = 1,
        AlreadyLoggedOn = 2,
    }

    public enum WindowStatus : uint
    {
        Closed = 0,
        Open = 1,
    }

    public enum HttpFailureReason : uint
    {
        Unknown = 0,
        ConnectionFailed = 1,
        Timeout = 2,
        CertificateError = 3,
    }
}
