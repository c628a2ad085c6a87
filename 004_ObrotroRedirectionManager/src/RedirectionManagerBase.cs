using Obrotro.Diagnostics.Tracing;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace Obrotro.RedirectionManager
{
	/// <summary>
	/// Base class for redirection manager classes.
	/// </summary>
	public abstract partial class RedirectionManagerBase : System.IDisposable
	{
#pragma warning disable 1591
		/// <summary>
		/// Both receive the session id. RegisterEventHandler can also bind them to native function
		/// pointers.
		/// </summary>
		public delegate void Delegate_for_OnStatusChanged(uint sessionUniqueId);
		public delegate void Delegate_for_OnStopped(uint sessionUniqueId);
#pragma warning restore 1591

		private readonly uint               sessionId;
		private          FileStream         pipeFStream;
		private          SafeFileHandle     pipeHandle;
		private readonly Win32WindowHandle  parentHandle;
		private readonly  InteropCallback    interopCallbacks;
		private          EventWaitHandle    evtHandleSessionRedirManagerRunning = null;
		private          bool               evtCreatedNew = false;
		private          IntPtr             handleSessionMainWindow = IntPtr.Zero;
		private          string             evtName = "";

		/// <summary>
		/// The Singleton instance of the Controller Class on which this Manager instance depends.
		/// </summary>
		protected Controller           _Controller = null;

		/// <summary>
		/// The size in bytes of a <Size> element on the pipe (e.g. <Size>0x12345678</Size>)
		/// </summary>
		private static readonly int SizeInfoLength = ("<Size>0x12345678</Size>").Length;

		protected bool isActive;

		/// <summary>
		/// Used to notify when the object is being disposed of
		/// </summary>
		protected readonly CancellationTokenSource _cancelTokenSource;

		/// <summary>
		/// Task completion source that is set when we are cancelled
		/// </summary>
		protected TaskCompletionSource<int> _CancelTsc;

		/// <summary>
		/// Task that signals when we are cancelled
		/// </summary>
		protected System.Threading.Tasks.Task<int> _WaitForCancelAsync;

		/// <summary>
		/// Delegate for the OnStatusChanged callback
		/// </summary>
		public Delegate_for_OnStatusChanged          StatusActiveChanged;

		/// <summary>
		/// Delegate for the OnStopped callback
		/// </summary>
		public Delegate_for_OnStopped                Stopped;

		/// <summary>
		/// Processes a message received from the pipe.
		/// </summary>
		/// <param name="data">The received message.</param>
		protected abstract void ProcessData(byte[] data);

		/// <summary>
		/// Notifies the derived class that the pipe connection state has changed.
		/// </summary>
		/// <param name="newActiveState">The new connection state.</param>
		protected abstract void PipeStateChange(bool newActiveState);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="SessionId">The Session Id</param>
		/// <param name="callbacks">Callback function pointers</param>
		/// <param name="chName">The channel name for RedMan</param>
		/// <param name="parent">The parent window handle</param>
		/// <param name="singleton">Whether a singleton instance of RedMan should be used</param>
		/// <param name="controller">Handle to the singleton controller instance that instantiated this object; needed to 
		/// be able to find out if UIA is enabled etc.</param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		[SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
		protected RedirectionManagerBase(uint SessionId, InteropCallback callbacks, string chName, Win32WindowHandle parent, bool singleton, Controller controller)
		{
			// With singleton set, only the instance that creates the Global event for this window
			// handle and channel keeps running. A second instance, a zero window handle or a
			// failed create starts with KeepAlive false.
			using (TraceEntryExit())
			{
				TraceInformation("Entry with session id {0}, channel {1}, singleton {2}", SessionId, chName, singleton);

				// Member Fields
				sessionId           = SessionId;
				interopCallbacks    = callbacks;
				ChannelName         = chName;
				parentHandle        = parent;
				handleSessionMainWindow = IntPtr.Zero;
				evtName             = "";
				_Controller         = controller;

				// In legacy mode _cancelTokenSource stays null, so the non-legacy members that use
				// it must not run in that mode.
				if (IsLegacyBehaviorEnabled)
				{
					readAsyncCallback   = LegacyOnCompletedRead;
					writeAsyncCallback  = LegacyOnCompletedWrite;
					readLock            = new object();
				}
				else
				{
					_cancelTokenSource = new CancellationTokenSource();
				}

				// Create the event to make this session singleton
				// The event is created in the session 0 namespace
				bool continueOperation = false;
				if (singleton == true)
				{
					// First, get the main window handle for the session; need that for uniqueness
					if (Callbacks != null && Callbacks.GetSessionMainWindow != null)
					{
						handleSessionMainWindow = Callbacks.GetSessionMainWindow(sessionId);
					}

					if (handleSessionMainWindow != IntPtr.Zero)
					{
						// Build event name using the main session window handle
						evtName = @"Global\ObrotroRedirectionManager-";
						evtName += handleSessionMainWindow.ToString() + "-" + ChannelName.Trim();

						TraceInformation("Use event {0} to enforce singleton", evtName);

						try
						{
							evtHandleSessionRedirManagerRunning = new EventWaitHandle(false, EventResetMode.ManualReset, evtName, out evtCreatedNew);
							TraceInformation("Event {0}", (evtCreatedNew == true) ? "is new" : "already exists");
							continueOperation = evtCreatedNew;
						}
						catch (Exception ex)
						{
							continueOperation = false;
							TraceInformation("Exception occurred while creating the event: {0}", ex.Message);
						}
					}
					else
					{
						continueOperation = false;
					}
				}
				else
				{
					continueOperation = true;
				}

				if (IsLegacyBehaviorEnabled)
				{
					LegacyKeepAlive = continueOperation;
				}
				else if (!continueOperation)
				{
					// A cancelled source makes KeepAlive false from the start, so RunAsyncImpl
					// returns before its loop.
					_cancelTokenSource.Cancel();
				}

				TraceInformation("Exit (KeepAlive {0})", KeepAlive);
			}
		}

		/// <summary>
		/// A property wrapper to indicate whether or not the RedirectionManagerBase is trying to stay alive
		/// and establish a connection with the Virtual Channel.
		/// </summary>
		protected bool KeepAlive
		{
			get 
			{
				if (!IsLegacyBehaviorEnabled)
				{
					return !_cancelTokenSource.IsCancellationRequested;
				}
				else
				{
					return LegacyKeepAlive;
				}
			}
		}

		/// <summary>
		/// The channel name
		/// </summary>
		public string ChannelName { get; private set; }
		/// <summary>
		/// A property wrapper for the named pipe's name
		/// </summary>
		protected string PipeName { get; private set; }

		/// <summary>
		/// A property wrapper for the passed in callbacks.
		/// </summary>
		public InteropCallback Callbacks
		{
			get { return interopCallbacks; }
		}

		/// <summary>
		/// A property wrapper for the parent window handle.
		/// </summary>
		public Win32WindowHandle Parent 
		{ 
			get { return parentHandle; } 
		}

		/// <summary>
		/// A property wrapper for the session id.
		/// </summary>
		public uint SessionId
		{
			get { return sessionId; }
		}

		/// <summary>
		/// Gets whether this manager is in active state or inactive state.
		/// It is possible for manager to not be running, but still be in active state.
		/// In active state the manager can perform redirection and communicate with the server.
		/// In inactive state the manager can not perform redirection nor communicate with the server.
		/// </summary>
		/// <returns></returns>
		public bool IsActive()
		{
			return isActive;
		}

#pragma warning restore 1573
		/// <summary>
		/// Registers the callback handler function for the given event code.
		/// </summary>
		/// <param name="code">The managed event code.</param>
		/// <param name="ptrNativeFunction">The callback handler function to register.</param>
		public void RegisterEventHandler(ManagerEventHandler code, System.IntPtr ptrNativeFunction)
		{
			Type typeOfDelegate = null;

			switch (code)
			{
				case ManagerEventHandler.OnStatusChanged:
					typeOfDelegate = typeof(Delegate_for_OnStatusChanged);
					break;

				case ManagerEventHandler.OnStopped:
					typeOfDelegate = typeof(Delegate_for_OnStopped);
					break;
			}

			// Any other code leaves typeOfDelegate null, and GetDelegateForFunctionPointer then
			// throws.
			System.Delegate nativeCallback = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, typeOfDelegate);
			RegisterEventHandler(code, nativeCallback);
		}
#pragma warning restore 1573

#pragma warning restore 1573
		/// <summary>
		/// Registers the callback handler function for the given event code.
		/// </summary>
		/// <param name="code">The managed event code.</param>
		/// <param name="method">A function to register as the callback handler for the given event code.</param>
		public void RegisterEventHandler(ManagerEventHandler code, System.Delegate method)
		{
			switch (code)
			{
				case ManagerEventHandler.OnStatusChanged:
					// The cast throws InvalidCastException if the delegate type does not match the
					// code. Other codes are ignored.
					StatusActiveChanged += (Delegate_for_OnStatusChanged)method; break;

				case ManagerEventHandler.OnStopped:
					Stopped += (Delegate_for_OnStopped)method; break;
			}
		}
#pragma warning restore 1573
		/// <summary>
		/// A method to start the go procedure.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public async void RunAsync()
		{
			if (IsLegacyBehaviorEnabled)
			{
				// Runs synchronously and blocks the calling thread until LegacyKeepAlive is
				// cleared.
				LegacyGo();
			}
			else
			{
				await RunAsyncImpl();
			}
		}

		protected async System.Threading.Tasks.Task RunAsyncImpl()
		{
			using (TraceEntryExit())
			{
				if (ChannelName == Constants.VC_INVALID)
				{
					TraceInformation("Not using NP for manager: [ManagerType: {0}]", this.GetType());
					return;
				}

				// Initialize a task completion source that can only return 0 that will signal cancellation
				_CancelTsc = new TaskCompletionSource<int>(); 
				_WaitForCancelAsync = _CancelTsc.Task;
				// The source completes once, on cancel, so every WhenAny against it returns on
				// Stop even if the other task ignores the token. If the token is already
				// cancelled, Register runs the callback at once.
				_cancelTokenSource.Token.Register(() => _CancelTsc.SetResult(0));

				while (KeepAlive)
				{
					try
					{
						TraceInformation("Attempt to establish pipe connection: [ManagerType: {0}]", this.GetType());

						// WhenAny does not rethrow a cancelled inner task, so KeepAlive is checked
						// next instead of relying on an exception.
						await Task.WhenAny(WaitForChannelReadyAsync(_cancelTokenSource.Token), _WaitForCancelAsync);
						if (!KeepAlive) return;

						// This time invocation is to handle ACR in case where the session window handle has changed
						IntPtr currSessionWindowHandle = Callbacks.GetSessionMainWindow(sessionId);

						if (currSessionWindowHandle != IntPtr.Zero && currSessionWindowHandle != handleSessionMainWindow)
						{
							evtName = @"Global\ObrotroRedirectionManager-";
							evtName += currSessionWindowHandle.ToString() + "-" + ChannelName.Trim();

							TraceInformation("Found different session window handles, possibly due to ACR: [old:{0}, new:{1}]" , handleSessionMainWindow, currSessionWindowHandle);

							// Close existing event if we had one
							if (evtHandleSessionRedirManagerRunning != null)
							{
								evtHandleSessionRedirManagerRunning.Close();
							}

							evtHandleSessionRedirManagerRunning = new EventWaitHandle(false, EventResetMode.ManualReset, evtName, out evtCreatedNew);

							// Remember the new handle
							handleSessionMainWindow = currSessionWindowHandle;
						}

						await Task.WhenAny(WaitForNamedPipeReadyAsync(_cancelTokenSource.Token), _WaitForCancelAsync);
						if (!KeepAlive) return;

						// Start initiation from the VC Host - Connection. This could be away from the client with ICA launch.
						TraceInformation("Signaling the virtual channel to create the communication channel");
						// This call is synchronous. Stop may arrive while it runs, hence the check
						// on the next line.
						bool connChannelCreated = Callbacks.CreateChannelComms(SessionId, ChannelName, PipeName);
						if (!KeepAlive) return;

						if (!connChannelCreated)
						{
							TraceWarning("Channel wasn't created");
							// The finally block still runs: after a 200 ms delay it closes this
							// pipe, and the next iteration creates a pipe with a new name.
							continue;
						}

						// Create File stream over the pipe from the VC (Connection)
						TraceInformation("Creating file stream over pipe");
						pipeFStream = new FileStream(pipeHandle, FileAccess.ReadWrite, 1024, true);

						//  Initial state update.
						PipeStateChange(true);

						// Start receive loop
						await Task.WhenAny(ReceiveLoopAsync(_cancelTokenSource.Token), _WaitForCancelAsync);

						PipeStateChange(false);

						// If shutdown requested, exit loop
						if (!KeepAlive) return;
					}
					catch (Exception ex)
					{
						TraceError("Exception occurred: {0}", ex.Message);
						PipeStateChange(false);
						continue;
					}
					finally
					{
						// Add a slight delay to prevent issues with frequent pipe closings
						await Task.Delay(200);

						// Close the pipe
						if (pipeHandle != null)
						{
							TraceInformation("Closing the named pipe: [handle: {0}]", pipeHandle.DangerousGetHandle().ToInt64());
							UnsafeNamedPipe.ClosePipe(pipeHandle);
							// Setting these to null makes WaitForNamedPipeStreamReady wait for the
							// next connection's stream. It also lets TransmitData's closed-pipe
							// check pass between connections.
							pipeHandle = null;
						}

						// Close the file stream
						if (pipeFStream != null)
						{
							TraceInformation("Disposing of the file stream");
							pipeFStream.Dispose();
							pipeFStream = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Waits until the VC architecture is ready
		/// </summary>
		/// <returns></returns>
		private async System.Threading.Tasks.Task WaitForChannelReadyAsync(System.Threading.CancellationToken cancelToken)
		{
			while (KeepAlive && Callbacks.GetGlobalChannelNumber(SessionId, ChannelName) == 0)
			{
				TraceInformation("Waiting for VC to have loaded");
				await Task.Delay(1000, cancelToken);
			}
		}

		/// <summary>
		/// Creates the named pipe for the VC to use
		/// </summary>
		/// <param name="cancelToken"></param>
		/// <returns></returns>
		private async System.Threading.Tasks.Task WaitForNamedPipeReadyAsync(System.Threading.CancellationToken cancelToken)
		{
			do
			{
				// The hex tick count gives each attempt a new name. PipeName is read later by
				// CreateChannelComms and in trace messages.
				PipeName = @"\\.\pipe\ObrotroRedirectionManager-" + ChannelName.Trim() + "-0x" + Convert.ToString(DateTime.Now.Ticks, 16);
				TraceInformation("Attempting to create pipe {0}", PipeName);
				pipeHandle = UnsafeNamedPipe.CreateVCPipe(PipeName);
				// The delay runs even after a successful create. Cancellation throws here, and the
				// caller's WhenAny absorbs it.
				await Task.Delay(200, cancelToken);
			} while (KeepAlive && pipeHandle.IsInvalid);

			TraceInformation("Named pipe created: [handle: {0}]", pipeHandle.DangerousGetHandle().ToInt64());
		}

		/// <summary>
		/// Checks if the pipe file stream has been initialized and waits otherwise
		/// </summary>
		/// <returns></returns>
		private bool WaitForNamedPipeStreamReady(int timeoutMilliseconds = 5000)
		{
			// Polls every 50 ms; the default allows up to 100 polls. Returns false once the
			// timeout has been reached, so a timeout of 0 or less always returns false.
			int timeWaitedMs = 0;
			int diffMs = 50;
			while (timeWaitedMs < timeoutMilliseconds && pipeFStream == null)
			{
				System.Threading.Thread.Sleep(diffMs);
				timeWaitedMs += diffMs;
			}

			return timeWaitedMs < timeoutMilliseconds;
		}

		/// <summary>
		/// The infinite receive loop of the pipe for processing messages.
		/// </summary>
		private async System.Threading.Tasks.Task ReceiveLoopAsync(System.Threading.CancellationToken cancelToken)
		{
			using (TraceEntryExit())
			{
				try
				{
					while (KeepAlive)
					{
						// Read messages from the pipe.
						var readMessageTask = ReadMessageAsync(cancelToken);

						// If the read faulted, Result throws an AggregateException. The catch
						// below handles it, and the loop ends.
						await Task.WhenAny(readMessageTask, _WaitForCancelAsync);
						if (!KeepAlive) return;

						// Give the data to the derived classes.
						// ProcessData still wants a byte array despite also being awaited just above
						ProcessData(readMessageTask.Result);
					}
				}

				// Display the exception and end the receive loop.
				catch (Exception ex)
				{
					TraceError("Exception: {0}", ex.Message);
				}
			}
		}

		/// <summary>
		/// Reads a single XML message off of the pipe stream
		/// </summary>
		private async System.Threading.Tasks.Task<byte[]> ReadMessageAsync(System.Threading.CancellationToken cancelToken)
		{
			using (TraceEntryExit())
			{
				try
				{
					// Check if the pipe is still valid.
					if (pipeHandle.IsClosed)
					{
						throw new Exception("Pipe handle is closed: [PipeName: " + PipeName + "]");
					}

					// Read <Size> element from the pipe which is of a fixed length
					TraceInformation("Attempt to read <Size> element from pipe: [PipeName: {0}, Size: {1} bytes]", PipeName, SizeInfoLength);
					var readSizeTask = ReadAsync(SizeInfoLength, cancelToken);
					await Task.WhenAny(readSizeTask, _WaitForCancelAsync);
					// Null is returned only when cancelled; the caller checks KeepAlive before it
					// uses the result.
					if (!KeepAlive) return null;

					// Get the size
					var sizeBuffer = readSizeTask.Result.buffer;
					if (readSizeTask.Result.bytesRead != SizeInfoLength)
					{
						throw new Exception("The <Size> element was not large enough: [PipeName: " + PipeName + "]");
					}
					// 0 means no <Size> element or no text in it. A value at or above 0x80000000
					// parses as negative, so the check below rejects both cases.
					int size = ParseSize(sizeBuffer);

					// Check whether valid size
					if (size <= 0)
					{
						throw new Exception("The parsed <Size> element is not a positive integer: [PipeName: " + PipeName + "]");
					}

					// Read data of indicated size
					TraceInformation("Attempt to read data element from pipe: [PipeName: {0}, Size: {1} bytes]", PipeName, size);
					var readDataTask = ReadAsync(size, cancelToken);
					await Task.WhenAny(readDataTask, _WaitForCancelAsync);
					if (!KeepAlive) return null;

					// Get the data
					var dataBuffer = readDataTask.Result.buffer;
					if (readDataTask.Result.bytesRead != size)
					{
						throw new Exception("Read fewer bytes than the announced size from the pipe: [PipeName: " + PipeName + "]");
					}

					return dataBuffer;
				}
				catch (Exception ex)
				{
					TraceError("Exception: {0}", ex.Message);

					// Fix up flags.
					PipeStateChange(false);

					// Pass the exception up to end receive operations.
					throw;
				}
			}
		}

		/// <summary>
		/// Reads the specified number of bytes into a buffer
		/// </summary>
		/// <param name="count">The number of bytes to read</param>
		/// <returns>A buffer filled with the read bytes</returns>
		private async System.Threading.Tasks.Task<(byte[] buffer, int bytesRead)> ReadAsync(int count, System.Threading.CancellationToken cancelToken)
		{
			byte[] buffer = new byte[count];
			int bytesRead = 0;
			int read;
			// Stops early when a read returns 0 (end of stream). Callers detect a short read by
			// comparing bytesRead with count.
			while (bytesRead < count && (read = await pipeFStream.ReadAsync(buffer, bytesRead, count - bytesRead, cancelToken)) > 0)
			{
				bytesRead += read;
			}
			return (buffer, bytesRead);
		}

		private int ParseSize(byte[] buffer)
		{
			using (MemoryStream sizeStream = new MemoryStream(buffer))
			{
				using (XmlReader sizeReader = XmlReader.Create(sizeStream))
				{
					int returnSize = 0;
					if (sizeReader.ReadToDescendant("Size"))
					{
						if (sizeReader.Read())
						{
							// The base-16 conversion accepts the 0x prefix: "0x0000001A" gives 26.
							// Non-hex text throws FormatException.
							returnSize = Convert.ToInt32(sizeReader.Value, 16);
						}
					}

					return returnSize;
				}
			}
		}

		/// <summary>
		/// A method to transmit data down the pipe.
		/// </summary>
		/// <param name="data">The data to transmit.</param>
		protected void TransmitData(string data)
		{
			using (TraceEntryExit())
			{
				// A null handle, as between connections, passes this check, and the stream wait
				// below handles it.
				if (pipeHandle?.IsClosed == true)
				{
					TraceError("Closed pipe detected");
					PipeStateChange(false);
					return;
				}

				if (KeepAlive)
				{
					// Blocks the calling thread for up to 5 seconds while a connection is being
					// set up.
					if (!WaitForNamedPipeStreamReady())
					{
						TraceWarning("Pipe not ready detected [channel: {0}]", ChannelName);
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
		/// A method to transmit data down the pipe.
		/// </summary>
		/// <param name="data">The data to transmit.</param>
		protected void TransmitDataImpl(string data)
		{
			void WriteImpl(byte[] buffer)
			{
				// pipeFStream.WriteAsync can throw when the pipe is about to get disconnected (e.g. third tap)
				// so we are reverting back to a sync call, as this is a rare visualization channel
				pipeFStream.Write(buffer, 0, buffer.Length);
				pipeFStream.Flush();
			}

			if (KeepAlive)
			{
				try
				{
					// Format a correct 'size' tag.
					StringBuilder temp = new StringBuilder();
					temp.Append("<Size>0x");
					// Counts UTF-8 bytes, not characters: "é" is one character but two bytes,
					// giving 0x00000002. X8 keeps the header at 23 bytes.
					temp.Append(Encoding.UTF8.GetByteCount(data).ToString("X8", System.Globalization.NumberFormatInfo.InvariantInfo));
					temp.Append("</Size>");
					temp.Append(data);
					// Header and payload go out in a single write, so they reach the pipe next to
					// each other.
					WriteImpl(Encoding.UTF8.GetBytes(temp.ToString()));
				}
				catch (Exception ex)
				{
					TraceError("Exception: {0}", ex.Message);

					PipeStateChange(false);
				}
			}
		}

		/// <summary>
		/// A method to stop communicating with the host.
		/// </summary>
		public virtual void Stop()
		{
			using (TraceEntryExit())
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
		/// A method to stop communicating with the host.
		/// </summary>
		public virtual void StopImpl()
		{
			using (TraceEntryExit())
			{
				// Signal to end communication and disallow receive thread to start again.
				try
				{
					// This runs the callback registered in RunAsyncImpl, which completes
					// _CancelTsc and releases every pending WhenAny. After Dispose, Cancel throws,
					// and the catch handles that.
					_cancelTokenSource.Cancel();
				}
				catch (Exception exc)
				{
					TraceError("Exception communicating cancellation request: {0}", exc.Message);
				}

				PipeStateChange(false);
			}
		}
#pragma warning restore 1573

		/// <summary>
		/// A method to display a window using RedMan as the owner and parent window.
		/// </summary>
		/// <param name="owner">
		/// The owner window whose message pump blocked until the window is displayed.
		/// </param>
		/// <param name="text">The text to display in the body of the window.</param>
		/// <param name="caption">The text to display in the title bar of the window.</param>
		/// <param name="buttons">One of the <see cref="System.Windows.Forms.MessageBoxButtons"/> values that specifies which buttons to display on the message box.</param>
		/// <param name="icon">One of the <see cref="System.Windows.Forms.MessageBoxIcon"/> values that specifies which icon (picture) to display in the message box.</param>
		protected void ShowPopup(System.Windows.Forms.IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			using (TraceEntryExit())
			{
				TraceInformation("Text: {0}", text);

				// Must not be called after Dispose, which sets _Controller to null.
				if (_Controller.IsDesktopViewer == false)
				{
					TraceInformation("RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode on");
					if (interopCallbacks != null && interopCallbacks.StartOrEndSeamlessModalMode != null)
					{
						interopCallbacks.StartOrEndSeamlessModalMode(SessionId, true);
					}
				}

				// The manager reports inactive while the modal box is up; MessageBox.Show blocks
				// until it is closed. Subscribers are notified on the calling thread both times.
				isActive = false;
				OnStatusActiveChanged();

				MessageBox.Show(owner, text, caption, buttons, icon);

				isActive = true;
				OnStatusActiveChanged();

				if (_Controller.IsDesktopViewer == false)
				{
					TraceInformation("RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode off");
					if (interopCallbacks != null && interopCallbacks.StartOrEndSeamlessModalMode != null)
					{
						interopCallbacks.StartOrEndSeamlessModalMode(SessionId, false);
					}
				}
			}
		}

		/// <summary>
		/// A method to display a window using RedMan as the owner and parent window.
		/// </summary>
		/// <param name="owner">
		/// The owner window whose message pump blocked until the window is displayed.
		/// </param>
		/// <param name="text">The text to display in the body of the window.</param>
		/// <param name="caption">The text to display in the title bar of the window.</param>
		/// <param name="buttons">One of the <see cref="System.Windows.Forms.MessageBoxButtons"/> values that specifies which buttons to display on the message box.</param>
		/// <param name="icon">One of the <see cref="System.Windows.Forms.MessageBoxIcon"/> values that specifies which icon (picture) to display in the message box.</param>
		protected DialogResult ShowDialog(System.Windows.Forms.IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			using (TraceEntryExit())
			{
				TraceInformation("Text: {0}", text);

				if (_Controller.IsDesktopViewer == false)
				{
					TraceInformation("RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode on");
					if (interopCallbacks != null && interopCallbacks.StartOrEndSeamlessModalMode != null)
					{
						interopCallbacks.StartOrEndSeamlessModalMode(SessionId, true);
					}
				}

				// Same sequence as ShowPopup, except that the box's result is returned.
				isActive = false;
				OnStatusActiveChanged();

				DialogResult result = MessageBox.Show(owner, text, caption, buttons, icon);

				isActive = true;
				OnStatusActiveChanged();

				if (_Controller.IsDesktopViewer == false)
				{
					TraceInformation("RedirectionManagerBase::ShowPopup : not using desktop viewer, turn modal mode off");
					if (interopCallbacks != null && interopCallbacks.StartOrEndSeamlessModalMode != null)
					{
						interopCallbacks.StartOrEndSeamlessModalMode(SessionId, false);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// A method to notify the registeree that the RedirectionManagerBase object's active status has been
		/// altered.
		/// </summary>
		protected void OnStatusActiveChanged()
		{
			using (TraceEntryExit())
			{
				if (StatusActiveChanged == null)
					return;

				StatusActiveChanged(sessionId);
			}
		}

		/// <summary>
		/// A method to notify the RedMan instantiated Tom that RedMan has finished execution; required
		/// for some protocols.
		/// </summary>
		protected void OnStopped()
		{
			using (TraceEntryExit())
			{
				if (Stopped == null)
					return;

				Stopped(sessionId);
			}
		}

		/// <summary>
		/// A method to dispose of the object.
		/// </summary>
		/// <param name="disposing">
		/// If the object should dispose of managed resources, or leave this to the GC.
		/// In this case, there are no OS handles that would warrant user intervention if deterministic clean-up is not required.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			using (TraceEntryExit())
			{
				TraceInformation("Disposing: {0}", disposing);

				// Remove Singleton Controller reference, as we disposing the controller would cause an exception
				// as we properly dispose Controller instance before g_controller is nulled
				_Controller = null;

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
		/// A method to dispose of the object.
		/// </summary>
		/// <param name="disposing">
		/// If the object should dispose of managed resources, or leave this to the GC.
		/// In this case, there are no OS handles that would warrant user intervention if deterministic clean-up is not required.
		/// </param>
		private void DisposeImpl(bool disposing)
		{
			using (TraceEntryExit())
			{
				if (disposing)
				{
					// Only the non-legacy source is disposed here. Cancellation is left to Stop,
					// so Stop should come first.
					_cancelTokenSource?.Dispose();

					// Close the session event when manager is disposed
					evtHandleSessionRedirManagerRunning?.Close();
					evtHandleSessionRedirManagerRunning = null;
				}
			}
		}

		/// <summary>
		/// A method to dispose of the object.
		/// </summary>
		public virtual void Dispose()
		{
			using (TraceEntryExit())
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}
	}
}
