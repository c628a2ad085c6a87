/*
 * Keeps a single, lazily created connection to the session recording agent and handles both
 * directions of its pipe. Each incoming message is parsed twice: once to read its MessageId, then
 * again as the matching typed message. A store request is answered using the shared Providers list
 * together with stored store data and auth helpers. ReadyForExit sets an event that
 * WaitForTokenClearedResponse waits on. Every outgoing message goes through Send, which drops it
 * when no pipe client exists yet, so InitConnectionWithSraOverPipe must run before anything is
 * delivered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using AccountConfigLib;
using Dazzle;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using UtilityDotNet;

namespace AccountConfig.SessionRecording
{
    /// <summary>
    /// The program's side of the session recording agent's (SRA) pipe: answers the agent's
    /// GetStoreInformation requests with the store's sign-in details, tells it of logoff, store
    /// removal, exit and reset (Exit), and waits for its ReadyForExit (its tokens are cleared).
    /// </summary>
    public class SessionRecordingIpc
    {
        /// <summary>
        /// Guards creation of the singleton and of pipeClient.
        /// </summary>
        private static readonly object sync = new object();
        private static SessionRecordingIpc instance;

        /// <summary>
        /// Manual-reset, so it stays set after a ReadyForExit until the next
        /// WaitForTokenClearedResponse resets it.
        /// </summary>
        private readonly ManualResetEventSlim readyForExit = new ManualResetEventSlim(false);
        private readonly CWAHelper cwaHelper = new CWAHelper();
        private SessionRecordingPipeClient pipeClient;

        /// <summary>The program's stores, for the agent's store requests.</summary>
        public static IEnumerable<IProvider> Providers { get; set; }

        public static SessionRecordingIpc GetInstance()
        {
            lock (sync)
            {
                // Creates the instance under the lock, so concurrent callers all get the same one.
                return instance ?? (instance = new SessionRecordingIpc());
            }
        }

        public bool InitConnectionWithSraOverPipe()
        {
            lock (sync)
            {
                // The client is created and subscribed only once, so repeated calls reconnect the
                // same client without adding duplicate handlers.
                if (pipeClient == null)
                {
                    pipeClient = new SessionRecordingPipeClient();
                    pipeClient.MessageReceivedEvent += OnMessageReceived;
                }
                return pipeClient.ConnectToPipe();
            }
        }

        /// <summary>
        /// Tells the agent that the program is reset (its tokens must go) and waits up to timeoutMs
        /// for its ReadyForExit; false when it does not answer in time.
        /// </summary>
        public bool WaitForTokenClearedResponse(int timeoutMs)
        {
            // Resetting before sending makes sure a ReadyForExit left over from an earlier wait
            // cannot satisfy this one.
            readyForExit.Reset();
            NotifyActivity(ActivityType.ResetOrUninstall, "The program is reset");
            // Returns false once timeoutMs passes; -1 waits with no limit.
            bool answered = readyForExit.Wait(timeoutMs);
            Tracer.SessionRecording.Trace("Token cleared response from SRA received: {0}", answered);
            return answered;
        }

        /// <summary>Sends the agent an Exit message for the activity.</summary>
        public void NotifyActivity(ActivityType activity, string reason)
        {
            // Each Exit message gets a fresh correlation id; nothing here waits on a reply tied to
            // it.
            Send(new CwaToSraMsg<CwaToSraExitMsg>
            {
                MessageId = CwaToSraMessages.Exit,
                CorrelationId = Guid.NewGuid().ToString(),
                Payload = new CwaToSraExitMsg { ActivityType = activity, Reason = reason }
            });
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                // A null or unrecognised id falls through to the default case, which only traces
                // the message.
                var message = JsonConvert.DeserializeObject<SraToCwaMsg>(e.Message);
                switch (message?.MessageId)
                {
                    case SraToCwaMessages.GetStoreInformation:
                        // Parsed again as a store request to get its correlation id and store URL.
                        var request = JsonConvert.DeserializeObject<SraToCwaStoreInfoMsg>(e.Message);
                        SendStoreInformation(request.CorrelationId, request.StoreUrl);
                        break;
                    case SraToCwaMessages.ReadyForExit:
                        readyForExit.Set();
                        break;
                    default:
                        Tracer.SessionRecording.Trace("Unknown message from SRA: " + e.Message);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches every exception so that a malformed message is only logged and never
                // escapes into the pipe client that raised the event.
                Tracer.SessionRecording.Error(ex, "Message from SRA could not be handled: {0}", e.Message);
            }
        }

        /// <summary>
        /// Answers with the store's details: a cloud store's session recording endpoints, or an
        /// on-prem store's gateway, cookie and reachability; an unknown store gets an empty payload.
        /// </summary>
        private void SendStoreInformation(string correlationId, string storeUrl)
        {
            // Takes a snapshot of the shared list; a null list becomes empty.
            var providers = new ObservableCollection<IProvider>(Providers ?? Enumerable.Empty<IProvider>());
            // The match ignores case and trailing slashes, so "/Store/" and "/store" refer to the
            // same store.
            var provider = providers.FirstOrDefault(p => string.Equals(p.ConfigURL?.TrimEnd('/'), storeUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            // Without a matching store there is no stored info, so the customer id, auth domain
            // and policy URL are sent as null.
            var storeInfo = provider == null ? null : cwaHelper.GetStoreInfoForServiceRecordId(provider.ServiceRecordId);
            var loginInfo = new Shared.LoginInfo
            {
                configUrl = provider?.ConfigURL,
                serviceRecordId = provider?.ServiceRecordId,
                authDomain = storeInfo?.authDomain
            };
            string userName = provider?.GetUserInfo(false)?.DisplayName;
            string transactionId = Guid.NewGuid().ToString();

            // A null provider compares as not true, so unknown stores go to the on-prem branch.
            if (provider?.IsCloudAccount() == true)
            {
                var authInfo = AuthHelper.GetAuthInfoForCloudUsingSraEndpoint(providers, loginInfo, storeInfo, transactionId);
                Send(new CwaToSraMsg<CwaToSraCloudStoreInfoPayload>
                {
                    MessageId = CwaToSraMessages.StoreInformation,
                    CorrelationId = correlationId,
                    StoreUrl = storeUrl,
                    Payload = new CwaToSraCloudStoreInfoPayload
                    {
                        Username = userName,
                        CustomerId = storeInfo?.customerId,
                        StoreType = AccountType.Cloud,
                        SrSecondaryDSAuthToken = authInfo.SecondaryToken,
                        SrCloudEndpoints = authInfo.CustomerEndpoints,
                        ServiceEnabled = authInfo.ServiceEnabled
                    }
                });
            }
            else
            {
                // An unknown store gets a blank AuthInfoOnPrem: null token, gateway and cookie,
                // and the default reachability mode.
                var authInfo = provider == null ? new AuthInfoOnPrem() : AuthHelper.GetAuthInfoForOnPremUsingSraEndpoint(providers, loginInfo, storeInfo, transactionId);
                Send(new CwaToSraMsg<CwaToSraStoreInfoPayload>
                {
                    MessageId = CwaToSraMessages.StoreInformation,
                    CorrelationId = correlationId,
                    StoreUrl = storeUrl,
                    Payload = new CwaToSraStoreInfoPayload
                    {
                        Username = userName,
                        CustomerId = storeInfo?.customerId,
                        StoreType = AccountType.OnPremise,
                        SrSecondaryDSAuthToken = authInfo.SecondaryToken,
                        GatewayUrl = authInfo.GatewayUrl,
                        NgsCookie = authInfo.NgsCookie,
                        ReachabilityMode = authInfo.NetworkType,
                        SrPolicyUrl = storeInfo?.SessionRecordingPolicy
                    }
                });
            }
        }

        private void Send(object message)
        {
            // The field is read under the lock, but the write happens outside it, so a slow pipe
            // write never holds sync.
            SessionRecordingPipeClient client;
            lock (sync)
            {
                client = pipeClient;
            }
            if (client == null)
            {
                Tracer.SessionRecording.Trace("No connection to SRA; message not sent");
                return;
            }
            client.WriteToPipe(JsonConvert.SerializeObject(message));
        }
    }
}
