// Stand-in for the crash-report (Sentry) endpoint that 015's DSN names: an HTTP server on 127.0.0.1
// that prints each request it receives (method, path, then the body, gzip undone: the envelope of
// a crash report, its event with tags, exception and breadcrumbs) and answers 200.
// Point a program at it with SENTRY_DSN=http://key@127.0.0.1:<port>/1
// Usage: mono SentryEndpoint.exe [--port 18015]
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace SentryEndpoint
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpStandIn.Run(args, 18015, "Sentry endpoint on 127.0.0.1:{0}: SENTRY_DSN=http://key@127.0.0.1:{0}/1", Serve);
        }

        private static void Serve(HttpListenerContext context, string data)
        {
            Stream body = context.Request.InputStream;
            if (string.Equals(context.Request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
            {
                body = new GZipStream(body, CompressionMode.Decompress);
            }

            using (var reader = new StreamReader(body))
            {
                Console.WriteLine("{0} {1}{2}{3}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, Environment.NewLine, reader.ReadToEnd());
            }
        }
    }
}
