/*
 * Creates connections, running the native API's one-time initialisation first under a lock so that
 * concurrent first callers initialise it once. A failed initialisation throws and leaves the flag
 * unset, so the next call tries again.
 */
namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// Initialises the AuthManager API once per process and opens named connections.
    /// </summary>
    public static class ConnectionManager
    {
        private static readonly object initLock = new object();
        private static bool initialized;

        public static Connection CreateConnection(string connectionName)
        {
            lock (initLock)
            {
                if (!initialized)
                {
                    ConnectionException.Check(ObrotroAuthManagerSDK.ObrotroAuthManager_Initialize(), "Initialize");
                    initialized = true;
                }
            }

            return new Connection(connectionName);
        }
    }
}
