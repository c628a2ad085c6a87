using System;
using System.Net.Sockets;
using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary.Network
{
    /// <summary>
    /// Tells where the device is as seen from a store: inside the store's network when the
    /// store's own address answers directly (a TCP connection within the timeout), outside it
    /// (reached through the store's gateway) when it does not.
    /// </summary>
    public static class NetworkLocationHandler
    {
        private const int ConnectTimeoutMs = 3000;

        public static NetworkLocation GetNetworkLocation(string storeUrl)
        {
            return GetStoreReachabilityMode(storeUrl) == StoreReachabilityMode.Internal ? NetworkLocation.Internal : NetworkLocation.External;
        }

        /// <summary>
        /// Unknown when storeUrl is not an absolute URL.
        /// </summary>
        public static StoreReachabilityMode GetStoreReachabilityMode(string storeUrl)
        {
            if (!Uri.TryCreate(storeUrl, UriKind.Absolute, out Uri uri))
            {
                return StoreReachabilityMode.Unknown;
            }

            try
            {
                using (var client = new TcpClient())
                {
                    if (client.ConnectAsync(uri.Host, uri.Port).Wait(ConnectTimeoutMs) && client.Connected)
                    {
                        return StoreReachabilityMode.Internal;
                    }
                }
            }
            catch (Exception ex) when (ex is AggregateException || ex is SocketException)
            {
                Tracer.Misc.Trace("Store {0} not reached directly: {1}", storeUrl, ex.GetBaseException().Message);
            }

            return StoreReachabilityMode.External;
        }
    }
}
