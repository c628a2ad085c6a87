// Stand-in for the Enterprise Browser, the program that talks to Dazzle over its channel (a WebSocket
// on 127.0.0.1). It connects, sends each message given to it (one JSON message per line, from a file
// or from standard input; empty lines and lines starting with # are skipped), and prints every
// message the program sends back, each on one line prefixed with "< ". After the last message it
// waits until the program has been quiet for the given time, then closes.
//
//   EnterpriseBrowser <port> [messages-file] [--quiet-ms N]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EnterpriseBrowser
{
    public static class Program
    {
        private static long lastActivity = DateTime.UtcNow.Ticks;

        public static int Main(string[] args)
        {
            var positional = new List<string>();
            int quietMs = 2000;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--quiet-ms" && i + 1 < args.Length)
                {
                    quietMs = int.Parse(args[++i]);
                }
                else
                {
                    positional.Add(args[i]);
                }
            }

            if (positional.Count < 1 || !int.TryParse(positional[0], out int port))
            {
                Console.Error.WriteLine("usage: EnterpriseBrowser <port> [messages-file] [--quiet-ms N]");
                return 2;
            }

            TextReader input = positional.Count > 1 ? new StreamReader(positional[1]) : Console.In;
            using (var socket = new ClientWebSocket())
            {
                socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/"), CancellationToken.None).Wait();
                Task receiving = Task.Run(() => Receive(socket));

                string line;
                while ((line = input.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }

                    Console.WriteLine("> " + line);
                    byte[] data = Encoding.UTF8.GetBytes(line);
                    socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    Touch();
                }

                while (!receiving.IsCompleted && DateTime.UtcNow.Ticks - Interlocked.Read(ref lastActivity) < TimeSpan.FromMilliseconds(quietMs).Ticks)
                {
                    Thread.Sleep(50);
                }

                if (socket.State == WebSocketState.Open)
                {
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "done", CancellationToken.None).Wait(1000);
                }
            }

            return 0;
        }

        private static void Touch()
        {
            Interlocked.Exchange(ref lastActivity, DateTime.UtcNow.Ticks);
        }

        private static async Task Receive(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result;
                try
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                }
                catch (WebSocketException)
                {
                    return;
                }

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return;
                }

                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    Console.WriteLine("< " + Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                    Touch();
                }
            }
        }
    }
}
