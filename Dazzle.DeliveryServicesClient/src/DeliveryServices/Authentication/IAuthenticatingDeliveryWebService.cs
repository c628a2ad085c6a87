using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Authentication
{
    /// <summary>
    /// Sends a request signed in to its store, and gives back the token the sign-in used.
    /// </summary>
    public interface IAuthenticatingDeliveryWebService : IDeliveryWebService
    {
        DSWebResponse SendAndReceiveWithToken(DSWebRequest request, bool allowCredUi, out string token);
    }
}
