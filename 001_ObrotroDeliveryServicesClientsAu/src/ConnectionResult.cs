namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// Outcome of creating or using a connection; the values match AuthManagerError.
    /// </summary>
    public enum ConnectionResult : uint
    {
        Success = AuthManagerError.SUCCESS,
        IpcCallFailed = AuthManagerError.IPC_CALL_FAILED,
        UnknownServerError = AuthManagerError.UNKNOWN_SERVER_ERROR,
    }
}
