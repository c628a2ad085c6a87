using System;
using System.IO;
using System.IO.Pipes;
using Dazzle.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AccountConfig
{
    /// <summary>
    /// The receiver (the session client's own store configuration), a separate program, as the
    /// legacy account flow drives it. Its message window is "ReceiverMessageWindow" (window messages
    /// reach it on Windows only); the calls go through a named pipe of that name, which Mono has too.
    /// Each call is one JSON line ({"command": the method's name, its arguments}) answered by one JSON
    /// line ({"status", and for a configure request the "accounts" it found, "id:name:description;..."}).
    /// When no receiver answers (5 s), a configure request is answered as failed.
    /// </summary>
    public class AppReceiverWrapper : IAppReceiverWrapper
    {
        public const string PipeName = "ReceiverMessageWindow";

        public void AllowSetForegroundWindow(int processId)
        {
            Tracer.AccountConfig.Trace("Receiver {0} may take the foreground", processId);
        }

        public void ConfigureCR(string url, int flags, int windowHandle, string requestId, bool hideStore)
        {
            Tracer.AccountConfig.Trace("Configure {0} through the receiver (flags {1})", url, flags);
            JObject reply = Send(new { command = nameof(ConfigureCR), url, flags, requestId, hideStore });
            var controller = AccountConfigController.GetInstance();
            if (reply?["accounts"] != null)
            {
                controller?.ProcessAccountInfoFromReceiver((string)reply["accounts"]);
            }
            controller?.HandleConfigCRResponse((int?)reply?["status"] ?? (int)ErrorStatus.GeneralError, requestId);
        }

        public void CancelConfigureCR()
        {
            Send(new { command = nameof(CancelConfigureCR) });
        }

        public void TrustAccount(string ctxAccountId, bool retain)
        {
            Send(new { command = nameof(TrustAccount), ctxAccountId, retain });
        }

        public void SendNotificationToClients()
        {
            Send(new { command = nameof(SendNotificationToClients) });
        }

        /// <summary>The receiver's answer to one request, or null when no receiver answers.</summary>
        private static JObject Send(object request)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    pipe.Connect(5000);
                    new StreamWriter(pipe) { AutoFlush = true }.WriteLine(JsonConvert.SerializeObject(request));
                    string reply = new StreamReader(pipe).ReadLine();
                    Tracer.AccountConfig.Trace("Receiver answered {0}", reply);
                    return reply == null ? null : JObject.Parse(reply);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is JsonException)
            {
                Tracer.AccountConfig.Error("No receiver answered: {0}", ex.Message);
                return null;
            }
        }
    }
}
