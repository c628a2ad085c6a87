using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// An HTTP request handle created on a connection; disposing it destroys the handle.
    /// </summary>
    public interface IAMHttpRequest : IDisposable
    {
    }
}
