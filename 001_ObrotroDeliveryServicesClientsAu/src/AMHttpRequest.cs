/*
 * Owns one native HTTP request handle from a connection and destroys it on the first Dispose; a
 * zero handle means it is already destroyed.
 */
namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    internal sealed class AMHttpRequest : IAMHttpRequest
    {
        private uint handle;

        internal AMHttpRequest(uint handle)
        {
            this.handle = handle;
        }

        public void Dispose()
        {
            if (handle != 0)
            {
                ObrotroAuthManagerSDK.ObrotroAuthManager_DestroyAMHttpRequest(handle);
                handle = 0;
            }
        }
    }
}
