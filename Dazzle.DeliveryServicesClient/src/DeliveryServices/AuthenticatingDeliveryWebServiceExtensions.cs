using Dazzle.DeliveryServicesClient.DeliveryServices.Authentication;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// SendAndReceiveWithToken as callers that keep the token in a variable of their own call it
    /// (by ref): the variable gets the sign-in's token when there is one and keeps its value
    /// otherwise.
    /// </summary>
    public static class AuthenticatingDeliveryWebServiceExtensions
    {
        public static DSWebResponse SendAndReceiveWithToken(this IAuthenticatingDeliveryWebService service, DSWebRequest request, bool allowCredUi, ref string token)
        {
            DSWebResponse response = service.SendAndReceiveWithToken(request, allowCredUi, out string newToken);
            if (!string.IsNullOrEmpty(newToken))
            {
                token = newToken;
            }

            return response;
        }
    }
}
