/*
 * Base class for a per-session manager that exchanges framed messages with a peer over a virtual
 * channel through a named pipe. RunAsync waits concurrently for the channel to get a global
 * channel number and for a pipe to be created, then loops reading messages. Each message is a
 * 23-byte <Size>0xHHHHHHHH</Size> header followed by that many body bytes, and each body is handed
 * to the subclass's ProcessData. TransmitData writes the same framing in the other direction. The
 * shared token source and the _CancelTsc task end the loops, and read and write failures are
 * reported through PipeStateChange(false). The popup helpers clear isActive and notify
 * StatusActiveChanged listeners while a blocking message box is open, then restore it.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager.COM;
using Microsoft.Win32.SafeHandles;

namespace Obrotro.RedirectionManager.Manager.Common
{
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Subclasses supply ProcessData for each received message body and PipeStateChange for
    /// reacting to the pipe going active or inactive. The base calls PipeStateChange(false) on read
    /// errors, on write errors and from Stop.
    /// </summary>
    public abstract class RedirectionManagerBase : IDisposable, IManager
    {
        /// <summary>
        /// Passed to the status and stopped callbacks and to the interop callbacks. A value of -1
        /// makes the popup helpers skip seamless modal mode.
        /// </summary>
        private readonly int sessionId; // Session unique number
        private FileStream pipeFStream;
        private SafeFileHandle pipeHandle;

        private Win32WindowHandle parentHandle;
        private InteropCallback interopCallbacks;
        private EventWaitHandle evtHandleSessionRedirManagerRunning;
        private bool evtCreatedNew = false;
        private IntPtr handleSessionMainWindow;
        private string evtName;
        protected bool isActive;
        /// <summary>
        /// Shared by every wait and read. Once cancellation is requested, KeepAlive turns false and
        /// all loops exit at their next check.
        /// </summary>
        protected readonly CancellationTokenSource _cancelTokenSource;

        /// <summary>
        /// RunAsync sets _WaitForCancelAsync from this task and races it against each pipe read
        /// with Task.WhenAny, so a loop does not have to wait for a read that never completes once
        /// the task completes.
        /// </summary>
        protected TaskCompletionSource<int> _CancelTsc;
        protected Task<int> _WaitForCancelAsync;

        // The size info that is sent consists of the six characters of the <Size> element, the "0x" prefix,
        // eight hex characters value for the size and seven characters for the </Size> element
        private static readonly int SizeInfoLength = "<Size>0x12345678</Size>".Length;

        protected bool KeepAlive
        {
            get
            {
                return ! _cancelTokenSource.IsCancellationRequested;
            }
        }

        #region Public members

        /// <summary>
        /// Trimmed when it is put into the pipe name, so surrounding whitespace does not reach the
        /// name.
        /// </summary>
        public string ChannelName
        {
            get;
            private set;
        }

        /// <summary>
        /// Regenerated on every creation attempt. It holds the name from the last attempt, which is
        /// used in trace and exception text.
        /// </summary>
        protected string PipeName
        {
            get;
            private set;
        }

        public delegate void Delegate_for_OnStatusChanged(int sessionUniqueId);
        /// <summary>
        /// A delegate-typed field, so several handlers can be combined with +=.
        /// OnStatusActiveChanged invokes it with the session id.
        /// </summary>
        public Delegate_for_OnStatusChanged StatusActiveChanged;

        public delegate void Delegate_for_OnStopped(int sessionUniqueId);
        public Delegate_for_OnStopped Stopped;

        public InteropCallback Callbacks
        {
            get { return interopCallbacks; }
        }

        public Win32WindowHandle Parent
        {
            get { return parentHandle; }
        }

        protected int SessionId
        {
            get { return sessionId; }
        }

        public bool IsActive()
        {
            return isActive;
        }

        /// <summary>
        /// Maps the event code to its delegate type, turns the native function pointer into a
        /// managed delegate of that type, and subscribes it through the Delegate overload.
        /// </summary>
        public void RegisterEventHandler(ManagerEventHandler code, IntPtr ptrNativeFunction)
        {
            Type tStatusChanged = null;
            switch (code)
            {
                case ManagerEventHandler.OnStatusChanged:
                    tStatusChanged = typeof(Delegate_for_OnStatusChanged);
                    break;
                case ManagerEventHandler.OnStopped:
                    tStatusChanged = typeof(Delegate_for_OnStopped);
                    break;
            }
            RegisterEventHandler(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, tStatusChanged));
        }

        /// <summary>
        /// Adds the handler rather than replacing earlier ones. A delegate of the wrong type for
        /// the code throws InvalidCastException, and an unrecognised code is ignored.
        /// </summary>
        public void RegisterEventHandler(ManagerEventHandler code, Delegate method)
        {
            switch (code)
            {
                case ManagerEventHandler.OnStatusChanged:
                    StatusActiveChanged += (Delegate_for_OnStatusChanged)method;
                    break;
                case ManagerEventHandler.OnStopped:
                    Stopped += (Delegate_for_OnStopped)method;
                    break;
            }
        }

        /// <summary>
        /// Start asynchronous communication with the SRPeer
        /// </summary>
        public async void RunAsync()
        {
          // RunAsync is async void, so this catch is the only place its exceptions surface. Any
          // failure ends the session's receive loop with just a trace entry, including the
          // TaskCanceledException that the delays throw after Stop.
          try
          {
          _WaitForCancelAsync = _CancelTsc.Task;
          var channelReadyTask = WaitForChannelReadyAsync(_cancelTokenSource.Token);
            var waitNamedPipeTask = WaitForNamedPipeReadyAsync(_cancelTokenSource.Token);
            // Both preconditions proceed concurrently. The channel must have a nonzero global
            // number and a valid pipe handle must exist before reading starts.
            await Task.WhenAll(channelReadyTask, waitNamedPipeTask);

            while (KeepAlive)
            {
                await ReceiveLoopAsync(_cancelTokenSource.Token);
            }
          }
          catch (Exception ex)
          {
              TraceModule.TraceError("Exception: {0}", ex.Message);
          }
        }

        private async Task WaitForChannelReadyAsync(CancellationToken cancelToken)
        {
            // Polls once a second, where a result of 0 means the virtual channel is not loaded
            // yet. Cancelling the token makes Task.Delay throw, which ends RunAsync.
            while (KeepAlive && (0 == Callbacks.GetGlobalChannelNumber(SessionId, ChannelName)))
            {
                TraceModule.TraceInformation("Waiting for VC to have loaded");
                await Task.Delay(1000, cancelToken);
            }
        }

        private async Task WaitForNamedPipeReadyAsync(CancellationToken cancelToken)
        {
            do
            {
                // The current tick count is appended in lowercase hex, so each attempt's name
                // differs from earlier ones. For example, channel "ABC" gives
                // \\.\pipe\ObrotroRedirectionManager-ABC-0x followed by the ticks.
                PipeName = @"\\.\pipe\ObrotroRedirectionManager-" + ChannelName.Trim() + @"-0x" + Convert.ToString(DateTime.Now.Ticks, 16);
                TraceModule.TraceInformation("Attempting to create pipe {0}", PipeName);
                pipeHandle = UnsafeNamedPipe.CreateVCPipe(PipeName);
                // The 200 ms pause runs after every attempt, including a successful one. The loop
                // repeats only while the handle is invalid.
                await Task.Delay(200, cancelToken);
            }
            while (KeepAlive && pipeHandle.IsInvalid);

            TraceModule.TraceInformation("Named pipe created: [handle: {0}]", pipeHandle.DangerousGetHandle().ToInt64());
        }

        /// <summary>
        /// Synchronously attempt to create the pipe stream so that the client can access it
        /// </summary>
        /// <param name="timeoutMilliseconds">Maximum time to wait for the creation of the pipe stream</param>
        /// <returns>Whether the creation of the pipe stream succeeded within the timeout</returns>
        /// <remarks>
        /// TransmitData is currently the only user of this function.
        /// </remarks>
        private bool WaitForNamedPipeStreamReady(int timeoutMilliseconds = 5000)
        {
            int timeInMs = 0;
            const int sleepIntervalMs = 50;
            // Polls every 50 ms until the pipe stream exists or the budget is used up. With the
            // default 5000 ms that is at most 100 sleeps, and the calling thread is blocked
            // throughout.
            while (timeInMs < timeoutMilliseconds && pipeFStream == null)
            {
                Thread.Sleep(sleepIntervalMs);
                timeInMs += sleepIntervalMs;
            }
            // True only when the stream was seen before the counter reached the timeout.
            return timeInMs < timeoutMilliseconds;
        }

        private async Task ReceiveLoopAsync(CancellationToken cancelToken)
        {
            using var _ = TraceModule.TraceEntryExit();
            try
            {
                while (KeepAlive)
                {
                    // Each message read is raced against the cancel task. Result is read only
                    // while KeepAlive still holds.
                    var readMessageTask = ReadMessageAsync(cancelToken);
                    await Task.WhenAny(readMessageTask, _WaitForCancelAsync);
                    if (! KeepAlive)
                      break;

                    // If the read failed, Result throws an AggregateException. The catch below
                    // traces it and rethrows it to RunAsync.
                    ProcessData(readMessageTask.Result);
                }
            }
            catch (Exception ex)
            {
                TraceModule.TraceError("Exception: {0}", ex.Message);
                throw;
            }
        }

        private async Task<byte[]> ReadMessageAsync(CancellationToken cancelToken)
        {
            using var _ = TraceModule.TraceEntryExit();
            try
            {
                // A closed handle is treated like any other read failure: the catch reports
                // PipeStateChange(false) and rethrows.
                if (pipeHandle.IsClosed)
                {
                    throw new Exception("Pipe handle is closed: [PipeName: " + PipeName + "]");
                }

                TraceModule.TraceInformation("Attempt to read <Size> element from pipe: [PipeName: {0}, Size: {1} bytes]", PipeName, SizeInfoLength);
                // Reads exactly the 23-byte header, for example <Size>0x0000001A</Size> for a
                // 26-byte body. A short read means the stream ended mid-header.
                var readSizeTask = ReadAsync(SizeInfoLength, cancelToken);
                await Task.WhenAny( readSizeTask, _WaitForCancelAsync);
                if (! KeepAlive)
                  return null;

                var (buffer, bytesCount) = readSizeTask.Result;
                if (bytesCount != SizeInfoLength)
                {
                    throw new Exception("The <Size> element was not large enough: [PipeName: " + PipeName + "]");
                }

                var dataLength = ParseSize(buffer);
                // Zero and negative sizes are rejected. Eight hex digits at or above 0x80000000
                // parse as negative Int32 values, so they fail here too.
                if (dataLength <= 0)
                {
                    throw new Exception("The parsed <Size> element is not a positive integer: [PipeName: " + PipeName + "]");
                }

                TraceModule.TraceInformation("Attempt to read data element from pipe: [PipeName: {0}, Size: {1} bytes]", PipeName, dataLength);
                // The body bytes follow the header directly, so the next header starts right after
                // them.
                var readDataTask = ReadAsync(dataLength, cancelToken);
                await Task.WhenAny( readDataTask, _WaitForCancelAsync);
                if (! KeepAlive)
                  return null;

                var (data, dataCount) = readDataTask.Result;
                // Only a completely empty body is rejected here.
                if (dataCount == 0)
                {
                    throw new Exception("Read zero bytes from the pipe: [PipeName: " + PipeName + "]");
                }
                return data;
            }
            catch (Exception ex)
            {
                TraceModule.TraceError("Exception: {0}", ex.Message);
                // The subclass is told the pipe is inactive before the exception propagates
                // through ReceiveLoopAsync to RunAsync.
                PipeStateChange(false);
                throw;
            }
        }

        /// <summary>
        /// Accumulates reads of at most 4096 bytes until count bytes arrive or the stream returns
        /// 0. For example, count 10000 reads 4096, 4096 and 1808; if the stream ends after 5000
        /// bytes, the result is those 5000 bytes with Count 5000.
        /// </summary>
        private async Task<(byte[] Data, int Count)> ReadAsync(int count, CancellationToken cancelToken)
        {
            const int chunkLength = 4096;
            using var received = new MemoryStream();
            var chunk = new byte[Math.Min(count, chunkLength)];
            while (received.Length < count)
            {
                var toRead = (int)Math.Min(chunk.Length, count - received.Length);
                var n = await pipeFStream.ReadAsync(chunk, 0, toRead, cancelToken);
                if (n == 0)
                {
                    break;
                }
                received.Write(chunk, 0, n);
            }
            return (received.ToArray(), (int)received.Length);
        }

        private int ParseSize(byte[] buffer)
        {
            // The buffer holds only the header, so Size is the root element. ReadToDescendant from
            // the initial state finds it, and Read moves onto its text node. Convert.ToInt32 with
            // base 16 accepts the 0x prefix, so 0x0000001A gives 26. A missing Size element yields
            // 0, which the caller rejects.
            using var stream = new MemoryStream(buffer);
            using var reader = XmlReader.Create(stream);
            var size = 0;
            if (reader.ReadToDescendant("Size") && reader.Read())
            {
                size = Convert.ToInt32(reader.Value, 16);
            }
            return size;
        }

        /// <summary>
        /// Frames data the way ReadMessageAsync expects: a header with the body's UTF-8 byte count
        /// in eight uppercase hex digits, then the body. For "é", which is two UTF-8 bytes, the
        /// text sent is &lt;Size&gt;0x00000002&lt;/Size&gt;é. Write errors are traced and reported
        /// as PipeStateChange(false) instead of being thrown.
        /// </summary>
        protected virtual void TransmitData(string data)
        {
            void WriteImpl(byte[] buffer)
            {
                pipeFStream.Write(buffer, 0, buffer.Length);
                pipeFStream.Flush();
            }

            using var _ = TraceModule.TraceEntryExit();
            // A null handle passes this check; only a handle that is already closed stops the
            // send.
            if (pipeHandle?.IsClosed ?? false)
            {
                TraceModule.TraceError("Closed pipe detected");
                PipeStateChange(false);
                return;
            }

            // After cancellation nothing is sent and no state change is reported.
            if (KeepAlive)
            {
                if (!WaitForNamedPipeStreamReady(5000))
                {
                    TraceModule.TraceWarning("Pipe not ready detected [channel: {0}]", ChannelName);
                    PipeStateChange(false);
                    return;
                }
                try
                {
                    var message = new StringBuilder();
                    message.Append("<Size>0x");
                    message.Append(System.Text.Encoding.UTF8.GetByteCount(data).ToString("X8", NumberFormatInfo.InvariantInfo));
                    message.Append("</Size>");
                    message.Append(data);
                    WriteImpl(System.Text.Encoding.UTF8.GetBytes(message.ToString()));
                }
                catch (Exception ex)
                {
                    TraceModule.TraceError("Exception: {0}", ex.Message);
                    PipeStateChange(false);
                }
            }
        }

        /// <summary>
        /// Cancellation comes first so that every loop sees KeepAlive false. Cancel can throw, for
        /// example when the token source is already disposed; that exception is only traced, so
        /// PipeStateChange(false) still runs.
        /// </summary>
        public virtual void Stop()
        {
            using var _ = TraceModule.TraceEntryExit();
            try
            {
                _cancelTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                TraceModule.TraceError("Exception communicating cancellation request: {0}", ex);
            }
            PipeStateChange(false);
        }

        #endregion

        #region Protected member

        protected abstract void ProcessData(byte[] data);
        protected abstract void PipeStateChange(bool newActiveState);

        /// <summary>
        /// While the blocking message box is open, isActive is false and listeners are notified;
        /// afterwards isActive is set to true and they are notified again. For a session id other
        /// than -1, seamless modal mode is switched on around the box, but only when that callback
        /// is provided.
        /// </summary>
        protected void ShowPopup(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using var _ = TraceModule.TraceEntryExit();
            TraceModule.TraceInformation("Text: {0}", text);

            if (SessionId != -1)
            {
                TraceModule.TraceInformation("RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode on");

                if (interopCallbacks != null && interopCallbacks.StartOrEndSeamlessModalMode != null)
                    interopCallbacks.StartOrEndSeamlessModalMode(SessionId, true);
            }

            isActive = false;
            OnStatusActiveChanged();

            MessageBox.Show(owner, text, caption, buttons, icon);

            isActive = true;
            OnStatusActiveChanged();

            if (SessionId != -1)
            {
                TraceModule.TraceInformation("RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode off");

                if (interopCallbacks != null && interopCallbacks.StartOrEndSeamlessModalMode != null)
                    interopCallbacks.StartOrEndSeamlessModalMode(SessionId, false);
            }
        }

        /// <summary>
        /// Follows the same sequence as ShowPopup but returns the button the user chose.
        /// </summary>
        protected DialogResult ShowDialog(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using var _ = TraceModule.TraceEntryExit();
            TraceModule.TraceInformation("Text: {0}", text);

            if (SessionId != -1)
            {
                TraceModule.TraceInformation("RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode on");
                if (interopCallbacks != null && interopCallbacks.StartOrEndSeamlessModalMode != null)
                {
                    interopCallbacks.StartOrEndSeamlessModalMode(SessionId, true);
                }
            }

            isActive = false;
            OnStatusActiveChanged();

            var result = MessageBox.Show(owner, text, caption, buttons, icon);

            isActive = true;
            OnStatusActiveChanged();

            if (SessionId != -1)
            {
                TraceModule.TraceInformation("RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode off");

                if (interopCallbacks != null && interopCallbacks.StartOrEndSeamlessModalMode != null)
                    interopCallbacks.StartOrEndSeamlessModalMode(SessionId, false);
            }
            return result;
        }

        /// <summary>
        /// Runs the handlers synchronously on the calling thread with the session id. With no
        /// subscribers nothing happens.
        /// </summary>
        protected void OnStatusActiveChanged()
        {
            using var _ = TraceModule.TraceEntryExit();

            if (StatusActiveChanged != null)
                StatusActiveChanged(sessionId);
        }

        protected void OnStopped()
        {
            using var _ = TraceModule.TraceEntryExit();

            if (Stopped != null)
                Stopped(sessionId);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the token source and the running-event handle only when disposing is true. The
        /// event handle is nulled so that a second call skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            using var _ = TraceModule.TraceEntryExit();
            TraceModule.TraceInformation("Disposing: {0}", disposing);
            if (disposing)
            {
                ((IDisposable)_cancelTokenSource)?.Dispose();
                evtHandleSessionRedirManagerRunning?.Close();
                evtHandleSessionRedirManagerRunning = null;
            }
        }

        public virtual void Dispose()
        {
            using var _ = TraceModule.TraceEntryExit();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
