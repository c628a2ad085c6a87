/*
 * Keeps a per-session, per-channel connection alive. The loop waits until the virtual channel
 * reports a nonzero channel number, creates a uniquely named pipe, asks the channel to connect to
 * it, and then reads size-prefixed messages, handing each payload to the subclass's ProcessData.
 * TransmitData frames outgoing strings the same way and writes them to the current stream. A
 * single CancellationTokenSource controls shutdown: Stop or a failed singleton check cancels it,
 * and a TaskCompletionSource completed on cancellation lets every pending await give up early.
 * Subclasses hear about connection changes through PipeStateChange, and callers can register
 * StatusActiveChanged and Stopped callbacks either as delegates or as native function pointers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32.SafeHandles;
using Obrotro.Diagnostics.Tracing;
using Obrotro.CCM.ClientLibrary;

namespace Obrotro.RedirectionManager
{
    public abstract class RedirectionManagerBase : IDisposable
    {
        /// <summary>
        /// Fixed length of the message header: "&lt;Size&gt;" (6) + "0x" plus 8 hex digits (10) +
        /// "&lt;/Size&gt;" (7) = 23 characters, which is also 23 UTF-8 bytes. TransmitData's "X8"
        /// format always produces exactly this length.
        /// </summary>
        private static readonly int SizeInfoLength = @"<Size>0x12345678</Size>".Length;
        private readonly uint sessionId;

        /// <summary>
        /// Both are set during one connection attempt in RunAsync: the handle by
        /// WaitForNamedPipeReadyAsync and the stream once the channel reports the pipe created.
        /// Both are closed and nulled in RunAsync's finally block.
        /// </summary>
        private FileStream pipeFStream;
        private SafeFileHandle pipeHandle;

        // EventWaitHandle to prevent multiple instantiations of the same redirection manager
        private EventWaitHandle evtHandleSessionRedirManagerRunning;

        // Whether the event is new or already exists: TRUE – new event has been created (no previous manager for this session and channel is running); FALSE – event already exists (a manager might be running)
        private bool evtCreatedNew;

        // Name of the named event
        private string evtName;

        protected Controller _Controller;
        protected bool isActive;

        /// <summary>
        /// The single shutdown signal for this instance; KeepAlive is simply its negation, and it
        /// is never reset once cancelled.
        /// </summary>
        protected readonly CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// Completed with 0 by the token registration in RunAsync, so _WaitForCancelAsync can be
        /// raced against any operation with Task.WhenAny.
        /// </summary>
        protected TaskCompletionSource<int> _CancelTsc;
        protected Task<int> _WaitForCancelAsync;

        public delegate void Delegate_for_OnStatusChanged(uint sessionUniqueId);

        public delegate void Delegate_for_OnStopped(uint sessionUniqueId);

        public Delegate_for_OnStatusChanged StatusActiveChanged;
        public Delegate_for_OnStopped Stopped;

        /// <summary>
        /// Receives each complete payload without its &lt;Size&gt; header, on whatever thread
        /// continues the receive loop.
        /// </summary>
        protected abstract void ProcessData(byte[] data);
        /// <summary>
        /// Called with true after the stream is created, and with false on every drop, read or
        /// write error, or Stop, so it can see false several times in a row.
        /// </summary>
        protected abstract void PipeStateChange(bool newActiveState);

        protected RedirectionManagerBase(uint SessionId, string chName, bool singleton, Controller controller)
        {
            using (EntryExit())
            {
                Trace($"Entry with session id {SessionId}, channel {chName}, singleton {singleton}");

                sessionId = SessionId;
                ChannelName = chName;
                evtName = "";

                _Controller = controller;
                _cancelTokenSource = new CancellationTokenSource();

                var success = false;

                // The event name combines the session id and the trimmed channel name in the
                // Global namespace, so a second manager for the same pair, even in another process
                // or session, finds it already existing.
                if (singleton)
                {
                    evtName = $"Global\\ObrotroRedirectionManager-{sessionId}-{ChannelName.Trim()}";
                    Trace($"Use event {evtName} to enforce singleton");

                    try
                    {
                        evtHandleSessionRedirManagerRunning = new EventWaitHandle(false, EventResetMode.ManualReset, evtName, out evtCreatedNew);
                        success = evtCreatedNew;
                        Trace($"Event {(evtCreatedNew ? "is new" : "already exists")}");
                    }
                    catch (Exception e)
                    {
                        success = false;
                        Trace($"Exception occurred while creating the event: {e.Message}");
                    }
                }

                else
                {
                    success = true;
                }

                // Cancelling here makes KeepAlive false from the start, so RunAsync's loop never
                // runs for a duplicate instance.
                if (!success)
                {
                    _cancelTokenSource.Cancel();
                }

                Trace($"Exit (KeepAlive {KeepAlive})");
            }
        }

        protected bool KeepAlive => !_cancelTokenSource.IsCancellationRequested;

        public string ChannelName { get; private set; }

        protected string PipeName { get; private set; }

        public uint SessionId => sessionId;

        public bool IsActive()
        {
            return isActive;
        }

        //
        // Register event handler by use of native function pointer.
        //

        public void RegisterEventHandler(ManagerEventHandler code, IntPtr ptrNativeFunction)
        {
            // The native pointer must match the single uint-argument signature of the chosen
            // delegate type; the wrapped delegate is then added through the delegate overload.
            Type _type = null;
            switch (code)
            {
                case ManagerEventHandler.OnStatusChanged:
                    _type = typeof(Delegate_for_OnStatusChanged);
                    break;
                case ManagerEventHandler.OnStopped:
                    _type = typeof(Delegate_for_OnStopped);
                    break;
            }

            // convert the native function to the delegate
            RegisterEventHandler(code, (Delegate)Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, _type));
        }

        //
        // Register event handler by use of delegate.
        //

        public void RegisterEventHandler(ManagerEventHandler code, Delegate method)
        {
            // The method is cast to the event's delegate type, so a mismatched delegate throws
            // InvalidCastException. Handlers accumulate, so registering the same one twice calls
            // it twice, and unknown codes are ignored.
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
        /// Fire-and-forget: control returns to the caller at the first await, and the loop keeps
        /// reconnecting until cancellation. Each iteration is one connection attempt that ends with
        /// cleanup.
        /// </summary>
        public async void RunAsync()
        {
            using (EntryExit())
            {
                // A manager whose channel is the invalid marker never opens a pipe.
                if (ChannelName == Constants.VC_INVALID)
                {
                    Trace($"Not using NP for manager: [ManagerType: {GetType()}]");
                    return;
                }

                _CancelTsc = new TaskCompletionSource<int>();
                _WaitForCancelAsync = _CancelTsc.Task;
                var cancelToken = _cancelTokenSource.Token;
                // If the token is already cancelled, such as after a failed singleton check, the
                // callback runs at once, so the wait task is complete before the loop is checked.
                cancelToken.Register(() => { _CancelTsc.SetResult(0); });

                while (KeepAlive)
                {
                    try
                    {
                        try
                        {
                            Trace($"Attempt to establish pipe connection: [ManagerType: {GetType()}]");

                            // Task.WhenAny returns when either task finishes and does not rethrow
                            // faults, so KeepAlive is checked afterwards to find out which one
                            // ended the wait.
                            await Task.WhenAny(WaitForChannelReadyAsync(_cancelTokenSource.Token), _WaitForCancelAsync).ConfigureAwait(false);

                            if (!KeepAlive)
                                break;

                            await Task.WhenAny(WaitForNamedPipeReadyAsync(_cancelTokenSource.Token), _WaitForCancelAsync).ConfigureAwait(false);

                            if (!KeepAlive)
                                break;

                            Trace("Signaling the virtual channel to create the communication channel");

                            CcmSdk.CreateChannelPipe(SessionId, ChannelName, PipeName, out var created);

                            if (!KeepAlive)
                                break;

                            if (created)
                            {
                                Trace("Creating file stream over pipe");
                                // The stream wraps the same handle, with a 1024-byte buffer and
                                // asynchronous I/O.
                                pipeFStream = new FileStream(pipeHandle, FileAccess.ReadWrite, 1024, true);
                                PipeStateChange(true);

                                // ReceiveLoopAsync only returns after a read failure or
                                // cancellation, at which point the connection is reported as down.
                                await Task.WhenAny(ReceiveLoopAsync(_cancelTokenSource.Token), _WaitForCancelAsync).ConfigureAwait(false);

                                PipeStateChange(false);

                                if (!KeepAlive)
                                    break;
                            }
                            else
                            {
                                Warning("Channel wasn't created");
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure in the attempt is logged and reported as inactive, and
                            // the loop then retries with a new pipe.
                            Error($"Exception occurred: {e.Message}");
                            PipeStateChange(false);
                        }
                    }
                    finally
                    {
                        // The 200 ms pause limits how often reconnects happen. After it, the
                        // handle and stream are nulled, so the next attempt starts fresh and
                        // TransmitData waits for a new stream.
                        await Task.Delay(200).ConfigureAwait(false);

                        if (pipeHandle != null)
                        {
                            Trace($"Closing the named pipe: [handle: {pipeHandle.DangerousGetHandle().ToInt64()}]");
                            UnsafeNamedPipe.ClosePipe(pipeHandle);
                            pipeHandle = null;
                        }

                        if (pipeFStream != null)
                        {
                            Trace("Disposing of the file stream");
                            pipeFStream.Dispose();
                            pipeFStream = null;
                        }
                    }
                }
            }
        }

        private async Task WaitForChannelReadyAsync(CancellationToken cancelToken)
        {
            // A channel number of 0 means the channel is not loaded yet. It is polled once per
            // second, and cancellation makes the delay throw, which only faults this task because
            // RunAsync awaits it through WhenAny.
            uint channelNumber = 0;

            while (KeepAlive)
            {
                CcmSdk.GetGlobalChannelNumber(SessionId, ChannelName, ref channelNumber);

                if (channelNumber != 0)
                {
                    Trace($"Virtual channel {ChannelName}({channelNumber}) is ready.");
                    break;
                }

                Trace("Waiting for VC to have loaded.");
                await Task.Delay(TimeSpan.FromSeconds(1), cancelToken).ConfigureAwait(false);
            }
        }

        private async Task WaitForNamedPipeReadyAsync(CancellationToken cancelToken)
        {
            do
            {
                // Ticks are written in lowercase hex without leading zeros, so each retry gets a
                // fresh name. For example, channel " ABC " at tick 4095 gives
                // \\.\pipe\ObrotroRedirectionManager-ABC-0xfff.
                PipeName = $"\\\\.\\pipe\\ObrotroRedirectionManager-{ChannelName.Trim()}-0x{Convert.ToString(DateTime.Now.Ticks, 16)}";
                Trace($"Attempting to create pipe {PipeName}");
                pipeHandle = UnsafeNamedPipe.CreateVCPipe(PipeName);
                // The delay runs even after a successful create, and the loop repeats only while
                // the handle is invalid.
                await Task.Delay(200, cancelToken).ConfigureAwait(false);
            }
            while (KeepAlive && pipeHandle.IsInvalid);

            // When cancellation ends the loop, the handle logged here may still be invalid.
            Trace($"Named pipe created: [handle: {pipeHandle.DangerousGetHandle().ToInt64()}]");
        }

        /// <summary>
        /// Blocks the calling thread, polling every 50 ms for the stream that RunAsync creates.
        /// With the default 5000 ms timeout it sleeps at most 100 times, and it returns false only
        /// when the full time has passed.
        /// </summary>
        private bool WaitForNamedPipeStreamReady(int timeoutMilliseconds = 5000)
        {
            int waited = 0;
            int interval = 50;

            while (waited < timeoutMilliseconds && pipeFStream == null)
            {
                Thread.Sleep(interval);
                waited += interval;
            }

            return waited < timeoutMilliseconds;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so this task completes normally and RunAsync moves
        /// on to report the pipe as down and retry.
        /// </summary>
        private async Task ReceiveLoopAsync(CancellationToken cancelToken)
        {
            using (EntryExit())
            {
                try
                {
                    while (KeepAlive)
                    {
                        var readMessageTask = ReadMessageAsync(cancelToken);
                        await Task.WhenAny(readMessageTask, _WaitForCancelAsync).ConfigureAwait(false);

                        if (!KeepAlive)
                            break;

                        // When KeepAlive is still true, WhenAny returned because the read
                        // finished, so Result is available. A faulted read rethrows here and ends
                        // the loop through the catch.
                        ProcessData(readMessageTask.Result);
                    }
                }
                catch (Exception e)
                {
                    Error($"Exception: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Reads one framed message, a 23-byte &lt;Size&gt; header followed by exactly that many
        /// payload bytes. It returns null when cancelled part-way, and the caller then skips
        /// processing because KeepAlive is false.
        /// </summary>
        private async Task<byte[]> ReadMessageAsync(CancellationToken cancelToken)
        {
            using (EntryExit())
            {
                try
                {
                    if (pipeHandle.IsClosed)
                    {
                        throw new Exception("Pipe handle is closed: [PipeName: " + PipeName + "]");
                    }

                    Trace($"Attempt to read <Size> element from pipe: [PipeName: {PipeName}, Size: {SizeInfoLength} bytes]");
                    var readSizeTask = ReadAsync(SizeInfoLength, cancelToken);
                    await Task.WhenAny(readSizeTask, _WaitForCancelAsync);

                    if (!KeepAlive)
                        return null;

                    var (sizeBuffer, read) = readSizeTask.Result;

                    // A short header means the stream ended (a read returned 0) before 23 bytes
                    // arrived.
                    if (read != SizeInfoLength)
                    {
                        throw new Exception("The <Size> element was not large enough: [PipeName: " + PipeName + "]");
                    }

                    // Example: header "<Size>0x0000001A</Size>" gives 26, so the next read asks
                    // for exactly 26 bytes.
                    int size = ParseSize(sizeBuffer);

                    // This rejects a header without a Size element (parsed as 0) as well as values
                    // with the high bit set, such as 0xFFFFFFFF, which Convert.ToInt32 turns into
                    // -1.
                    if (size <= 0)
                    {
                        throw new Exception("The parsed <Size> element is not a positive integer: [PipeName: " + PipeName + "]");
                    }

                    Trace($"Attempt to read data element from pipe: [PipeName: {PipeName}, Size: {size} bytes]");

                    var readDataTask = ReadAsync(size, cancelToken);
                    await Task.WhenAny(readDataTask, _WaitForCancelAsync).ConfigureAwait(false);

                    if (!KeepAlive)
                        return null;

                    var (buffer, data) = readDataTask.Result;
                    if (data != size)
                    {
                        throw new Exception("Read fewer bytes than the announced size from the pipe: [PipeName: " + PipeName + "]");
                    }

                    return buffer;
                }
                catch (Exception e)
                {
                    Error($"Exception: {e.Message}");
                    PipeStateChange(false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Repeats partial reads until count bytes arrive or a read returns 0 at end of stream, and
        /// returns how many bytes were actually read. For example, with count 23, reads of 10 and
        /// then 13 give 23, but 10 followed by 0 gives 10.
        /// </summary>
        private async Task<(byte[], int)> ReadAsync(int count, CancellationToken cancelToken)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            int chunk;
            while (read < count && (chunk = await pipeFStream.ReadAsync(buffer, read, count - read, cancelToken).ConfigureAwait(false)) > 0)
            {
                read += chunk;
            }
            return (buffer, read);
        }

        /// <summary>
        /// ReadToDescendant moves to the Size element and Read moves onto its text node. Base-16
        /// parsing accepts the "0x" prefix and either letter case. A missing element gives 0, and
        /// malformed XML throws, which ReadMessageAsync catches.
        /// </summary>
        private int ParseSize(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            using (var reader = XmlReader.Create(stream))
            {
                int size = 0;
                if (reader.ReadToDescendant("Size") && reader.Read())
                {
                    size = Convert.ToInt32(reader.Value, 16);
                }

                return size;
            }
        }

        protected virtual void TransmitData(string data)
        {
            void WriteImpl(byte[] buffer)
            {
                pipeFStream.Write(buffer, 0, buffer.Length);
                pipeFStream.Flush();
            }

            using (EntryExit())
            {
                // Only a handle already known to be closed stops the send here; a null handle
                // still goes on to wait for a stream.
                if (pipeHandle?.IsClosed ?? false)
                {
                    Error("Closed pipe detected");
                    PipeStateChange(false);
                    return;
                }

                if (KeepAlive)
                {
                    // Waits up to 5 seconds on the caller's thread for RunAsync to create the
                    // stream.
                    if (!WaitForNamedPipeStreamReady(5000))
                    {
                        Warning($"Pipe not ready detected [channel: {ChannelName}]");
                        PipeStateChange(false);
                        return;
                    }

                    try
                    {
                        var builder = new StringBuilder();

                        builder.Append(@"<Size>0x");
                        // The length counts UTF-8 bytes, not characters, because the reader counts
                        // bytes. For example, data "<a/>" is sent as
                        // "<Size>0x00000004</Size><a/>", and "é" counts as 2.
                        builder.Append(Encoding.UTF8.GetByteCount(data).ToString("X8", NumberFormatInfo.InvariantInfo));
                        builder.Append(@"</Size>");
                        builder.Append(data);

                        WriteImpl(Encoding.UTF8.GetBytes(builder.ToString()));
                    }
                    catch (Exception e)
                    {
                        Error($"Exception: {e.Message}");
                        PipeStateChange(false);
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling completes _CancelTsc, so RunAsync and any pending waits stop at their next
        /// check. Stop does not raise Stopped, which is only invoked through OnStopped.
        /// </summary>
        public virtual void Stop()
        {
            using (EntryExit())
            {
                try
                {
                    _cancelTokenSource.Cancel();
                }
                catch (Exception e)
                {
                    Error($"Exception communicating cancellation request: {e.Message}");
                }

                PipeStateChange(false);
            }
        }

        /// <summary>
        /// While the modal box is open the manager reports itself inactive. Afterwards it always
        /// sets isActive to true, whatever the value was before.
        /// </summary>
        protected void ShowPopup(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (EntryExit())
            {
                Trace($"Text: {text}");
                isActive = false;
                OnStatusActiveChanged();
                MessageBox.Show(owner, text, caption, buttons, icon);
                isActive = true;
                OnStatusActiveChanged();
            }
        }

        protected DialogResult ShowDialog(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (EntryExit())
            {
                Trace($"Text: {text}");
                isActive = false;
                OnStatusActiveChanged();
                var result = MessageBox.Show(owner, text, caption, buttons, icon);
                isActive = true;
                OnStatusActiveChanged();

                return result;
            }
        }

        protected void OnStatusActiveChanged()
        {
            using (EntryExit())
            {
                // Every handler receives this manager's session id.
                StatusActiveChanged?.Invoke(sessionId);
            }
        }

        protected void OnStopped()
        {
            using (EntryExit())
            {
                Stopped?.Invoke(sessionId);
            }
        }

        /// <summary>
        /// Releasing the singleton event lets a new manager for the same session and channel start.
        /// This method does not cancel the loop; Stop does that.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            using (EntryExit())
            {
                Trace($"Disposing: {disposing}");
                _Controller = null;

                if (disposing)
                {
                    _cancelTokenSource?.Dispose();

                    evtHandleSessionRedirManagerRunning?.Close();
                    evtHandleSessionRedirManagerRunning = null;
                }
            }
        }

        public virtual void Dispose()
        {
            using (EntryExit())
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Returns the disposable entry/exit tracer used in the using blocks above, with the
        /// caller's member, line and file filled in by the compiler.
        /// </summary>
        private static IDisposable EntryExit([CallerMemberName] string member = "", [CallerLineNumber] int line = 0, [CallerFilePath] string file = "")
        {
            return TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(line, member, file));
        }

        /// <summary>
        /// Trace, Warning and Error differ only in severity, and each logs the message with the
        /// caller's location.
        /// </summary>
        private static void Trace(string message, [CallerMemberName] string member = "", [CallerLineNumber] int line = 0, [CallerFilePath] string file = "")
        {
            TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(line, member, file), "{0}", new object[] { message });
        }

        private static void Warning(string message, [CallerMemberName] string member = "", [CallerLineNumber] int line = 0, [CallerFilePath] string file = "")
        {
            TraceModule<MyTraceModuleInstaller>.TraceWarning(new TC(line, member, file), "{0}", new object[] { message });
        }

        private static void Error(string message, [CallerMemberName] string member = "", [CallerLineNumber] int line = 0, [CallerFilePath] string file = "")
        {
            TraceModule<MyTraceModuleInstaller>.TraceError(new TC(line, member, file), "{0}", new object[] { message });
        }
    }
}
