// Stand-in for the session engine: the engine's end of one virtual channel. The redirection manager
// creates a named pipe and asks the engine (CreateChannelComms) to open its end; from then on both
// sides exchange messages framed as "<Size>0x%08X</Size>" followed by that many bytes of UTF-8 XML.
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace RedirectionManagerHost
{
    public abstract class VirtualChannel
    {
        const string PipePrefix = @"\\.\pipe\";
        static readonly int SizeLength = "<Size>0x12345678</Size>".Length;

        readonly object writeLock = new object();
        Stream pipe;

        protected VirtualChannel(string name, Action<string> log)
        {
            Name = name;
            Log = log;
        }

        /// <summary>The channel name as the managers spell it (7 characters, space padded).</summary>
        public string Name { get; }

        public bool IsOpen => pipe != null;

        protected Action<string> Log { get; }

        /// <summary>Opens the engine's end of the manager's pipe and starts reading from it.</summary>
        public bool Open(string pipeName)
        {
            string name = pipeName.StartsWith(PipePrefix) ? pipeName.Substring(PipePrefix.Length) : pipeName;
            var client = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                client.Connect(5000);
            }
            catch (Exception e)
            {
                Log($"{Name.Trim()}: cannot open {pipeName}: {e.Message}");
                client.Dispose();
                return false;
            }

            Close();
            pipe = client;
            Stream stream = client;
            new Thread(() => ReadLoop(stream)) { IsBackground = true, Name = "VC " + Name.Trim() }.Start();
            Log($"{Name.Trim()}: channel open on {pipeName}");
            OnOpened();
            return true;
        }

        public void Close()
        {
            Stream old = pipe;
            pipe = null;
            old?.Dispose();
        }

        /// <summary>Sends one message to the manager.</summary>
        public void Send(string xml)
        {
            Stream stream = pipe;
            if (stream == null)
            {
                Log($"{Name.Trim()}: not open, dropped {xml}");
                return;
            }

            lock (writeLock)
            {
                WriteMessage(stream, xml);
            }
        }

        public static void WriteMessage(Stream stream, string xml)
        {
            byte[] payload = Encoding.UTF8.GetBytes(xml);
            byte[] header = Encoding.ASCII.GetBytes("<Size>0x" + payload.Length.ToString("X8", CultureInfo.InvariantCulture) + "</Size>");
            var frame = new byte[header.Length + payload.Length];
            header.CopyTo(frame, 0);
            payload.CopyTo(frame, header.Length);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>Reads one framed message; null at the end of the stream.</summary>
        public static string ReadMessage(Stream stream)
        {
            byte[] header = ReadExactly(stream, SizeLength);
            if (header == null)
            {
                return null;
            }

            string size = XElement.Parse(Encoding.ASCII.GetString(header)).Value;
            byte[] payload = ReadExactly(stream, Convert.ToInt32(size, 16));
            return payload == null ? null : Encoding.UTF8.GetString(payload);
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n == 0)
                {
                    return null;
                }
                done += n;
            }
            return buffer;
        }

        void ReadLoop(Stream stream)
        {
            try
            {
                string xml;
                while ((xml = ReadMessage(stream)) != null)
                {
                    Log($"{Name.Trim()} <- {xml}");
                    OnMessage(XElement.Parse(xml));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Log($"{Name.Trim()}: bad message, channel dropped: {e.Message}");
                stream.Dispose();
            }
            Log($"{Name.Trim()}: channel closed");
        }

        /// <summary>Called once the manager's pipe is open (a driver announces itself here).</summary>
        protected virtual void OnOpened()
        {
        }

        /// <summary>Handles one message from the manager.</summary>
        protected abstract void OnMessage(XElement message);

        protected static string Text(XElement message, string name) => message.Element(name)?.Value;
    }
}
