namespace Obrotro.RedirectionManager.Manager.Common
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using Microsoft.Win32.SafeHandles;
    using Obrotro.RedirectionManager.COM;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using System.Text;
    using System.Globalization;
    using System.Security.Permissions;
    using System.Xml;
    using System.Threading.Tasks;
    using Obrotro.Diagnostics.Tracing;

    /// <summary>
    /// Defines the client programming model for services and channel plugins.
    /// <para>A Redirection Manager implements on the server side the interaction with the redirected content.
    ///       It runs under the Windows Service Component Manager under the session id of the user during a session.
    /// </para>
    /// </summary>
    public abstract partial class RedirectionManagerBase : IDisposable, IManager
    {
        // The fields private to the class
        private readonly int sessionId;

        /// <summary>
        /// In the non-legacy path this is reset to null after each connection, and
        /// WaitForNamedPipeStreamReady polls for it to become non-null.
        /// </summary>
        private Stream pipeFStream;
        private SafeFileHandle pipeHandle;
        private Win32WindowHandle parentHandle;
        private InteropCallback interopCallbacks;

        private EventWaitHandle evtHandleSessionRedirManagerRunning;
        private bool evtCreatedNew;
        private IntPtr handleSessionMainWindow;
        private string evtName;
        /// <summary>
        /// Always 23; it is set in the static constructor.
        /// </summary>
        private static readonly int SizeInfoLength;

        /// <summary>
        /// Callback invoked when the status of the component changes.
        /// </summary>
        /// <param name="sessionUniqueId">The session id of the component</param>
        public delegate void Delegate_for_OnStatusChanged(int sessionUniqueId);

        /// <summary>
        /// Callback invoked when the component terminates.
        /// </summary>
        /// <param name="sessionUniqueId">The session id of the component</param>
        public delegate void Delegate_for_OnStopped(int sessionUniqueId);

        /// <summary>
        /// Represents the status change of the {@see RedirectionManagerBase} component.
        /// </summary>
        /// <remarks>Only the component's clients can examine the change in the state of the component.</remarks>
        public Delegate_for_OnStatusChanged StatusActiveChanged;

        /// <summary>
        /// Represents the termination of the component.
        /// </summary>
        public Delegate_for_OnStopped Stopped;

        /// <summary>
        /// Represents the redirection status
        /// </summary>
        protected bool isActive;

        /// <summary>
        /// Source to cancel all tasks associated with this object
        /// </summary>
        protected readonly CancellationTokenSource _cancelTokenSource;

        /// <summary>
        /// Completion source for the cancellation task
        /// </summary>
        protected TaskCompletionSource<int> _CancelTsc;

        /// <summary>
        /// Task that waits for the cancellation source to cancel
        /// </summary>
        protected Task<int> _WaitForCancelAsync;

        #region manager delegates
        /// <summary>
        /// Function implementing the processing of the data received by the Redirection Manager
        /// </summary>
        /// <param name="data">The data read from the communication channel</param>
        protected abstract void ProcessData(byte[] data);

        /// <summary>
        /// Function implementing reactions to communication channel's state changes
        /// </summary>
        /// <param name="newActiveState">The new communication channel state</param>
        protected abstract void PipeStateChange(bool newActiveState);
        #endregion

        /// <summary>
        /// Initializes a new instance of the {@see RedirectionManagerBase} class.
        /// </summary>
        /// <param name="SessionId">The session id of the user who runs the manager</param>
        /// <param name="callbacks">Callbacks functions used to invoke Obrotro LHC Native Code</param>
        /// <param name="chName">Virtual channel name</param>
        /// <param name="parent">Win32 window handle of the Desktop Viewer window</param>
        /// <param name="singleton">Indicates whether the object enforces singleton behavior</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
        protected RedirectionManagerBase(Int32 SessionId, InteropCallback callbacks, String chName,
                Win32WindowHandle parent, bool singleton)
        {
            using (Trace.Entry())
            {
                Log.Trace($"Entry with session id {SessionId}, channel {chName}, singleton {singleton}");

                this.sessionId = SessionId;
                this.interopCallbacks = callbacks;

                this.ChannelName = chName;
                this.parentHandle = parent;

                this.handleSessionMainWindow = IntPtr.Zero;
                this.evtName = "";

                // Legacy mode creates only the lock and the callbacks, and the other mode creates
                // only the cancellation source. The fields of the mode not in use stay null.
                if (IsLegacyBehaviorEnabled)
                {
                    this.readAsyncCallback = this.LegacyOnCompletedRead;
                    this.writeAsyncCallback = this.LegacyOnCompletedWrite;
                    this.readLock = new Object();
                }
                else
                {
                    _cancelTokenSource = new CancellationTokenSource();
                }

                bool keepAlive = false;

                if (singleton)
                {
                    // The session main window handle is a valid value only after controller initialize completes.
                    // During the controller initialization, the initialization of RM is invoked not expected.
                    // Therefore, we put the create event handle here for inspecting whether this RM is the singleton.
                    if (this.Callbacks != null && this.Callbacks.GetSessionMainWindow != null)
                    {
                        this.handleSessionMainWindow = (IntPtr)this.Callbacks.GetSessionMainWindow(this.sessionId);
                    }
                    // Without a main window handle there is no name to key the event to, so a
                    // singleton instance does not run.
                    if (this.handleSessionMainWindow != IntPtr.Zero)
                    {
                        this.evtName = "Global\\ObrotroRedirectionManager-";
                        this.evtName += this.handleSessionMainWindow.ToString() + "-" + ChannelName.Trim();
                        Log.Trace($"Use event {this.evtName} to enforce singleton");

                        try
                        {
                            // Only the instance that creates the named event runs. Another
                            // instance for the same window and channel finds the event already
                            // existing and stays inactive.
                            this.evtHandleSessionRedirManagerRunning = new EventWaitHandle(false, EventResetMode.ManualReset, this.evtName, out evtCreatedNew);
                            Log.Trace($"Event {(evtCreatedNew ? "is new" : "already exists")}");
                            keepAlive = evtCreatedNew;
                        }
                        catch (Exception e)
                        {
                            keepAlive = false;
                            Log.Trace($"Exception occurred while creating the event: {e}");
                        }
                    }
                    else
                    {
                        keepAlive = false;
                    }
                }
                else
                {
                    // Non-singleton instances always run.
                    keepAlive = true;
                }

                if (IsLegacyBehaviorEnabled)
                {
                    LegacyKeepAlive = keepAlive;
                }
                else
                {
                    // This has no effect if we are continuing operation, and perhaps
                    // more tasks were launched but the token source was not shutdown
                    if (!keepAlive)
                    {
                        // Cancelling here makes KeepAlive false from the start, so RunAsyncImpl
                        // returns without connecting.
                        _cancelTokenSource.Cancel();
                    }
                }

                Log.Trace($"Exit (KeepAlive {KeepAlive})");
            }
        }

        /// <summary>
        /// Use this property instead of _cancelTokenSource.IsCancellationRequested
        /// to enable legacy behavior.
        /// </summary>
        protected bool KeepAlive
        {
            get
            {
                if (IsLegacyBehaviorEnabled)
                {
                    return LegacyKeepAlive;
                }
                else
                {
                    return !_cancelTokenSource.IsCancellationRequested;
                }
            }
        }

        /// <summary>
        /// Gets the channel name property
        /// </summary>
        public String ChannelName { get; private set; }

        /// <summary>
        /// Pipe name property
        /// </summary>
        protected string PipeName { get; private set; }

        /// <summary>
        /// Gets the interop callback functions
        /// </summary>
        public InteropCallback Callbacks
        {
            get
            {
                return interopCallbacks;
            }
        }

        /// <summary>
        /// Gets the Win32WindowHandle parent handle
        /// </summary>
        public Win32WindowHandle Parent
        {
            get
            {
                return parentHandle;
            }
        }

        /// <summary>
        /// Gets the hosting session id.
        /// </summary>
        protected int SessionId
        {
            get
            {
                return this.sessionId;
            }
        }

        #region interface IManager
        /// <summary>
        /// Determine the redirection status
        /// </summary>
        /// <returns>Redirection is enabled or not</returns>
        public bool IsActive()
        {
            return this.isActive;
        }

        /// <summary>
        /// Register the event handler
        /// </summary>
        /// <param name="code">Indicates the status change of the {@see RedirectionManagerBase} component will occur</param>
        /// <param name="ptrNativeFunction">Pointer to a native function to invoke</param>
        public void RegisterEventHandler(ManagerEventHandler code, IntPtr ptrNativeFunction)
        {
            Type delType = null;
            switch (code)
            {
                case ManagerEventHandler.OnStatusChanged:
                    delType = typeof(Delegate_for_OnStatusChanged);
                    break;
                case ManagerEventHandler.OnStopped:
                    delType = typeof(Delegate_for_OnStopped);
                    break;
                default:
                    break;
            }
            // For any other code delType stays null, and GetDelegateForFunctionPointer then
            // throws.
            RegisterEventHandler(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, delType));
        }

        /// <summary>
        /// Registers a method to be invoked when an event happens in the plugin instance
        /// </summary>
        /// <param name="code">The code for the event being registered for</param>
        /// <param name="method">The method that will be invoked</param>
        public void RegisterEventHandler(ManagerEventHandler code, Delegate method)
        {
            // Codes other than these two are ignored. A delegate of the wrong type throws
            // InvalidCastException in the cast.
            switch (code)
            {
                case ManagerEventHandler.OnStatusChanged:
                    this.StatusActiveChanged += (Delegate_for_OnStatusChanged)method;
                    break;
                case ManagerEventHandler.OnStopped:
                    this.Stopped += (Delegate_for_OnStopped)method;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region run-time
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public async void RunAsync()
        {
            // LegacyGo contains no await, so in legacy mode this call blocks the caller until the
            // connection loop ends. Because the method is async void, an exception from
            // RunAsyncImpl is raised on the synchronization context rather than returned to the
            // caller.
            if (IsLegacyBehaviorEnabled)
            {
                LegacyGo();
            }
            else
            {
                await RunAsyncImpl();
            }
        }

        /// <summary>
        /// Asynchronously executes the redirection manager's task
        /// </summary>
        protected async Task RunAsyncImpl()
        {
            using (Trace.Entry())
            {
                // Managers whose channel is VC_INVALID do not use a named pipe at all.
                if (this.ChannelName == Constants.VC_INVALID)
                {
                    Log.Trace($"Not using NP for manager: [ManagerType: {this.GetType()}]");
                    return;
                }

                this._CancelTsc = new TaskCompletionSource<int>();
                this._WaitForCancelAsync = this._CancelTsc.Task;
                // If cancellation has already been requested, Register runs the callback at once,
                // so _WaitForCancelAsync is already complete. A registration runs at most once, so
                // SetResult is not repeated.
                this._cancelTokenSource.Token.Register(() =>
                {
                    this._CancelTsc.SetResult(0);
                });

                while (KeepAlive)
                {
                    try
                    {
                        Log.Trace($"Attempt to establish pipe connection: [ManagerType: {this.GetType()}]");

                        // Wait for the virtual channel to be loaded.
                        await Task.WhenAny(this.WaitForChannelReadyAsync(this._cancelTokenSource.Token), this._WaitForCancelAsync).ConfigureAwait(true);
                        // WhenAny never rethrows. It completes when either the wait or the
                        // cancellation finishes, which is why KeepAlive is checked right after
                        // each wait.
                        if (!KeepAlive) break;

                        IntPtr hSessionMainWindow = (IntPtr)this.Callbacks.GetSessionMainWindow(this.sessionId);
                        // The singleton event is keyed to the main window handle. When that handle
                        // changes, the event is reopened under a name built from the new handle.
                        if (hSessionMainWindow != IntPtr.Zero && (IntPtr)hSessionMainWindow != this.handleSessionMainWindow)
                        {
                            this.evtName = "Global\\ObrotroRedirectionManager-";
                            this.evtName += hSessionMainWindow + "-" + ChannelName.Trim();
                            Log.Trace($"Found different session window handles, possibly due to ACR: [old:{this.handleSessionMainWindow}, new:{hSessionMainWindow}]");

                            this.evtHandleSessionRedirManagerRunning?.Close();
                            this.evtHandleSessionRedirManagerRunning = new EventWaitHandle(false,
                                                                                            EventResetMode.ManualReset,
                                                                                            this.evtName,
                                                                                            out this.evtCreatedNew);

                            this.handleSessionMainWindow = hSessionMainWindow;
                        }

                        // Construct the pipe handle
                        await Task.WhenAny(WaitForNamedPipeReadyAsync(_cancelTokenSource.Token), _WaitForCancelAsync).ConfigureAwait(true);
                        if (!KeepAlive) break;

                        Log.Trace($"Signaling the virtual channel to create the communication channel");
                        bool isChannelCreated = Callbacks.CreateChannelComms(SessionId, ChannelName, PipeName);
                        // Stop is checked again after the host call and before a stream is opened.
                        if (!KeepAlive) break;

                        if (!isChannelCreated)
                        {
                            Log.Warn($"Channel wasn't created");
                            // The finally block still closes the pipe, so the next attempt creates
                            // a pipe under a fresh name.
                            continue;
                        }

                        Log.Trace($"Creating file stream over pipe");
                        pipeFStream = UnsafeNamedPipe.OpenStream(pipeHandle);
                        PipeStateChange(true);

                        await Task.WhenAny(ReceiveLoopAsync(_cancelTokenSource.Token), _WaitForCancelAsync).ConfigureAwait(true);
                        // This line is reached whether the receive loop ended by cancellation or
                        // by a fault. WhenAny absorbs the loop's exception, so the outer loop
                        // reconnects while KeepAlive holds.
                        PipeStateChange(false);

                        if (!KeepAlive) break;
                    }
                    catch (Exception e)
                    {
                        Log.Error($"Exception occurred: {e.Message}");
                        PipeStateChange(false);
                    }
                    finally
                    {
                        // Runs after every attempt, including break and continue. The handle is
                        // closed before the stream is disposed, and both fields are reset to null
                        // so the next attempt starts clean.
                        await Task.Delay(200); // Allow the pending operations to flush

                        if (pipeHandle != null)
                        {
                            Log.Trace($"Closing the named pipe: [handle: {((IntPtr)pipeHandle.DangerousGetHandle()).ToInt64()}]");
                            UnsafeNamedPipe.ClosePipe(pipeHandle);
                            pipeHandle = null;
                        }

                        if (pipeFStream != null)
                        {
                            Log.Trace($"Disposing of the file stream");
                            pipeFStream.Dispose();
                            pipeFStream = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Busy waits until the Global Channel Number is non-zero. The receiver can only communicate once this number is non-zero.
        /// </summary>
        /// <returns></returns>
        private async Task WaitForChannelReadyAsync(CancellationToken cancelToken)
        {
            // Polls once per second. On cancellation Task.Delay throws TaskCanceledException,
            // which the caller's WhenAny absorbs.
            while (KeepAlive && Callbacks.GetGlobalChannelNumber(SessionId, ChannelName) == 0)
            {
                Log.Trace($"Waiting for VC to have loaded");
                await Task.Delay(1000, cancelToken).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Busy waits until the pipe handle is valid. The receiver can only communicate once the handle is valid.
        /// </summary>
        /// <returns></returns>
        private async Task WaitForNamedPipeReadyAsync(CancellationToken cancelToken)
        {
            do
            {
                // The tick count in hex gives each attempt a new name. PipeName keeps the last
                // one, and that is the name CreateChannelComms receives.
                PipeName = @"\\.\pipe\" + "ObrotroRedirectionManager-" + ChannelName.Trim() + "-0x" + Convert.ToString(DateTime.Now.Ticks, 16);
                Log.Trace($"Attempting to create pipe {PipeName}");
                pipeHandle = UnsafeNamedPipe.CreateVCPipe(PipeName);
                // The 200 ms delay also runs after a successful create.
                await Task.Delay(200, cancelToken).ConfigureAwait(true);
            } while (KeepAlive && pipeHandle.IsInvalid);

            Log.Trace($"Named pipe created: [handle: {((IntPtr)pipeHandle.DangerousGetHandle()).ToInt64()}]");
        }

        /// <summary>
        /// Wait until the pipe stream is ready
        /// </summary>
        /// <param name="timeoutMilliseconds">Timeout in milliseconds</param>
        private Boolean WaitForNamedPipeStreamReady(Int32 timeoutMilliseconds = 5000)
        {
            // Polls every 50 ms, so the default 5000 ms allows 100 polls. It blocks the calling
            // thread. A timeout of 0 or less returns false at once.
            Int32 time = 0;
            const Int32 sleepTime = 50;
            while (time < timeoutMilliseconds && pipeFStream == null)
            {
                Thread.Sleep(sleepTime);
                time += sleepTime;
            }

            return time < timeoutMilliseconds;
        }

        /// <summary>
        /// Read from the pipe
        /// </summary>
        private async Task ReceiveLoopAsync(CancellationToken cancelToken)
        {
            using (Trace.Entry())
            {
                try
                {
                    while (KeepAlive)
                    {
                        var readMessageTask = ReadMessageAsync(cancelToken);
                        await Task.WhenAny(readMessageTask, _WaitForCancelAsync).ConfigureAwait(true);
                        if (!KeepAlive) break;

                        // Result is reached only when the read finished first. If that read
                        // faulted, Result throws an AggregateException, which is logged below and
                        // rethrown.
                        ProcessData(readMessageTask.Result);
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Exception: {e.Message}");
                    throw;
                }
            }
        }

        private async Task<Byte[]> ReadMessageAsync(CancellationToken cancelToken)
        {
            using (Trace.Entry())
            {
                try
                {
                    if (pipeHandle.IsClosed)
                    {
                        throw new Exception("Pipe handle is closed: [PipeName: " + PipeName + "]");
                    }

                    Log.Trace($"Attempt to read <Size> element from pipe: [PipeName: {PipeName}, Size: {SizeInfoLength} bytes]");
                    Task<(byte[] buffer, Int32 numBytesRead)> readSizeTask = ReadAsync(SizeInfoLength, cancelToken);
                    await Task.WhenAny(readSizeTask, _WaitForCancelAsync).ConfigureAwait(true);
                    // null is returned only on stop, and ReceiveLoopAsync breaks before passing it
                    // to ProcessData.
                    if (!KeepAlive) return null;

                    var (buffer, numBytesRead) = readSizeTask.Result;
                    // A read shorter than the 23-byte header means the stream ended partway
                    // through the header.
                    if (numBytesRead != SizeInfoLength)
                    {
                        throw new Exception("The <Size> element was not large enough: [PipeName: " + PipeName + "]");
                    }

                    Int32 size = ParseSize(buffer);
                    
                    // Zero means no Size element was found. A value above 0x7FFFFFFF converts to a
                    // negative number. Both are rejected.
                    if (size <= 0)
                    {
                        throw new Exception("The parsed <Size> element is not a positive integer: [PipeName: " + PipeName + "]");
                    }

                    Log.Trace($"Attempt to read data element from pipe: [PipeName: {PipeName}, Size: {size} bytes]");
                    Task<(byte[] buffer, Int32 numBytesRead)> readDataTask = ReadAsync(size, cancelToken);
                    await Task.WhenAny(readDataTask, _WaitForCancelAsync).ConfigureAwait(true);
                    if (!KeepAlive) return null;

                    (buffer, numBytesRead) = readDataTask.Result;
                    if (numBytesRead != size)
                    {
                        throw new Exception("Read fewer bytes than the announced size from the pipe: [PipeName: " + PipeName + "]");
                    }

                    return buffer;
                }
                catch (Exception e)
                {
                    Log.Error($"Exception: {e.Message}");
                    // Every failure here reports the pipe down before rethrowing.
                    PipeStateChange(false);
                    throw;
                }
            }
        }

        private async Task<(byte[], Int32)> ReadAsync(int count, CancellationToken cancelToken)
        {
            var buffer = new Byte[count];
            Int32 numBytesRead = 0, read;
            // Stops early only when the stream returns 0 at end of stream. The count read is
            // returned so callers can detect a short message.
            while (numBytesRead < count && (read = await pipeFStream.ReadAsync(buffer, numBytesRead, count - numBytesRead, cancelToken).ConfigureAwait(true)) > 0)
            {
                numBytesRead += read;
            }
            return (buffer, numBytesRead);
        }

        private Int32 ParseSize(Byte[] buffer)
        {
            using (MemoryStream memStream = new MemoryStream(buffer))
            using (XmlReader xmlReader = XmlReader.Create(memStream))
            {
                Int32 size = 0;
                if (xmlReader.ReadToDescendant("Size") && xmlReader.Read())
                {
                    // Radix 16 accepts the "0x" prefix: "0x0000012C" gives 300 and "0xFFFFFFFF"
                    // gives -1. Text that is not hex throws FormatException.
                    size = Convert.ToInt32(xmlReader.Value, 16);
                }

                return size;
            }
        }

        /// <summary>
        /// Write to the pipe
        /// </summary>
        /// <param name="data">The data to be transmitted</param>
        protected void TransmitData(string data)
        {
            using (Trace.Entry())
            {
                // Only a handle that exists and is closed stops here. A null handle passes, and
                // the stream wait below decides.
                if (pipeHandle?.IsClosed ?? false)
                {
                    Log.Error($"Closed pipe detected");
                    PipeStateChange(false);
                    return;
                }

                if (KeepAlive)
                {
                    // Blocks for up to five seconds while waiting for the receive side to open the
                    // stream.
                    if (!WaitForNamedPipeStreamReady(5000))
                    {
                        Log.Warn($"Pipe not ready detected [channel: {ChannelName}]");
                        PipeStateChange(false);
                        return;
                    }

                    if (IsLegacyBehaviorEnabled)
                    {
                        LegacyTransmitData(data);
                    }
                    else
                    {
                        TransmitDataImpl(data);
                    }
                }
            }
        }

        /// <summary>
        /// Write to the pipe
        /// </summary>
        /// <param name="data">The data to be transmitted</param>
        protected void TransmitDataImpl(string data)
        {
            // Helper function
            void WriteImpl(byte[] buffer)
            {
                // Using BeginWrite with buffer length = 0 then EndWrite would block.
                pipeFStream.Write(buffer, 0, buffer.Length);
                pipeFStream.Flush();
            }

            if (KeepAlive)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    // Digits of unsigned 32-bit int + delimiters; the size counts the UTF-8 bytes the reader reads
                    str.Append("<Size>0x");
                    // For example, "héllo" is 6 UTF-8 bytes, which gives
                    // "<Size>0x00000006</Size>".
                    str.Append(Encoding.UTF8.GetByteCount(data).ToString("X8", NumberFormatInfo.InvariantInfo));
                    str.Append("</Size>");
                    str.Append(data);
                    
                    // Header and payload go out in a single write, and Flush pushes them through
                    // before returning.
                    WriteImpl(Encoding.UTF8.GetBytes(str.ToString()));
                }
                catch (Exception e)
                {
                    Log.Error($"Exception: {e.Message}");
                    this.PipeStateChange(false);
                }
            }
        }
        #endregion

        #region stop/dispose
        /// <summary>
        /// Stops the RedirectionManager
        /// </summary>
        public virtual void Stop()
        {
            using (Trace.Entry())
            {
                if (IsLegacyBehaviorEnabled)
                {
                    LegacyStop();
                }
                else
                {
                    StopImpl();
                }
            }
        }

        /// <summary>
        /// Stops the RedirectionManager
        /// </summary>
        public virtual void StopImpl()
        {
            using (Trace.Entry())
            {
                try
                {
                    // Cancel runs the registration from RunAsyncImpl synchronously. That completes
                    // _WaitForCancelAsync and releases every pending WhenAny. After disposal
                    // Cancel throws ObjectDisposedException, which is caught below.
                    _cancelTokenSource.Cancel();
                }
                catch (Exception e)
                {
                    Log.Error($"Exception communicating cancellation request: {e}");
                }

                this.PipeStateChange(false);
            }
        }

        /// <summary>
        /// Displays a message box in front of the specified object and with the specified text, caption, buttons, and icon.
        /// </summary>
        /// <param name="owner">Any object that implements System.Windows.Forms.IWin32Window that represents the top-level window that will own the modal dialog box.</param>
        /// <param name="text">The text to display in the message box.</param>
        /// <param name="caption">The text to display in the title bar of the message box.</param>
        /// <param name="buttons">One of the System.Windows.Forms.MessageBoxButtons values that specifies which buttons to display in the message box. </param>
        /// <param name="icon">One of the System.Windows.Forms.MessageBoxIcon values that specifies which icon to display in the message box.</param>
        protected void ShowPopup(IWin32Window owner,
                                 string text,
                                 string caption,
                                 MessageBoxButtons buttons,
                                 MessageBoxIcon icon)
        {
            using (Trace.Entry())
            {
                Log.Trace($"Text: {text}");

                // A SessionId of -1 skips the seamless modal mode, but the dialog shows either
                // way.
                if (this.SessionId != -1)
                {
                    Log.Trace($"RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode on");
                    if (this.interopCallbacks != null && this.interopCallbacks.StartOrEndSeamlessModalMode != null)
                    {
                        this.interopCallbacks.StartOrEndSeamlessModalMode(this.SessionId, true);
                    }
                }

                // Listeners see the manager as inactive for as long as the modal box is open, then
                // as active again.
                this.isActive = false;
                OnStatusActiveChanged();
                MessageBox.Show(owner, text, caption, buttons, icon);
                this.isActive = true;
                OnStatusActiveChanged();
                if (this.SessionId != -1)
                {
                    Log.Trace($"RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode off");
                    if (this.interopCallbacks != null && this.interopCallbacks.StartOrEndSeamlessModalMode != null)
                    {
                        this.interopCallbacks.StartOrEndSeamlessModalMode(this.SessionId, false);
                    }
                }
            }
        }

        /// <summary>
        /// Displays a message box with specified text.
        /// </summary>
        /// <param name="owner">Any object that implements System.Windows.Forms.IWin32Window that represents the top-level window that will own the modal dialog box.</param>
        /// <param name="text">The text to display in the message box.</param>
        /// <param name="caption">The text to display in the title bar of the message box. </param>
        /// <param name="buttons">One of the System.Windows.Forms.MessageBoxButtons values that specifies which buttons to display in the message box.</param>
        /// <param name="icon">One of the System.Windows.Forms.MessageBoxIcon values that specifies which icon to display in the message box.</param>
        /// <returns>One of the System.Windows.Forms.DialogResult values.</returns>
        protected DialogResult ShowDialog(IWin32Window owner,
                                          string text,
                                          string caption,
                                          MessageBoxButtons buttons,
                                          MessageBoxIcon icon)
        {
            using (Trace.Entry())
            {
                Log.Trace($"Text: {text}");

                if (this.SessionId != -1)
                {
                    Log.Trace($"RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode on");
                    if (this.interopCallbacks != null && this.interopCallbacks.StartOrEndSeamlessModalMode != null)
                    {
                        this.interopCallbacks.StartOrEndSeamlessModalMode(this.SessionId, true);
                    }
                }

                this.isActive = false;
                OnStatusActiveChanged();

                DialogResult result = MessageBox.Show(owner, text, caption, buttons, icon);
                this.isActive = true;
                OnStatusActiveChanged();
                if (this.SessionId != -1)
                {
                    Log.Trace($"RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode off");
                    if (this.interopCallbacks != null && this.interopCallbacks.StartOrEndSeamlessModalMode != null)
                    {
                        this.interopCallbacks.StartOrEndSeamlessModalMode(this.SessionId, false);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Notify the status change of the {@see RedirectionManagerBase} component.
        /// </summary>
        protected void OnStatusActiveChanged()
        {
            using (Trace.Entry())
            {
                if (StatusActiveChanged != null)
                {
                    StatusActiveChanged(this.sessionId);
                }
            }
        }

        /// <summary>
        /// Notify the termination of the component.
        /// </summary>
        protected void OnStopped()
        {
            using (Trace.Entry())
            {
                if (Stopped != null)
                {
                    Stopped(this.sessionId);
                }
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the {@see RedirectionManagerBase} and optionally releases the managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            using (Trace.Entry())
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the {@see RedirectionManagerBase} and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <list type="number">
        /// <item>Indicates whether the function is called because of deterministic destruction</item>
        /// <item>Indicates whether it is called automatically by garbage collector</item>
        /// </list>
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            using (Trace.Entry())
            {
                Log.Trace($"Disposing: {disposing}");
                if (IsLegacyBehaviorEnabled)
                {
                    LegacyDispose(disposing);
                }
                else
                {
                    DisposeImpl(disposing);
                }
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the {@see RedirectionManagerBase} and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <list type="number">
        /// <item>Indicates whether the function is called because of deterministic destruction</item>
        /// <item>Indicates whether it is called automatically by garbage collector</item>
        /// </list>
        /// </param>
        private void DisposeImpl(bool disposing)
        {
            using (Trace.Entry())
            {
                // Only managed disposal releases the cancellation source and the event; a call
                // with false does nothing.
                if (disposing)
                {
                    this._cancelTokenSource?.Dispose();
                    this.evtHandleSessionRedirManagerRunning?.Close();
                    this.evtHandleSessionRedirManagerRunning = null;
                }
            }
        }
        #endregion
    }
}
