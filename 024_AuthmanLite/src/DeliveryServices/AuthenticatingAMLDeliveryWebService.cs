/*
 * Signs each store request with a secondary token from the running AuthmanLite controller, then
 * hands the signed request to an inner sender that does the HTTP work. The send path and the
 * token-only path share FetchSecondaryToken. It serializes the request's URL, method, reference
 * URI, credential-UI flag and headers for the controller, and turns any failure into a CommsError.
 */
using AuthmanLite;
using Dazzle.DeliveryServicesClient.DeliveryServices.Authentication;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Store requests signed in through AuthmanLite: the page gives the secondary token for the
    /// request's URL (getSecondaryTokenForUrl), which is sent as "Authorization: ObrotroAuth token".
    /// </summary>
    public class AuthenticatingAMLDeliveryWebService : IAuthenticatingDeliveryWebService
    {
        private readonly IDeliveryWebService inner;

        public AuthenticatingAMLDeliveryWebService(IDeliveryWebService inner)
        {
            // Without an inner sender, requests go through AuthmanLite's HTTP client with no fixed
            // store, so each request's ReferenceUri chooses the store.
            this.inner = inner ?? new BasicAMLDeliveryWebService();
        }

        public DSWebResponse SendAndReceive(DSWebRequest request)
        {
            return SendAndReceiveWithToken(request, false, out _);
        }

        public DSWebResponse SendAndReceiveWithToken(DSWebRequest request, bool allowCredUi, out string token)
        {
            token = FetchSecondaryToken(request, allowCredUi);
            var signed = new DSWebRequest(request);
            signed.Headers["Authorization"] = "ObrotroAuth " + token;
            var response = inner.SendAndReceive(signed);
            response.Token = token;
            return response;
        }

        /// <summary>Only the token: the request itself is not sent.</summary>
        public DSWebResponse GetSecondaryToken(DSWebRequest request, bool allowCredUi, out string token)
        {
            token = FetchSecondaryToken(request, allowCredUi);
            // The response is an empty 200 for the request's URI; callers read only its Token.
            var response = DSWebResponse.Success(System.Net.HttpStatusCode.OK, new byte[0], null, request.Uri, new System.Net.WebHeaderCollection());
            response.Token = token;
            return response;
        }

        private static string FetchSecondaryToken(DSWebRequest request, bool allowCredUi)
        {
            // A controller that is not running fails with CredentialsFailure.None, unlike a
            // refused token below.
            var controller = AuthmanLiteController.GetInstance()
                ?? throw new CommsError(request.Uri, "AuthmanLite is not running", CredentialsFailure.None);
            var rawParams = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "url", request.Uri.ToString() },
                { "method", request.Method.ToString() },
                { "referenceUri", request.ReferenceUri?.ToString() },
                { "allowCredUi", allowCredUi }
            });
            var headers = JsonConvert.SerializeObject(request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers[k]));
            IAMLResponse response = controller.GetSecondaryToken(rawParams, request.Content ?? string.Empty, headers);
            // An error code fails even if a token came back, and so does a null response or an
            // empty token. Both are reported with CredentialsFailure.CanAuthenticate.
            if (!string.IsNullOrEmpty(response?.ErrorCode) || string.IsNullOrEmpty(response?.Token))
            {
                Tracer.AML.Trace("No secondary token for {0}: {1} {2}", request.Uri, response?.ErrorCode, response?.ErrorMsg);
                throw new CommsError(request.Uri, "No secondary token for " + request.Uri + ": " + response?.ErrorCode, CredentialsFailure.CanAuthenticate);
            }
            // The controller decrypts the token for the request's store. When that yields nothing,
            // the token is used exactly as the controller returned it.
            string plain = controller.DecryptSecondaryToken(request.ReferenceUri?.ToString(), response.Token);
            return string.IsNullOrEmpty(plain) ? response.Token : plain;
        }
    }
}
