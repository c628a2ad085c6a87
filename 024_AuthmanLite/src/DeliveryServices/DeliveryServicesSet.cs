using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Authentication;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The store calls made through one signed-in web service: a request sent with its secondary
    /// token, or only the token for a request.
    /// </summary>
    public class DeliveryServicesSet
    {
        private readonly IAuthenticatingDeliveryWebService webService;

        public DeliveryServicesSet(IAuthenticatingDeliveryWebService webService)
        {
            this.webService = webService;
        }

        public DSWebResponse SendReceiveWithToken(DSWebRequest request, bool allowCredUi, out string token)
        {
            return webService.SendAndReceiveWithToken(request, allowCredUi, out token);
        }

        /// <summary>The token for the request; AuthmanLite gives it without sending the request.</summary>
        public DSWebResponse GetSecondaryToken(DSWebRequest request, bool allowCredUi, out string token)
        {
            if (webService is AuthenticatingAMLDeliveryWebService aml)
            {
                return aml.GetSecondaryToken(request, allowCredUi, out token);
            }
            return webService.SendAndReceiveWithToken(request, allowCredUi, out token);
        }
    }
}
