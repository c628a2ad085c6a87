/*
 * Talks to a local named pipe server with framed UTF-8 messages, each a 4-byte length prefix
 * followed by the payload. WriteToPipe connects on demand. A successful fresh connect starts a
 * background reader loop, which raises MessageReceivedEvent once per complete message. Stop waits
 * for the pipe to drain, clears the loop flag and closes the pipe; the reader loop calls it itself
 * when the stream ends or the framing is invalid.
 */
using Dazzle;
using Dazzle.Logger;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AccountConfig.SessionRecording
{
    internal class SessionRecordingPipeClient
    {
        private readonly NamedPipeClientStream pipeClient;
        /// <summary>
        /// Milliseconds passed to Connect, so 5000 means 5 seconds.
        /// </summary>
        private const int ConnectionTimeout = 5000;
        private const string SessionRecordingPipeName = "CTX_SR_BB79B37C-4394-47BD-8E97-0454BF3799C9";

        internal event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        /// <summary>
        /// The reader loop keeps running while this is true; Stop clears it.
        /// </summary>
        private bool isConnectionAlive = true;

        internal SessionRecordingPipeClient()
        {
            // "." names the local machine; the Asynchronous option lets BeginWrite and ReadAsync
            // run overlapped.
            pipeClient = new NamedPipeClientStream(".", SessionRecordingPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        internal bool ConnectToPipe()
        {
            try
            {
                if (!pipeClient.IsConnected)
                {
                    // Blocks up to ConnectionTimeout and throws if no server answers; the catch
                    // below turns that into a false result.
                    pipeClient.Connect(ConnectionTimeout);

                    if (pipeClient.IsConnected)
                    {
                        Tracer.SessionRecording.Trace($"CWA connected to SRA over named pipe.");
                        // The reader loop starts only on a fresh connection, so later calls on an
                        // already connected pipe do not start a second loop.
                        Task.Run(() => InitMessageReaderLoop());
                    }
                    else
                    {
                        Tracer.SessionRecording.Error($"CWA failed to connect to SRA over named pipe.");
                    }
                }
                else
                {
                    Tracer.SessionRecording.Trace($"CWA is already connected to SRA over named pipe.");
                }
            }
            catch (Exception e)
            {
                Tracer.SessionRecording.Error($"Exception occurred while connecting to SRA pipe, possibly SRA pipe server is not running: {e}.");
            }

            // The result reflects the real pipe state, including after an exception.
            return pipeClient.IsConnected;
        }

        internal void Stop()
        {
            try
            {
                // Waits until the server has read every byte written so far.
                pipeClient.WaitForPipeDrain();
                isConnectionAlive = false;
            }
            catch (Exception e)
            {
                Tracer.SessionRecording.Error($"Exception occurred while disposing SRA pipe client: {e}.");
            }
            finally
            {
                pipeClient.Close();
                pipeClient.Dispose();
                Tracer.SessionRecording.Trace($"CWA disconnected from SRA over named pipe successfully.");
            }
        }

        internal void WriteToPipe(string message)
        {
            try
            {
                // Every write tries to connect first, so the first write also starts the reader
                // loop.
                if (!ConnectToPipe())
                {
                    Tracer.SessionRecording.Error($"CWA not connected to SRA pipe, failed to send msg to SRA.");
                    return;
                }

                var tcs = new TaskCompletionSource<bool>();

                var messageInBytes = Encoding.UTF8.GetBytes(message);

                // prefix message length
                var messageWithLenPrefix = BitConverter.GetBytes(messageInBytes.Length).Concat(messageInBytes).ToArray();

                // For "hello" the prefix is BitConverter.GetBytes(5), four bytes in machine byte
                // order, giving 9 bytes in total.
                pipeClient.BeginWrite(
                    messageWithLenPrefix,
                    0,
                    messageWithLenPrefix.Length,
                    asyncResult => tcs.SetResult(EndWriteCallBack(asyncResult)),
                    null);
            }
            catch (Exception e)
            {
                Log.LogErrorWithAOT(Tracer.SessionRecording, Config.SupportabilitySRA, "Exception occurred while writing to SRA pipe", e);
            }
        }

        private bool EndWriteCallBack(IAsyncResult asyncResult)
        {
            try
            {
                // EndWrite completes the started write and rethrows any error from it, which makes
                // the result false.
                pipeClient.EndWrite(asyncResult);
                pipeClient.Flush();
                Log.LogInfoWithAOT(Tracer.SessionRecording, Config.SupportabilitySRA, "Message sent to SRA over pipe successfully.");

                return true;
            }
            catch (Exception e)
            {
                Tracer.SessionRecording.Error($"Exception occurred while finishing writing to SRA pipe: {e}.");
            }

            return false;
        }

        private async void InitMessageReaderLoop()
        {
            Tracer.SessionRecording.Trace($"Ready to read msgs from SRA pipe.");

            try
            {
                while (isConnectionAlive)
                {
                    var messagePrefixLength = new byte[4];
                    // A read can return fewer than 4 bytes; if the first read returns 1, the inner
                    // loop asks for the remaining 3 until it has 4 or the stream ends.
                    var bytesRead = await pipeClient.ReadAsync(messagePrefixLength, 0, 4);
                    var prefixRead = bytesRead;
                    while (bytesRead > 0 && prefixRead < 4)
                    {
                        bytesRead = await pipeClient.ReadAsync(messagePrefixLength, prefixRead, 4 - prefixRead);
                        prefixRead += bytesRead;
                    }

                    // Zero bytes means the server closed the pipe; Stop clears the flag, so
                    // continue leaves the loop.
                    if (bytesRead <= 0)
                    {
                        Stop();
                        continue;
                    }

                    var messageLength = BitConverter.ToInt32(messagePrefixLength, 0);
                    // A zero or negative length cannot be a valid frame and ends the connection.
                    if (messageLength <= 0)
                    {
                        Tracer.SessionRecording.Error($"Invalid msg length {messageLength} received from SRA pipe.");
                        Stop();
                        continue;
                    }

                    // Null means the stream ended partway through the message.
                    var messageInBytes = await ReadMessageBytesAsync(messageLength);
                    if (messageInBytes == null)
                    {
                        Stop();
                        continue;
                    }

                    // Handlers run synchronously on this loop, so a slow handler delays the next
                    // read.
                    OnMessageReceived(Encoding.UTF8.GetString(messageInBytes));
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop; as an async void method nothing else observes it.
                Log.LogErrorWithAOT(Tracer.SessionRecording, Config.SupportabilitySRA, "Exception occurred in reading msg from SRA in reader loop", e);
            }
        }

        private async Task<byte[]> ReadMessageBytesAsync(int messageLength)
        {
            using (var messageStream = new MemoryStream())
            {
                // Reads at most 4096 bytes at a time: a 10000-byte message takes at least three
                // reads of 4096, 4096 and 1808.
                var buffer = new byte[Math.Min(messageLength, 4096)];
                var remaining = messageLength;
                while (remaining > 0)
                {
                    var bytesRead = await pipeClient.ReadAsync(buffer, 0, Math.Min(buffer.Length, remaining));
                    if (bytesRead <= 0)
                    {
                        return null;
                    }

                    messageStream.Write(buffer, 0, bytesRead);
                    remaining -= bytesRead;
                }

                return messageStream.ToArray();
            }
        }

        private void OnMessageReceived(string message)
        {
            // With no subscribers the message is dropped.
            MessageReceivedEvent?.Invoke(this, new MessageReceivedEventArgs { Message = message });
        }
    }
}
