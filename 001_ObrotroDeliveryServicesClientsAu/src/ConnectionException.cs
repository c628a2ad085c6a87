using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// Thrown when an ObrotroAuthManagerApi.dll call returns a non-zero result.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(ConnectionResult result, string message)
            : this((AuthManagerError)result, message)
        {
        }

        public ConnectionException(AuthManagerError reason, string message)
            : base(message ?? ("AuthManager call failed: " + reason))
        {
            ReasonForFailure = reason;
        }

        public AuthManagerError ReasonForFailure { get; }

        /// <summary>
        /// Throws for any result other than SUCCESS.
        /// </summary>
        internal static void Check(uint result, string call)
        {
            if (result != (uint)AuthManagerError.SUCCESS)
            {
                throw new ConnectionException((AuthManagerError)result, call + " failed: " + (AuthManagerError)result);
            }
        }
    }
}
