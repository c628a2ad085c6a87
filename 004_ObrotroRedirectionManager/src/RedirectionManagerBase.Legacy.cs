using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace Obrotro.RedirectionManager
{
	partial class RedirectionManagerBase
	{
		/// <summary>
		/// Set once per process by the static constructor, so every instance takes the same path:
		/// the Legacy* methods, or the task-based methods in the main file.
		/// </summary>
		private static bool IsLegacyBehaviorEnabled { get; }

		private readonly AsyncCallback readAsyncCallback;
		private readonly AsyncCallback writeAsyncCallback;
		private readonly object readLock;

		static RedirectionManagerBase()
		{
			using (TraceEntryExit())
			{
				bool legacyOperation = false;

				try
				{
					// A missing key or value gives the default 0, so legacy mode is off. A stored
					// value whose type is not int makes the cast throw, which the catch below also
					// turns into false.
					legacyOperation = GetFromRegistry("SOFTWARE\\Obrotro\\XenDesktop\\DesktopViewer", "EnableLegacyBehavior", 0) != 0;
				}
				catch (Exception)
				{
					// Default to not using legacy code if registry key cannot be read
				}

                TraceInformation("EnableLegacyBehavior: {0}", legacyOperation);

				IsLegacyBehaviorEnabled = legacyOperation;
            }
        }

		/// <summary>
		/// A method to start the go procedure.
		/// </summary>
		private void LegacyGo()
		{
			using (TraceEntryExit())
			{
				// Check that the channel name is valid.
				if (ChannelName.Length != 7)
				{
					TraceError("RedirectionManagerBase::Go : Invalid channel name");
					return;
				}

				// Establish communication loop.
				while (KeepAlive)
				{
					TraceInformation("RedirectionManagerBase::Go : Attempt to establish pipe connection");
					try
					{
						// Work synchronously to create the named pipe.
						// To begin with,  get the name of the pipe.
						TraceInformation("RedirectionManagerBase::Go : Attempt to establish pipe connection");
						// Polls once a second until the channel has a global number, and gives up
						// only when KeepAlive turns false.
						while (KeepAlive && Callbacks.GetGlobalChannelNumber(SessionId, ChannelName) == 0)
						{
							// Wait for VC to have loaded
							TraceInformation("RedirectionManagerBase::Go : Wait for VC to have loaded");
							Thread.Sleep(1000);
						}

						if (KeepAlive)
						{
							// This time invocation is to handle ACR in case where the session window handle has changed
							IntPtr currSessionWindowHandle = Callbacks.GetSessionMainWindow(sessionId);
							// The singleton event name includes the main window handle, so a new
							// handle (the ACR case) needs a new event. The old event is closed
							// first so its name is not held twice.
							if (currSessionWindowHandle != IntPtr.Zero && currSessionWindowHandle != handleSessionMainWindow)
							{
								evtName = @"Global\ObrotroRedirectionManager-";
								evtName += currSessionWindowHandle.ToString() + "-" + ChannelName.Trim();

								TraceInformation("RedirectionManagerBase::Go : Different main session window handle(Possibly ACR); create new EventWaitHandle; evtName = {0}", evtName);

								// Close existing event if we had one
								if (evtHandleSessionRedirManagerRunning != null)
								{
									evtHandleSessionRedirManagerRunning.Close();
								}

								evtHandleSessionRedirManagerRunning = new EventWaitHandle(false, EventResetMode.ManualReset, evtName, out evtCreatedNew);

								// Remember the new handle
								handleSessionMainWindow = currSessionWindowHandle;
							}

							string currPipeName;
							do
							{
								// Create the pipe for the VC to use.
								currPipeName = @"\\.\pipe\ObrotroRedirectionManager-" + ChannelName.Trim() + "-0x" + Convert.ToString(DateTime.Now.Ticks, 16);

								TraceInformation("RedirectionManagerBase::Go : Attempt to create pipe {0}", currPipeName);

								pipeHandle = UnsafeNamedPipe.CreateVCPipe(currPipeName);
								Thread.Sleep(200);
							}
							while (KeepAlive && pipeHandle.IsInvalid);

							if (KeepAlive)
							{
								// Start initiation from the VC Host - Connection. This could be away from the client with ICA launch.
								if (Callbacks.CreateChannelComms(SessionId, ChannelName, currPipeName))
								{
									// Create File stream over the pipe from the VC - Connection
									TraceInformation("RedirectionManagerBase::Go : Create file stream over pipe");
									// isAsync is true so that BeginRead and BeginWrite can be used
									// on the handle; the 1024-byte buffer is the same on both
									// paths.
									pipeFStream = new FileStream(pipeHandle, FileAccess.ReadWrite, 1024, true);

									//  Initial state update.
									PipeStateChange(true);
									// LegacyReceiveLoop returns only after an exception or once
									// KeepAlive is false, so the active and inactive notifications
									// always come as a pair.
									LegacyReceiveLoop();
									PipeStateChange(false);
								}
							}

							// Close the pipe if the manager class is not disposed.
							if (pipeHandle.IsClosed == false)
							{
								TraceInformation("RedirectionManagerBase::Go : Close pipe");
								UnsafeNamedPipe.ClosePipe(pipeHandle);
							}
						}
					}
					catch (Exception)
					{
						TraceError("RedirectionManagerBase::Go : Exception occurred");
						PipeStateChange(false);
						System.Threading.Thread.Sleep(1000);
					}
				}
			}
		}

		private bool LegacyKeepAlive { get; set; }

		/// <summary>
		/// The infinite receive loop of the pipe for processing messages.
		/// </summary>
		private void LegacyReceiveLoop()
		{
			using (TraceEntryExit())
			{
				try
				{
					while (KeepAlive)
					{
						// Read from the pipe.
						TraceInformation("RedirectionManagerBase::ReceiveLoop : Attempt to read size of data from pipe");
						// The <Size> header always has exactly SizeInfoLength (23) bytes. A
						// zero-byte read throws, and the catch below ends the loop.
						byte[] data = LegacyReadAsync(SizeInfoLength);

						if (KeepAlive)
						{
							// Make sure the pipe wasn't closed.
							if (data.Length == SizeInfoLength)
							{
								MemoryStream ms = new MemoryStream(data);
								XmlReader reader = XmlReader.Create(ms);

								if (reader.ReadToDescendant("Size"))
								{
									if (reader.Read())
									{
										// Hex parsing accepts the 0x prefix: "0x0000001A" gives
										// 26. A size of 0 makes LegacyReadAsync throw, which ends
										// the loop.
										int size = Convert.ToInt32(reader.Value, 16);

										TraceInformation("RedirectionManagerBase::ReceiveLoop : Attempt to read data ({0} bytes) from pipe", size);
										data = LegacyReadAsync(size);

										if (KeepAlive)
										{
											TraceInformation("RedirectionManagerBase::ReceiveLoop : send data ({0} bytes) for processing", data.Length);
											ProcessData(data);
										}
									}
								}
								ms.Close();
							}
						}
					}
				}

				// Display the exception and end the receive loop.
				catch (Exception ex)
				{
					TraceError("RedirectionManagerBase::ReceiveLoop : Exception occurred - {0}", ex.Message);
				}
			}
		}

		/// <summary>
		/// The callback function on the asynchronous read to handle proper exception circumstances.
		/// If the exception is not caught here the client will crash on receive loop end.
		/// </summary>
		/// <param name="asyncResult">The result of the asynchronous read operation.</param>
		private void LegacyOnCompletedRead(IAsyncResult asyncResult)
		{
			using (TraceEntryExit())
			{
				// Signal that we are done with the read, without it the worker thread will be stuck and the VC will not send app initiated channel closed event.
				Monitor.Enter(asyncResult.AsyncState);

				Monitor.Pulse(asyncResult.AsyncState);

				Monitor.Exit(asyncResult.AsyncState);
			}
		}

		/// <summary>
		/// The callback function on the write operation to complete pipe write operations and handle possible exceptions.
		/// </summary>
		/// <param name="asyncResult">The async result from the write operation.</param>
		private void LegacyOnCompletedWrite(IAsyncResult asyncResult)
		{
			using (TraceEntryExit())
			{
				try
				{
					pipeFStream.EndWrite(asyncResult);
				}
				catch
				{
					TraceError("RedirectionManagerBase::OnCompletedWrite : exception occurred while completing pipe write");
					PipeStateChange(false);
				}
			}
		}

		/// <summary>
		/// A method to begin asynchronously reading a number of bytes from the pipe stream.
		/// </summary>
		/// <param name="count">The number of bytes to read.</param>
		/// <returns>
		/// The data read from the pipe stream.
		/// </returns>
		private byte[] LegacyReadAsync(int count)
		{
			TraceInformation("RedirectionManagerBase::ReadAsync : Entry (count {0})", count);

			byte[] data;
			try
			{
				if (pipeHandle.IsClosed == false)
				{
					data = new byte[count];
					int offset = 0;

					while (offset < count)
					{
						// Taking the lock before BeginRead is what prevents the pulse from being
						// missed; do not move it after the call.
						Monitor.Enter(readLock);

						// Process the callback on a dedicated thread.
						IAsyncResult asyncResult = pipeFStream.BeginRead(data, offset, count - offset, readAsyncCallback, readLock);

						// Wait for data to attempt the read.
						Monitor.Wait(readLock);

						Monitor.Exit(readLock);

						try
						{
							// Ensure data was in the stream, the pipe won't block the reads.
							int bytesRead = pipeFStream.EndRead(asyncResult);
							// EndRead returning 0 means the other end closed. The empty array
							// makes this method throw, and that is how the caller's loop stops.
							if (bytesRead == 0)
							{
								data = new byte[0];
								PipeStateChange(false);
								break;
							}
							offset += bytesRead;
						}
						catch
						{
							PipeStateChange(false);
							break;
						}
					}
				}
				else
				{
					TraceError("RedirectionManagerBase::ReadAsync : closed pipe detected");
					PipeStateChange(false);
					data = new byte[0];
				}
			}
			catch
			{
				TraceError("RedirectionManagerBase::ReadAsync : exception occurred while begin pipe read");
				PipeStateChange(false);
				data = new byte[0];
			}

			// If the read failed, end the receive loop in a managed manner.
			if (data.Length == 0)
			{
				TraceError("RedirectionManagerBase::ReadAsync : received zero bytes of data; Throwing exception to end receive loop");
				// Every failure path ends here with an empty array, so callers see either a full
				// count of bytes or an exception.
				throw new Exception("Zero Length Result Exception");
			}

			return data;
		}

		/// <summary>
		/// A method to transmit data down the pipe.
		/// </summary>
		/// <param name="data">The data to transmit.</param>
		private void LegacyTransmitData(string data)
		{
			using (TraceEntryExit())
			{
				// If the client has terminated.
				if (KeepAlive)
				{
					StringBuilder sb = new StringBuilder();

					// Convert data to a byte array.
					byte[] buffer = Encoding.UTF8.GetBytes(data);

					TraceInformation("Data Length: {0}", buffer.Length);

					// Format a correct 'size' tag.
					sb.Append("<Size>0x");
					// X8 always gives eight hex digits, so the header keeps the fixed
					// SizeInfoLength the reader expects. The length counts UTF-8 bytes, not
					// characters.
					sb.Append(buffer.Length.ToString("X8", System.Globalization.NumberFormatInfo.InvariantInfo));
					sb.Append("</Size>");
					sb.Append(data);

					LegacyWriteAsync(sb.ToString());
				}
			}
		}

		/// <summary>
		/// A method to begin asynchronously writing a byte array to the pipe stream.
		/// </summary>
		/// <param name="data">The data to write.</param>
		private void LegacyWriteAsync(string data)
		{
			using (TraceEntryExit())
			{
				try
				{
					if (pipeHandle.IsClosed == false)
					{
						byte[] buffer = Encoding.UTF8.GetBytes(data);
						// No state object is passed. Completion and errors are handled only in
						// LegacyOnCompletedWrite, which reports a failure as inactive.
						pipeFStream.BeginWrite(buffer, 0, buffer.Length, writeAsyncCallback, null);
					}
					else
					{
						PipeStateChange(false);
						TraceError("RedirectionManagerBase::WriteAsync : closed pipe detected");
					}
				}
				catch
				{
					TraceError("RedirectionManagerBase::WriteAsync : exception occurred while begin pipe write");
					PipeStateChange(false);
				}
			}
		}

		/// <summary>
		/// A method to stop communicating with the host.
		/// </summary>
		private void LegacyStop()
		{
			using (TraceEntryExit())
			{
				if (pipeFStream != null)
				{
					try
					{
						pipeFStream.Close();
					}
					catch (Exception)
					{
						TraceError("RedirectionManagerBase::Stop : exception occurred while closing the pipe");
					}
				}

				PipeStateChange(false);

				// Signal to end communication and disallow receive thread to start again.
				LegacyKeepAlive = false;
			}
		}

		/// <summary>
		/// A method to dispose of the object.
		/// </summary>
		/// <param name="disposing">
		/// If the object should dispose of managed resources, or leave this to the GC.
		/// In this case, there are no OS handles that would warrant user intervention if deterministic clean-up is not required.
		/// </param>
		/// <remarks>
		/// If an exception is generated, it just means the object being destroyed is likely not the singleton controller, and 
		/// thus it is allowed to destroy on the GC thread regardless.
		/// If the object is destroyed using the deterministic method (singleton controller), it might not be the proper thread
		/// to run the Dispose method on. But it is still desireable for the object to get destroyed.
		/// </remarks>
		private void LegacyDispose(bool disposing)
		{
			using (TraceEntryExit())
			{
				if (pipeFStream != null)
				{
					pipeFStream.Dispose();
				}

				// Close session event as manager is being disposed
				if (evtHandleSessionRedirManagerRunning != null)
				{
					evtHandleSessionRedirManagerRunning.Close();
					evtHandleSessionRedirManagerRunning = null;
				}
			}
		}

		/// <summary>
		/// Reads a value from the machine registry, falling back to the user registry.
		/// </summary>
		/// <param name="subkey">The registry key path.</param>
		/// <param name="name">The value name.</param>
		/// <param name="defaultValue">The value returned when no entry exists.</param>
		internal static T GetFromRegistry<T>(string subkey, string name, T defaultValue = default(T))
		{
			// The machine hive takes precedence; the user hive is read only when the machine value
			// is absent. A value of a different type than T makes the cast throw
			// InvalidCastException.
			using (RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(subkey))
			{
				object value = machineKey?.GetValue(name);
				if (value == null)
				{
					using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(subkey))
					{
						value = userKey?.GetValue(name);
					}
				}

				return (T)(value ?? (object)defaultValue);
			}
		}
	}
}
