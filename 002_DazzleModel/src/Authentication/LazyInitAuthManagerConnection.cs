/*
 * Defers building the real Auth Manager connection until a method first needs it, and tears it
 * down when a usage count drops back to zero. Each forwarding method takes the lock, calls
 * EnsureConnection and passes the call to the inner connection. StatusChanged events from the
 * inner connection are re-raised with this object as sender. IncreaseUsage and DecreaseUsage
 * adjust the count, and Dispose calls DecreaseUsage. Disposing at zero clears the field, so a
 * later call builds a fresh connection through the same factory.
 */
using Obrotro.DeliveryServices.Clients.AuthManager;
using System;

namespace Dazzle.Model.Authentication
{
    /// <summary>
    /// AuthManager is a very expensive thing to construct and destroy (connection between
    /// StoreF and Auth Manager process) but it may likewise be unused in a lot of
    /// scenarios (when users never click VPN connect).
    /// 
    /// This wrapper tries to do the right thing.  *Always* hand out one of these, as opposed to a
    /// real connection.  The real connection is only created on first use.
    /// </summary>
    public class LazyInitAuthManagerConnection : IAuthManagerConnection, IDisposable
    {
        /// <summary>
        /// Called once per build, and again after a teardown at zero usage.
        /// </summary>
        private readonly Func<IAuthManagerConnection> _internalCtor;

        private IAuthManagerConnection _internal;

        /// <summary>
        /// Shared counter that gives each instance a sequence number in creation order.
        /// </summary>
        private static int _id;

        private readonly object lockObject = new object();

        private int id = LazyInitAuthManagerConnection._id++;

        /// <summary>
        /// The inner connection is disposed only when this count is decremented to exactly zero.
        /// For example, two IncreaseUsage calls followed by two Dispose calls dispose it on the
        /// second Dispose.
        /// </summary>
        private int Usage;

        public LazyInitAuthManagerConnection(Func<IAuthManagerConnection> internalCtor)
        {
            _internalCtor = internalCtor;
        }

        /// <summary>
        /// Double-checked: the unlocked test skips the lock once the connection is built, and the
        /// locked re-test stops two threads from each creating one. Every caller already holds the
        /// re-entrant lock, so the inner lock simply nests.
        /// </summary>
        private void EnsureConnection()
        {
            if (_internal == null)
            {
                lock (lockObject)
                {
                    if (_internal == null)
                    {
                        _internal = _internalCtor();
                        _internal.StatusChanged += OnInternalStatusChanged;
                    }
                }
            }
        }

        public event UIStatusChangeDelegate StatusChanged;

        public void IncreaseUsage()
        {
            lock (lockObject)
            {
                Usage++;
            }
        }

        public void DecreaseUsage()
        {
            lock (lockObject)
            {
                Usage--;
                try
                {
                    // Only disposes a connection that was actually built; an unused wrapper
                    // reaching zero does nothing here.
                    if ((Usage == 0) && (_internal != null))
                    {
                        _internal.StatusChanged -= OnInternalStatusChanged;
                        _internal.Dispose();
                        // Clearing the field makes EnsureConnection rebuild on the next call
                        // instead of reusing a disposed connection.
                        _internal = null;
                    }
                }
                catch(Exception e)
                {
                    // Errors from unhooking or disposing are logged and swallowed so Dispose does
                    // not throw; if the inner Dispose threw, _internal is left set.
                    Dazzle.Logger.Tracer.AuthMan.Error("LazyInitAuthManagerConnection,exception in DecreaseUsage = {0}", e);
                }
            }
        }

        private void OnInternalStatusChanged(object sender, UIStatusEventArgs eventargs)
        {
            // The local copy guards against the handler list changing between the null check and
            // the invocation.
            var statusChanged = StatusChanged;
            if (statusChanged != null)
            {
                statusChanged(this, eventargs);
            }
        }

        public void ClearAllCredentials()
        {
            lock (lockObject)
            {
                EnsureConnection();
                // The lock is held across the inner call, so calls on one wrapper run one at a
                // time and cannot overlap with DecreaseUsage disposing the connection.
                _internal.ClearAllCredentials();
            }
        }

        public IAuthRequestContext CreateRequestContext(string url, string displayName, AuthenticationFlags authenticationFlags)
        {
            lock (lockObject)
            {
                EnsureConnection();
                return _internal.CreateRequestContext(url, displayName, authenticationFlags);
            }
        }

        public void LogOff()
        {
            lock (lockObject)
            {
                EnsureConnection();
                _internal.LogOff();
            }
        }

        public void LogOffAuthService(string authTokenServiceUrl)
        {
            lock (lockObject)
            {
                EnsureConnection();
                _internal.LogOffAuthService(authTokenServiceUrl);
            }
        }

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            lock (lockObject)
            {
                EnsureConnection();
                return _internal.IsLoggedOnToAuthService(authTokenServiceUrl);
            }
        }

        public AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags, string optionalReferenceUrl, ref string outTrampolineUrl)
        {
            lock (lockObject)
            {
                EnsureConnection();
                return _internal.GenerateTrampolineUrl(serviceUrl, authenticationFlags, optionalReferenceUrl, ref outTrampolineUrl);
            }
        }

        /// <summary>
        /// Releases one usage rather than disposing outright, so the connection survives while
        /// other users remain.
        /// </summary>
        public void Dispose()
        {
            DecreaseUsage();
        }

        public void CancelAllCalls()
        {
            lock (lockObject)
            {
                EnsureConnection();
                _internal.CancelAllCalls();
            }
        }

        public IAMHttpRequest CreateAMHttpRequest()
        {
            lock (lockObject)
            {
                EnsureConnection();
                return _internal.CreateAMHttpRequest();
            }
        }

        public void SetClientWindow(IntPtr windowHandle)
        {
            lock (lockObject)
            {
                EnsureConnection();
                _internal.SetClientWindow(windowHandle);
            }
        }

        public void GetSessionCookie(string url, ref string sessionCookie)
        {
            lock (lockObject)
            {
                EnsureConnection();
                _internal.GetSessionCookie(url, ref sessionCookie);
            }
        }

        public System.Collections.Generic.List<Dazzle.BaseClassLibrary.Net.Cookie> GetCookiesForDomain(string domain)
        {
            lock (lockObject)
            {
                EnsureConnection();
                return _internal.GetCookiesForDomain(domain);
            }
        }


        public void AddCookies(System.Collections.Generic.List<Dazzle.BaseClassLibrary.Net.Cookie> cookies)
        {
            lock (lockObject)
            {
                EnsureConnection();
                _internal.AddCookies(cookies);
            }
        }

        public AuthenticationResult GetTranslatedUrl(string serviceUrl, AuthenticationFlags authenticationFlags, out string outTranslatedUrl)
        {
            lock (lockObject)
            {
                EnsureConnection();
                return _internal.GetTranslatedUrl(serviceUrl, authenticationFlags, out outTranslatedUrl);
            }
        }
    }
}
