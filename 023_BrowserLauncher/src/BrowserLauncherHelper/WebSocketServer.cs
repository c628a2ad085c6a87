/*
 * Accepts loopback TCP clients on one background thread and gives each client its own background
 * thread, which upgrades the connection, adds it to a shared list and reads frames until the peer
 * closes or the stream fails. The list is locked on itself, and Send and Dispose copy it first so
 * that no lock is held during socket I/O. Every connection thread ends in Remove, which drops the
 * connection and closes its client. Start must run first, and Dispose stops accepting and closes
 * every listed connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dazzle.Logger;

namespace BrowserLauncherHelper
{
    /// <summary>
    /// The channel between the program and the Enterprise Browser: a WebSocket server on
    /// 127.0.0.1 (RFC 6455, text and binary messages). Each message a browser sends is handed to
    /// MessageReceived on that browser's connection thread, one at a time; Send writes a text
    /// message to every connected browser.
    /// </summary>
    public class WebSocketServer : IDisposable
    {
        /// <summary>
        /// RFC 6455 GUID that Handshake appends to the client's key before hashing.
        /// </summary>
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly TcpListener listener;
        /// <summary>
        /// Holds only connections past the handshake, and every access happens under
        /// lock(connections).
        /// </summary>
        private readonly List<Connection> connections = new List<Connection>();
        private Thread acceptThread;
        /// <summary>
        /// Marked volatile so the accept thread sees the value Dispose writes from another thread.
        /// </summary>
        private volatile bool stopped;

        /// <summary>
        /// Port 0 takes a free port; Port tells which once started.
        /// </summary>
        public WebSocketServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Gets the payload bytes of a whole message without its opcode, so handlers cannot tell
        /// text from binary.
        /// </summary>
        public event Action<byte[]> MessageReceived;

        /// <summary>
        /// Raised when a browser has completed the WebSocket handshake.
        /// </summary>
        public event Action ClientConnected;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            // Binding happens here, so a port already in use throws from Start before any thread
            // starts.
            listener.Start();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "BrowserChannel" };
            acceptThread.Start();
            Tracer.CEB.Trace("Browser channel listening on 127.0.0.1:{0}", Port);
        }

        public void Send(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            Connection[] current;
            lock (connections)
            {
                // Takes a snapshot so that blocking writes run without the lock, and so Remove can
                // take the lock inside the loop.
                current = connections.ToArray();
            }

            foreach (Connection connection in current)
            {
                try
                {
                    connection.WriteFrame(0x1, data);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    Tracer.CEB.Trace("Browser connection lost while sending: {0}", ex.Message);
                    // Only the failed connection is dropped. Remove closes its client, so that
                    // connection's reading thread fails next, and its own Remove finds nothing
                    // left.
                    Remove(connection);
                }
            }
        }

        public void Dispose()
        {
            // Set before Stop so the accept thread treats the exception Stop causes as shutdown.
            stopped = true;
            listener.Stop();
            Connection[] current;
            lock (connections)
            {
                current = connections.ToArray();
                connections.Clear();
            }

            foreach (Connection connection in current)
            {
                // Closing the client makes the blocked read in Serve throw, which ends that thread
                // through its finally.
                connection.Close();
            }
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception) when (stopped)
                {
                    // Any exception after Dispose ends the loop quietly; this filter is tried
                    // before the SocketException clause.
                    return;
                }
                catch (SocketException ex)
                {
                    Tracer.CEB.Error("Browser channel accept failed: {0}", ex.Message);
                    continue;
                }

                // One thread per connection, so a slow browser holds up neither accepts nor other
                // browsers.
                new Thread(() => Serve(client)) { IsBackground = true, Name = "BrowserConnection" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var connection = new Connection(client);
            try
            {
                // The handshake runs before the connection joins the list, so Send never writes
                // into a socket that is still upgrading.
                if (!connection.Handshake())
                {
                    connection.Close();
                    return;
                }

                lock (connections)
                {
                    connections.Add(connection);
                }

                // Raised after the connection is listed, so a handler that calls Send reaches the
                // new browser.
                ClientConnected?.Invoke();
                byte[] message;
                while ((message = connection.ReadMessage()) != null)
                {
                    MessageReceived?.Invoke(message);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
                Tracer.CEB.Trace("Browser connection ended: {0}", ex.Message);
            }
            finally
            {
                // Runs on every exit, including a rejected handshake, so a finished connection
                // leaves the list.
                Remove(connection);
            }
        }

        private void Remove(Connection connection)
        {
            lock (connections)
            {
                connections.Remove(connection);
            }

            connection.Close();
        }

        private class Connection
        {
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            /// <summary>
            /// Keeps frames from Send and the read thread's pong and close replies from
            /// interleaving on the stream.
            /// </summary>
            private readonly object writeLock = new object();

            public Connection(TcpClient client)
            {
                this.client = client;
                stream = client.GetStream();
            }

            /// <summary>
            /// Reads the HTTP upgrade request and answers it; anything but a WebSocket upgrade
            /// gets 400 and false.
            /// </summary>
            public bool Handshake()
            {
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // The request line is read and ignored; its method and path are not checked.
                string line = ReadLine();
                while (!string.IsNullOrEmpty(line = ReadLine()))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                }

                // Only Sec-WebSocket-Key is required; the Upgrade, Connection and version headers
                // are not checked.
                if (!headers.TryGetValue("Sec-WebSocket-Key", out string key))
                {
                    WriteRaw("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    return false;
                }

                string accept;
                using (SHA1 sha1 = SHA1.Create())
                {
                    // The key text is hashed as sent, without base64-decoding it first.
                    accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + AcceptGuid)));
                }

                // No subprotocol or extension is agreed, so later frames carry no extension bits.
                WriteRaw("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                return true;
            }

            /// <summary>
            /// The next whole text or binary message; null once the browser closes. Pings are
            /// answered on the way.
            /// </summary>
            public byte[] ReadMessage()
            {
                // Gathers the fragments of one message across continuation frames; control frames
                // in between don't reset it.
                var message = new MemoryStream();
                while (true)
                {
                    byte[] head = ReadExactly(2);
                    if (head == null)
                    {
                        return null;
                    }

                    bool fin = (head[0] & 0x80) != 0;
                    int opcode = head[0] & 0x0F;
                    bool masked = (head[1] & 0x80) != 0;
                    // The values 126 and 127 mean the real length follows in 2 or 8 big-endian
                    // bytes.
                    long length = head[1] & 0x7F;
                    if (length == 126)
                    {
                        byte[] ext = ReadExactly(2);
                        // For example, the bytes 0x01 0x2C give 256 + 44 = 300.
                        length = (ext[0] << 8) | ext[1];
                    }
                    else if (length == 127)
                    {
                        byte[] ext = ReadExactly(8);
                        length = 0;
                        for (int i = 0; i < 8; i++)
                        {
                            length = (length << 8) | ext[i];
                        }
                    }

                    byte[] mask = masked ? ReadExactly(4) : null;
                    // The checked cast makes a length beyond int.MaxValue throw OverflowException
                    // rather than wrap around.
                    byte[] payload = length == 0 ? new byte[0] : ReadExactly(checked((int)length));
                    if (payload == null)
                    {
                        return null;
                    }

                    if (mask != null)
                    {
                        for (int i = 0; i < payload.Length; i++)
                        {
                            // Byte i is XORed with mask byte i % 4, so payload byte 5 uses
                            // mask[1].
                            payload[i] ^= mask[i % 4];
                        }
                    }

                    switch (opcode)
                    {
                        case 0x8:
                            // A close frame is answered by echoing its payload, then end of stream
                            // is reported.
                            WriteFrame(0x8, payload);
                            return null;
                        case 0x9:
                            // A ping is answered with a pong carrying the same payload, and
                            // reading continues.
                            WriteFrame(0xA, payload);
                            continue;
                        case 0xA:
                            continue;
                    }

                    // Text, binary and continuation payloads are appended alike; the opcode of the
                    // first fragment is not kept.
                    message.Write(payload, 0, payload.Length);
                    if (fin)
                    {
                        return message.ToArray();
                    }
                }
            }

            public void WriteFrame(int opcode, byte[] payload)
            {
                var frame = new MemoryStream();
                // FIN is always set, so each message goes out as a single frame.
                frame.WriteByte((byte)(0x80 | opcode));
                // Server frames are unmasked, so the length byte holds the bare count.
                if (payload.Length < 126)
                {
                    frame.WriteByte((byte)payload.Length);
                }
                else if (payload.Length <= ushort.MaxValue)
                {
                    // For example, a 300-byte payload is written as 126, 0x01, 0x2C.
                    frame.WriteByte(126);
                    frame.WriteByte((byte)(payload.Length >> 8));
                    frame.WriteByte((byte)payload.Length);
                }
                else
                {
                    frame.WriteByte(127);
                    // Writes eight big-endian bytes; the top four are zero because Length is an
                    // int.
                    for (int shift = 56; shift >= 0; shift -= 8)
                    {
                        frame.WriteByte((byte)((long)payload.Length >> shift));
                    }
                }

                frame.Write(payload, 0, payload.Length);
                lock (writeLock)
                {
                    frame.WriteTo(stream);
                    stream.Flush();
                }
            }

            public void Close()
            {
                client.Close();
            }

            private void WriteRaw(string text)
            {
                byte[] data = Encoding.ASCII.GetBytes(text);
                lock (writeLock)
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            private string ReadLine()
            {
                var line = new StringBuilder();
                int b;
                // Reads one byte at a time so that no frame bytes after the header are consumed
                // early.
                while ((b = stream.ReadByte()) != -1 && b != '\n')
                {
                    if (b != '\r')
                    {
                        line.Append((char)b);
                    }
                }

                // Returns null only at end of stream with nothing read; a last line without a
                // newline is still returned.
                return b == -1 && line.Length == 0 ? null : line.ToString();
            }

            private byte[] ReadExactly(int count)
            {
                byte[] buffer = new byte[count];
                int read = 0;
                while (read < count)
                {
                    // Read can return fewer bytes than asked for, so this loops until count bytes
                    // are read.
                    int n = stream.Read(buffer, read, count - read);
                    if (n == 0)
                    {
                        // Zero means the peer closed, and the partial buffer is dropped.
                        return null;
                    }

                    read += n;
                }

                return buffer;
            }
        }
    }
}
