using Dazzle.Model.Authentication;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The process's connection to AuthManager: created on first use, re-created by
    /// AutoReconnectingAuthManagerConnection when the service goes away.
    /// </summary>
    public static class AuthManager
    {
        private static readonly object createLock = new object();
        private static IAuthManagerConnection connection;

        public static IAuthManagerConnection CreateConnection()
        {
            lock (createLock)
            {
                if (connection == null)
                {
                    connection = new LazyInitAuthManagerConnection(() => new AutoReconnectingAuthManagerConnection());
                }

                return connection;
            }
        }
    }
}
