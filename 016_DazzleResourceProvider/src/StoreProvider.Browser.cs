using System;
using System.Linq;
using Dazzle.DeliveryServicesClient;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// What the Enterprise Browser asks of a store: its properties and service addresses (values
    /// of the store's key), the secondary token its sign-in gives for a URL, and its NGS cookie.
    /// </summary>
    public partial class StoreProvider
    {
        public override string GetProperty(string name)
        {
            return Get(name) ?? string.Empty;
        }

        public override Uri GetSecureBrowserPolicyUrl()
        {
            string url = Get("secureBrowserPolicyUrl");
            return string.IsNullOrEmpty(url) ? null : new Uri(url);
        }

        public override string GetTokenServiceUrl()
        {
            return Get("tokenServiceUrl") ?? string.Empty;
        }

        public override string GetTrampolineEndpointUrl()
        {
            return Get("trampolineUrl") ?? string.Empty;
        }

        public override string GetTokenValidationUrl(bool allowCredUi)
        {
            return Get("tokenValidationUrl") ?? string.Empty;
        }

        /// <summary>
        /// The token the store's sign-in gives for uri (its Authorization header); unchanged when
        /// the sign-in gives none.
        /// </summary>
        public override void GetDSAuthSecondaryToken(Uri uri, ref string secondaryDSAuthToken, bool allowCredUi = true)
        {
            AuthenticationFlags flags = allowCredUi ? AuthenticationFlags.AllowCredentialUI : AuthenticationFlags.Silent;
            using (IAuthRequestContext context = AuthManager.CreateConnection().CreateRequestContext(uri.ToString(), "Dazzle", flags))
            {
                context.SetReferenceUrl(ConfigURL);
                if (context.Prepare() != AuthenticationResult.Succeeded)
                {
                    TraceModule.Trace("No secondary token of {0} for {1}", ID, uri);
                    return;
                }

                string token = (context.GetHeaders() ?? new string[0])
                    .Where(h => h.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                    .Select(h => h.Substring("Authorization:".Length).Trim())
                    .FirstOrDefault();
                secondaryDSAuthToken = token ?? secondaryDSAuthToken;
            }
        }

        /// <summary>
        /// The NGS cookie ("name=value") that the NGS endpoint sets for the signed-in user; empty
        /// when it sets none.
        /// </summary>
        public override string GetNgsCookieFromEndPoints(bool allowCredUi, string ngsEndPointUrl, bool isSilentLogin, string storeUrl)
        {
            var web = new AuthenticatingAuthManDeliveryWebService(AuthManager.CreateConnection(), new BasicAuthManDeliveryWebService()) { AllowCredUi = allowCredUi && !isSilentLogin };
            DSWebResponse response = web.SendAndReceive(new DSWebRequest(new Uri(ngsEndPointUrl)) { ReferenceUri = string.IsNullOrEmpty(storeUrl) ? null : new Uri(storeUrl) });
            string setCookie = response.Headers?["Set-Cookie"];
            return string.IsNullOrEmpty(setCookie) ? string.Empty : setCookie.Split(';')[0].Trim();
        }
    }
}
