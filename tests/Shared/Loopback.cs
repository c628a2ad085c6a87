using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Ports on 127.0.0.1 for the stand-in servers the tests start (linked into every test project).
/// </summary>
internal static class Loopback
{
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Waits up to 10 s for a server to listen on the port.
    /// </summary>
    public static void WaitForPort(int port, string name)
    {
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return;
                }
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        throw new InvalidOperationException(name + " did not start");
    }
}
