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
}
