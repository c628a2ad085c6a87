// Stand-in for the store server: an HTTP server on 127.0.0.1 that serves each store of a data
// folder (data/<store>/resources.json and data/<store>/ica/<resource id>.ica) the way
// Dazzle.DeliveryServicesClient asks for them:
//   GET /stores/<store>/resources                  -> the store's resources.json (read per request)
//   GET /stores/<store>/resources/<id>/launch/ica  -> the resource's ICA file
//   GET /stores/<store>/resources/<id>/icon        -> data/<store>/icons/<id>.png
//   GET /stores/<store>/config.xml                 -> the store's PNAgent config.xml (its logon
//                                                     methods), read without signing in
//   GET /stores/<store>/ngs/cookie                 -> sets the NGS session cookie of the signed-in
//                                                     user (NGSSESSION=<store>.<hash of the name and
//                                                     the user's token>); <store> may name a customer
//   GET /stores/<store>/sessions                   -> the user's disconnected sessions: sessions.json
//                                                     ({"sessions":[{"id":..,"applications":[..]}]})
//   GET /stores/<store>/sessions/<id>/launch/ica   -> the session's reconnect ICA file: sessions/<id>.ica
//   GET /stores/<store>/leaseproperties            -> the store's lease properties: leaseproperties.json
// Requests without an Authorization header (given by the AuthManager stand-in) get 401.
// Usage: mono StoreServer.exe [--port 18080] [--data <folder>]
using System;
using System.IO;
using System.Net;
using System.Text;

namespace StoreServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpStandIn.Run(args, 18080, "Store server on http://127.0.0.1:{0}/stores/<store>/ serving {1}", Serve);
        }

        private static void Serve(HttpListenerContext context, string data)
        {
            string path = context.Request.Url.AbsolutePath;
            string[] parts = path.Trim('/').Split('/');
            HttpListenerResponse response = context.Response;
            Console.WriteLine("{0} {1}", context.Request.HttpMethod, path);

            bool config = parts.Length == 3 && parts[2] == "config.xml";
            bool ngs = parts.Length == 4 && parts[2] == "ngs" && parts[3] == "cookie";
            bool sessions = parts.Length >= 3 && parts[2] == "sessions";
            bool lease = parts.Length == 3 && parts[2] == "leaseproperties";
            if (parts.Length < 3 || parts[0] != "stores" || (parts[2] != "resources" && !config && !ngs && !sessions && !lease) || !IsSafeName(parts[1]))
            {
                response.StatusCode = 404;
                return;
            }

            if (!config && string.IsNullOrEmpty(context.Request.Headers["Authorization"]))
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Bearer");
                return;
            }

            if (ngs)
            {
                using (var sha = System.Security.Cryptography.SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(parts[1] + "|" + context.Request.Headers["Authorization"]));
                    response.AddHeader("Set-Cookie", "NGSSESSION=" + parts[1] + "." + BitConverter.ToString(hash, 0, 16).Replace("-", "") + "; Path=/; HttpOnly");
                }

                response.StatusCode = 200;
                return;
            }

            string storeFolder = Path.Combine(data, parts[1]);
            string file;
            string contentType;
            if (config)
            {
                file = Path.Combine(storeFolder, "config.xml");
                contentType = "text/xml";
            }
            else if (lease)
            {
                file = Path.Combine(storeFolder, "leaseproperties.json");
                contentType = "application/json";
            }
            else if (sessions && parts.Length == 3)
            {
                file = Path.Combine(storeFolder, "sessions.json");
                contentType = "application/json";
            }
            else if (sessions && parts.Length == 6 && parts[4] == "launch" && parts[5] == "ica" && IsSafeName(parts[3]))
            {
                file = Path.Combine(storeFolder, "sessions", parts[3] + ".ica");
                contentType = "application/x-ica";
            }
            else if (sessions)
            {
                response.StatusCode = 404;
                return;
            }
            else if (parts.Length == 3)
            {
                file = Path.Combine(storeFolder, "resources.json");
                contentType = "application/json";
            }
            else if (parts.Length == 6 && parts[4] == "launch" && parts[5] == "ica" && IsSafeName(parts[3]))
            {
                file = Path.Combine(storeFolder, "ica", parts[3] + ".ica");
                contentType = "application/x-ica";
            }
            else if (parts.Length == 5 && parts[4] == "icon" && IsSafeName(parts[3]))
            {
                file = Path.Combine(storeFolder, "icons", parts[3] + ".png");
                contentType = "image/png";
            }
            else
            {
                response.StatusCode = 404;
                return;
            }

            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }

            byte[] body = File.ReadAllBytes(file);
            response.StatusCode = 200;
            response.ContentType = contentType.StartsWith("image/") ? contentType : contentType + "; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static bool IsSafeName(string name)
        {
            return name.Length > 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !name.Contains("..");
        }
    }
}
