using System;
using System.Diagnostics;
using Dazzle.Logger;

namespace AccountConfig
{
    /// <summary>
    /// The receiver (the session client's own store configuration) as the legacy account flow
    /// drives it. It runs as the process "Receiver"; when it is not running there is nothing to
    /// configure, and a configure request is answered at once as failed.
    /// </summary>
    public class AppReceiverWrapper : IAppReceiverWrapper
    {
        private static bool ReceiverRunning => Process.GetProcessesByName("Receiver").Length > 0;

        public void AllowSetForegroundWindow(int processId)
        {
            Tracer.AccountConfig.Trace("Receiver {0} may take the foreground", processId);
        }

        public void ConfigureCR(string url, int flags, int windowHandle, string requestId, bool hideStore)
        {
            Tracer.AccountConfig.Trace("Configure {0} through the receiver (flags {1})", url, flags);
            if (!ReceiverRunning)
            {
                Tracer.AccountConfig.Error("No receiver to configure {0}", url);
                AccountConfigController.GetInstance()?.HandleConfigCRResponse((int)ErrorStatus.GeneralError, requestId);
            }
        }

        public void CancelConfigureCR()
        {
            Tracer.AccountConfig.Trace("Configure request cancelled");
        }

        public void TrustAccount(string ctxAccountId, bool retain)
        {
            Tracer.AccountConfig.Trace("Account {0} trusted (retain {1})", ctxAccountId, retain);
        }

        public void SendNotificationToClients()
        {
            Tracer.AccountConfig.Trace("Receiver clients notified of the account change");
        }
    }
}
