// Stand-in for the configuration service (GACS): an HTTP server on 127.0.0.1 that serves the
// documents of a data folder the way the program's configuration client asks for them:
//   GET /discovery?address=<address>   data/discovery/<host of address>.json (discovery document)
//   GET /settings?url=<store url>      data/settings/<host of store>.json (settings document);
//                                      without url, the store is the one the Obrotro-Client-Url
//                                      header names (base64 JSON of storefrontURL/gatewayURL/...).
//                                      A document with "requiresClientAuthentication": true is
//                                      refused (401) to a request without an Authorization header.
//   GET /logout?post_logout_redirect_uri=<uri>   plays an identity provider's sign-out page:
//                                      redirects (302) to the given URI.
// Each document is signed with the stand-in's own key and certificate (DocumentSigner, data/signing.pfx
// and its CA data/signing-ca.cer beside the program): the reply's Signature header. Each request is
// printed. Usage: mono ConfigService.exe [--port 18090] [--data <folder>]
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ConfigService
{
    public static class Program
    {
        /// <summary>The stand-in's own key and certificate, and its CA's certificate, whatever data folder it serves.</summary>
        private static readonly string SigningKey = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "signing.pfx");
        private static readonly string SigningCA = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "signing-ca.cer");

        public static void Main(string[] args)
        {
            HttpStandIn.Run(args, 18090, "Configuration service on http://127.0.0.1:{0}/ serving {1}", Serve);
        }

        private static void Serve(HttpListenerContext context, string data)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
            switch (request.Url.AbsolutePath.TrimEnd('/'))
            {
                case "/discovery":
                    Reply(response, Document(data, "discovery", request.QueryString["address"]), null);
                    break;
                case "/settings":
                    string store = request.QueryString["url"] ?? StoreOfClientUrlHeader(request.Headers["Obrotro-Client-Url"]);
                    Reply(response, Document(data, "settings", store), request.Headers["Authorization"]);
                    break;
                case "/logout":
                    string redirect = request.QueryString["post_logout_redirect_uri"];
                    if (string.IsNullOrEmpty(redirect))
                    {
                        response.StatusCode = 400;
                        return;
                    }
                    response.StatusCode = 302;
                    response.RedirectLocation = redirect;
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        /// <summary>The document file of the address's host in data/kind, or null.</summary>
        private static string Document(string data, string kind, string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            string host = Uri.TryCreate(address, UriKind.Absolute, out Uri uri) ? uri.Host : address.Substring(address.IndexOf('@') + 1);
            string path = Path.Combine(data, kind, host.ToLowerInvariant() + ".json");
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private static string StoreOfClientUrlHeader(string header)
        {
            if (string.IsNullOrEmpty(header))
            {
                return null;
            }
            JObject clientUrl = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(header)));
            return (string)(clientUrl["storefrontURL"] ?? clientUrl["gatewayURL"] ?? clientUrl["workspaceURL"] ?? clientUrl["webstoreURL"]);
        }

        private static void Reply(HttpListenerResponse response, string document, string authorization)
        {
            if (document == null)
            {
                response.StatusCode = 404;
                return;
            }
            if ((bool?)JObject.Parse(document)["requiresClientAuthentication"] == true && string.IsNullOrEmpty(authorization))
            {
                response.StatusCode = 401;
                return;
            }
            byte[] body = Encoding.UTF8.GetBytes(document);
            response.AddHeader("Signature", DocumentSigner.Sign(document, SigningKey, SigningCA));
            response.ContentType = "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
