/*
 * Wraps an inner IDeliveryWebService with AuthManager sign-in. SendAndReceive forwards to
 * SendAndReceiveWithToken using the AllowCredUi setting, and that method turns a
 * ConnectionException from the connection into a CommsError. SignAndSend holds one request context
 * for the whole call and disposes it on return or throw. It makes at most two signed sends, each
 * on a fresh copy of the request, so sign-in headers never pile up.
 */
using System;
using System.Linq;
using System.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices.Authentication;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Signs each request in through AuthManager: a request context for the URL is prepared, its
    /// headers go on the request, and the response is reported back to it. When the server still
    /// answers 401, the context is prepared once more and the request sent again. When AuthManager
    /// itself fails, the request fails as a CommsError with AuthenticationServerUnreachable.
    /// </summary>
    public class AuthenticatingAuthManDeliveryWebService : IAuthenticatingDeliveryWebService
    {
        private readonly IAuthManagerConnection connection;
        private readonly IDeliveryWebService inner;

        public AuthenticatingAuthManDeliveryWebService(IAuthManagerConnection connection, IDeliveryWebService inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        public bool AllowCredUi { get; set; }

        public DSWebResponse SendAndReceive(DSWebRequest request)
        {
            // The token is discarded here, but the caller still gets it through response.Token.
            return SendAndReceiveWithToken(request, AllowCredUi, out string token);
        }

        public DSWebResponse SendAndReceiveWithToken(DSWebRequest request, bool allowCredUi, out string token)
        {
            try
            {
                return SignAndSend(request, allowCredUi, out token);
            }
            catch (ConnectionException e)
            {
                // Only ConnectionException is translated; a CommsError from a failed sign-in or
                // from the inner service passes through unchanged.
                throw new CommsError(request.Uri, "AuthManager failed for " + request.Uri + ": " + e.Message, CredentialsFailure.AuthenticationServerUnreachable, e);
            }
        }

        private DSWebResponse SignAndSend(DSWebRequest request, bool allowCredUi, out string token)
        {
            AuthenticationFlags flags = allowCredUi ? AuthenticationFlags.AllowCredentialUI : AuthenticationFlags.Silent;
            using (IAuthRequestContext context = connection.CreateRequestContext(request.Uri.ToString(), "Dazzle", flags))
            {
                if (request.ReferenceUri != null)
                {
                    // Links the request to its store's sign-in; StoreService sets this to the
                    // store's base URL on every request it sends.
                    context.SetReferenceUrl(request.ReferenceUri.ToString());
                }

                DSWebResponse response = null;
                token = null;
                // Example: a 401 then a 200 returns the 200. Two 401s end the loop and return the
                // second 401 response, together with its token.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    AuthenticationResult result = context.Prepare();
                    if (result != AuthenticationResult.Succeeded)
                    {
                        // A Prepare that fails aborts at once, even on the retry. Cancelled maps
                        // to CredentialsFailure.Cancelled; every other result maps to
                        // CanAuthenticate.
                        throw new CommsError(request.Uri, "Sign-in to " + request.Uri + " failed: " + result,
                            result == AuthenticationResult.Cancelled ? CredentialsFailure.Cancelled : CredentialsFailure.CanAuthenticate);
                    }

                    // Signing a copy leaves the caller's request without AuthManager headers, so
                    // the second attempt starts again from the original headers.
                    var signed = new DSWebRequest(request);
                    // Each header is a whole "Name: value" line and is added as such.
                    string[] headers = context.GetHeaders() ?? new string[0];
                    foreach (string header in headers)
                    {
                        signed.Headers.Add(header);
                    }

                    // The token is the text after the colon of the first Authorization header,
                    // trimmed. Example: "Authorization: Bearer abc" gives "Bearer abc". With no
                    // such header the token is null.
                    token = headers.Where(h => h.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                                   .Select(h => h.Substring("Authorization:".Length).Trim()).FirstOrDefault();
                    try
                    {
                        response = inner.SendAndReceive(signed);
                    }
                    catch (CommsError)
                    {
                        // AuthManager is told about the connection failure before the CommsError
                        // goes on to the caller; the using block still disposes the context.
                        context.ReportHttpFailure(HttpFailureReason.ConnectionFailed);
                        throw;
                    }

                    // Every response, including a 401, is reported with its status and headers.
                    // Unlike GetAllHeaders, a repeated header becomes one line here, with its
                    // values joined by commas.
                    context.ReportHttpResponse((uint)response.Status, response.Headers.AllKeys.Select(k => k + ": " + response.Headers[k]));
                    if (response.Status != HttpStatusCode.Unauthorized)
                    {
                        break;
                    }

                    Tracer.DServices.Trace("{0} answered 401, signing in again", request.Uri);
                }

                // response cannot be null here: the loop runs at least once, and each pass either
                // sets it or throws.
                response.Token = token;
                return response;
            }
        }
    }
}
