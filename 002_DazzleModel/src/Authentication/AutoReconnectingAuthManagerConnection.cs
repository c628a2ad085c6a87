/*
 * Wraps an Auth Manager connection so that a call failing with an IPC_CALL_FAILED
 * ConnectionException is retried once on a newly built connection. Each public call first runs
 * against the current connection. On that error it takes the lock, disposes and detaches the old
 * connection, builds a new one through the stored factory and repeats the call on it; any other
 * ConnectionException is rethrown. The default factory reads retry settings from the registry and
 * keeps asking ConnectionManager for a connection until it gets one or runs out of attempts.
 * StatusChanged events of whichever connection is current are re-raised with this wrapper as
 * sender, and the field is only swapped under one lock object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Logger;
using Microsoft.Win32;

namespace Dazzle.Model.Authentication
{
    /// <summary>
    /// AuthManager connections error when the Auth Manager connection process is killed - either because he shuts down or due to a logoff.
    /// Once the Auth Manager connection has been destroyed, subsequent calls to Auth Manager are doomed to fail. i.e. neither Auth Manager 
    /// nor his connection manager is intelligent enough to spawn a new Auth Manager connection process.
    /// This decorator implements auto-recovery by creating a new AM connection when it dies.
    /// When a Authmanager Connection is destroyed, you have to destroy your wrapper by calling the Dispose method on it.
    /// </summary>
    public sealed class AutoReconnectingAuthManagerConnection : IAuthManagerConnection, IDisposable
    {
        /// <summary>
        /// Swapped only under lockObject by CreateNewConnection and DestroyConnection; it is null
        /// between those two calls, which is why readers go through the Connection property.
        /// </summary>
        private IAuthManagerConnection currentConnection;
        /// <summary>
        /// Used both at construction and for each rebuild, so a rebuilt connection is set up the
        /// same way as the first one.
        /// </summary>
        private readonly Func<IAuthManagerConnection> createConnection;
        /// <summary>
        /// Monitor locks are re-entrant, so the nested lock statements in DestroyConnection and
        /// CreateNewConnection do not deadlock when a retry that already holds this lock calls
        /// them.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// The connection, read under the lock, so that a call waits for a rebuild in progress
        /// instead of reading the field while it is null.
        /// </summary>
        private IAuthManagerConnection Connection
        {
            get
            {
                lock (lockObject)
                {
                    return currentConnection;
                }
            }
        }

        /// <summary>
        /// Uses the registry-driven factory below, so construction can block for as long as that
        /// factory keeps retrying.
        /// </summary>
        public AutoReconnectingAuthManagerConnection()
            : this(CreateTracedAuthManagerConnection)
        {
        }

        /// <summary>
        /// The first connection is built right away, so any exception or delay from the factory
        /// surfaces in the constructor.
        /// </summary>
        public AutoReconnectingAuthManagerConnection(Func<IAuthManagerConnection> createConnection)
        {
            this.createConnection = createConnection;
            CreateNewConnection();
        }

        private void CreateNewConnection()
        {
            lock (lockObject)
            {
                // Unhooks the previous connection's event so a replaced connection can no longer
                // raise StatusChanged through this wrapper.
                if (currentConnection != null)
                {
                    currentConnection.StatusChanged -= OnStatusChanged;
                }
                // The result is used without a null check; the default factory returns
                // TracedAuthManagerConnection.Null rather than null when every attempt fails.
                currentConnection = createConnection();
                currentConnection.StatusChanged += OnStatusChanged;
            }
        }

        private void OnStatusChanged(object sender, UIStatusEventArgs eventargs)
        {
            // The delegate is copied to a local so a handler removed on another thread between the
            // check and the call cannot cause a null invocation. The sender becomes this wrapper,
            // so subscribers never see the inner connection.
            var statusChanged = StatusChanged;
            if (statusChanged != null)
            {
                statusChanged(this, eventargs);
            }
        }

        /// <summary>
        /// Tries to open an Auth Manager connection, retrying with a fixed delay, and falls back to
        /// a null connection object instead of throwing.
        /// </summary>
        private static IAuthManagerConnection CreateTracedAuthManagerConnection()
        {
            string retryValue = null;
            string retryDelayValue = null;
            // These defaults apply when the key or value is absent. Twenty-four retries at 15
            // seconds means 25 attempts and up to 24 sleeps, about six minutes of waiting in
            // total.
            uint retryCount = 24;
            uint retryDelaySeconds = 15;
            try
            {
                using (RegistryKey readAMConnectionRetries = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Dazzle", false))
                {
                    if (readAMConnectionRetries != null)
                    {
                        // Values are read as strings and parsed. A non-string value or unparsable
                        // text throws; the catch below logs it and keeps whatever was already set.
                        retryValue = (string)readAMConnectionRetries.GetValue("AuthManagerCreateConnectionRetries", null);
                        if (retryValue != null)
                        {
                            retryCount = UInt32.Parse(retryValue);
                        }
                        // With zero retries only one attempt is made and no delay is ever needed,
                        // so the delay value is not read.
                        if (retryCount != 0)
                        {
                            retryDelayValue = (string)readAMConnectionRetries.GetValue("AuthManagerCreateConnectionRetryDelaySeconds", null);
                            if (retryDelayValue != null)
                            {
                                retryDelaySeconds = UInt32.Parse(retryDelayValue);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.AuthMan.Error(e, "ERROR.  Accessing AuthManagerCreateConnectionRetries registry key.");
            }

            Tracer.AuthMan.Trace("AuthManager retries: {0}. Seconds delay between retries: {1}.", retryCount.ToString(), retryDelaySeconds.ToString());
            Tracer.AuthMan.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityAddAccount + " Trying to connect AuthManager");
            // Makes retryCount + 1 attempts: the first try plus each retry. For example, a
            // registry value of 2 gives attempts 0, 1 and 2.
            for (uint i = 0; i < (retryCount + 1); i++)
            {
                try
                {
                    // The id is the process name and process id joined by a hyphen.
                    var connectionId = MakeIDBasedOnProcess();
                    Tracer.AuthMan.Trace("Creating AuthManager connection.  Attempt {0}.", i.ToString());
                    var connection = ConnectionManager.CreateConnection(connectionId);
                    Tracer.AuthMan.Trace(TraceKind.Positive, "Successfully Created AuthManager connection");
                    Tracer.AuthMan.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityAddAccount + " Successfully Created AuthManager connection");
                    // The raw connection is wrapped in TracedAuthManagerConnection, and the first
                    // success ends the loop.
                    return new TracedAuthManagerConnection(connection);
                }
                catch (Exception e)
                {
                    Tracer.AuthMan.Error(e, @"The Auth Manager SDK {0} class threw an exception and did not provide a connection.", typeof(ConnectionManager));
                    Tracer.AuthMan.AOLogUserActivityError( Config.SupportabilityPrefix + Config.SupportabilityAddAccount +" Auth error. Exception - {0}", e.Message);
                }

                // There is no sleep after the last attempt, so a failed run returns without
                // waiting again.
                if (i < retryCount)
                {
                    Thread.Sleep((int)retryDelaySeconds * 1000);
                }
            }

            Tracer.AuthMan.Error(@"The Auth Manager SDK {0} class failed to return a connection. Possibly Auth Manager is not installed.", typeof(ConnectionManager));
            // Returned instead of throwing, so this wrapper can still be constructed when no
            // connection could be made; later calls then go to this object.
            return TracedAuthManagerConnection.Null;
        }

        private static string MakeIDBasedOnProcess()
        {
            var myProcess = Process.GetCurrentProcess();
            return myProcess.ProcessName + "-" + myProcess.Id;
        }

        public event UIStatusChangeDelegate StatusChanged;

        /// <summary>
        /// Disposes the current connection under the lock and logs and swallows any exception; the
        /// event hookup and the field are left as they are.
        /// </summary>
        public void Dispose()
        {
            lock (lockObject)
            {
                try
                {
                    if (currentConnection != null)
                    {
                        currentConnection.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Tracer.AuthMan.UninterestingError(e, "Dispose failed (ignore)");
                }
            }
        }

        public void ClearAllCredentials()
        {
            // Void calls go straight through the shared helper; methods with results assign a
            // captured local from inside the lambda.
            WithNewConnectionAndRetryOnIpcException(connection => connection.ClearAllCredentials());
        }

        public IAuthRequestContext CreateRequestContext(string url, string displayName, AuthenticationFlags authenticationFlags)
        {
            IAuthRequestContext newContext = null;
            // The lambda assigns the captured local, which is how the helper, which returns
            // nothing, hands back the result from whichever attempt succeeded.
            WithNewConnectionAndRetryOnIpcException(connection => newContext = connection.CreateRequestContext(url, displayName, authenticationFlags));
            return newContext;
        }

        public void LogOff()
        {
            WithNewConnectionAndRetryOnIpcException(connection => connection.LogOff());
        }

        public void LogOffAuthService(string authTokenServiceUrl)
        {
            WithNewConnectionAndRetryOnIpcException(connection => connection.LogOffAuthService(authTokenServiceUrl));
        }

        /// <summary>
        /// Written out instead of using the helper, with the same rule: only IPC_CALL_FAILED
        /// triggers a rebuild, and the retried call's bool is captured into retVal.
        /// </summary>
        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            bool retVal = false;
            try
            {
                retVal = Connection.IsLoggedOnToAuthService(authTokenServiceUrl);
            }
            catch (ConnectionException e)
            {
                if (e.ReasonForFailure == AuthManagerError.IPC_CALL_FAILED)
                {
                    ReplaceConnectionAndRetry(connection => retVal = connection.IsLoggedOnToAuthService(authTokenServiceUrl));
                }
                else
                {
                    throw;
                }
            }

            return retVal;
        }

        public AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags, string optionalReferenceUrl, ref string outTrampolineUrl)
        {
            // The rebuild is inlined rather than done through ReplaceConnectionAndRetry because a
            // ref parameter cannot be captured by a lambda.
            AuthenticationResult retVal = 0;
            try
            {
                retVal = Connection.GenerateTrampolineUrl(serviceUrl, authenticationFlags, optionalReferenceUrl, ref outTrampolineUrl);
            }
            catch (ConnectionException e)
            {
                if (e.ReasonForFailure == AuthManagerError.IPC_CALL_FAILED)
                {
                    using (Tracer.AuthMan.Block("Attempting to replace connection and retry"))
                    {
                        // Destroy, create and retry all happen under one lock, so no other caller
                        // reads the field while it is null or uses the new connection before this
                        // retry has run.
                        lock (lockObject)
                        {
                            DestroyConnection();
                            CreateNewConnection();
                            retVal = currentConnection.GenerateTrampolineUrl(serviceUrl, authenticationFlags, optionalReferenceUrl, ref outTrampolineUrl);
                        }
                    }
                }
                else
                {
                    throw;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Take the action you were trying to accomplish, but wrap it in such a way that
        /// if the AM connection process was gone, it will be respawned automatically.
        /// </summary>
        private void WithNewConnectionAndRetryOnIpcException(Action<IAuthManagerConnection> action)
        {
            try
            {
                // The first attempt runs outside the lock (only the connection is read under
                // it); the rebuild and retry are serialized.
                action(Connection);
            }
            catch (ConnectionException e)
            {
                // Only an IPC failure leads to a rebuild; other Auth Manager errors are rethrown
                // unchanged. The retry is made once, and if it fails too, that exception reaches
                // the caller.
                if (e.ReasonForFailure == AuthManagerError.IPC_CALL_FAILED)
                {
                    ReplaceConnectionAndRetry(action);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Several threads that failed on the same dead connection each rebuild in turn here,
        /// because nothing checks whether another thread has already replaced it.
        /// </summary>
        private void ReplaceConnectionAndRetry(Action<IAuthManagerConnection> action)
        {
            using (Tracer.AuthMan.Block("Attempting to replace connection and retry"))
            {
                lock (lockObject)
                {
                    DestroyConnection();
                    CreateNewConnection();
                    action(currentConnection);
                }
            }
        }

        private void DestroyConnection()
        {
            lock (lockObject)
            {
                try
                {
                    // Only ConnectionException is caught here, so any other exception from Dispose
                    // skips the unhooking and nulling below and propagates out of the retry.
                    currentConnection.Dispose();
                }
                catch (ConnectionException e)
                {
                    Tracer.AuthMan.Error(e, "AuthManager connection dispose failed");
                }
                if (currentConnection != null)
                {
                    currentConnection.StatusChanged -= OnStatusChanged;
                    currentConnection = null;
                }
            }
        }

        public void CancelAllCalls()
        {
            WithNewConnectionAndRetryOnIpcException(connection => connection.CancelAllCalls());
        }

        /// <summary>
        /// A no-op action is passed only to force the rebuild. The new connection is then called
        /// through the property, after the lock has been released.
        /// </summary>
        public IAMHttpRequest CreateAMHttpRequest()
        {
            try
            {
                return Connection.CreateAMHttpRequest();
            }
            catch (ConnectionException e)
            {
                if (e.ReasonForFailure == AuthManagerError.IPC_CALL_FAILED)
                {
                    ReplaceConnectionAndRetry(_ => { });
                    return Connection.CreateAMHttpRequest();
                }
                throw;
            }
        }

        public void SetClientWindow(IntPtr windowHandle)
        {
            WithNewConnectionAndRetryOnIpcException(connection => connection.SetClientWindow(windowHandle));
        }

        public void GetSessionCookie(string url, ref string sessionCookie)
        {
            try
            {
                // As with GenerateTrampolineUrl, the ref parameter rules out the lambda helper, so
                // the rebuild is inlined.
                Connection.GetSessionCookie(url, ref sessionCookie);
            }
            catch (ConnectionException e)
            {
                if (e.ReasonForFailure == AuthManagerError.IPC_CALL_FAILED)
                {
                    using (Tracer.AuthMan.Block("Attempting to replace connection and retry"))
                    {
                        lock (lockObject)
                        {
                            DestroyConnection();
                            CreateNewConnection();
                            currentConnection.GetSessionCookie(url, ref sessionCookie);
                        }
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        public List<Cookie> GetCookiesForDomain(string domain)
        {
            // Starts as an empty list, but a successful call replaces it with whatever list the
            // connection returns.
            List<Cookie> cookies = new List<Cookie>();
            try
            {
                cookies = Connection.GetCookiesForDomain(domain);
            }
            catch (ConnectionException e)
            {
                if (e.ReasonForFailure == AuthManagerError.IPC_CALL_FAILED)
                {
                    ReplaceConnectionAndRetry(connection => cookies = connection.GetCookiesForDomain(domain));
                }
                else
                {
                    throw;
                }
            }
            return cookies;
        }

        public void AddCookies(System.Collections.Generic.List<Cookie> cookies)
        {
            try
            {
                Connection.AddCookies(cookies);
            }
            catch (ConnectionException e)
            {
                if (e.ReasonForFailure == AuthManagerError.IPC_CALL_FAILED)
                {
                    ReplaceConnectionAndRetry(connection => connection.AddCookies(cookies));
                }
                else
                {
                    throw;
                }
            }
        }

        public AuthenticationResult GetTranslatedUrl(string serviceUrl, AuthenticationFlags authenticationFlags, out string outTranslatedUrl)
        {
            AuthenticationResult retVal = 0;
            try
            {
                // An out parameter cannot be captured in a lambda either, hence the inlined
                // rebuild. The out value is assigned on every path that returns, because the catch
                // either retries or rethrows.
                retVal = Connection.GetTranslatedUrl(serviceUrl, authenticationFlags, out outTranslatedUrl);
            }
            catch (ConnectionException e)
            {
                if (e.ReasonForFailure == AuthManagerError.IPC_CALL_FAILED)
                {
                    using (Tracer.AuthMan.Block("Attempting to replace connection and retry"))
                    {
                        lock (lockObject)
                        {
                            DestroyConnection();
                            CreateNewConnection();
                            retVal = currentConnection.GetTranslatedUrl(serviceUrl, authenticationFlags, out outTranslatedUrl);
                        }
                    }
                }
                else
                {
                    throw;
                }
            }
            return retVal;
        }
    }
}
