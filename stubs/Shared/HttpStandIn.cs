// Part of the HTTP stand-ins (StoreServer, ConfigService): reads --port and --data, listens on
// 127.0.0.1 and hands each request to the stand-in's Serve, answering 500 when it throws.
using System;
using System.IO;
using System.Net;

internal static class HttpStandIn
{
    public static void Run(string[] args, int port, string banner, Action<HttpListenerContext, string> serve)
    {
        string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port")
            {
                port = int.Parse(args[i + 1]);
            }
            else if (args[i] == "--data")
            {
                data = Path.GetFullPath(args[i + 1]);
            }
        }

        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine(banner, port, data);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                serve(context, data);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
