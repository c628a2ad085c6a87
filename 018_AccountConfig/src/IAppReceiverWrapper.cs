namespace AccountConfig
{
    /// <summary>
    /// The receiver (the session client's own account store) as the account flow drives it.
    /// </summary>
    public interface IAppReceiverWrapper
    {
        void AllowSetForegroundWindow(int processId);
        void ConfigureCR(string url, int flags, int windowHandle, string requestId, bool hideStore);
        void CancelConfigureCR();
        void TrustAccount(string ctxAccountId, bool retain);
        void SendNotificationToClients();
    }
}
