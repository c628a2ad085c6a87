/*
 * Implements the legacy, thread-blocking pipe transport of the redirection manager, chosen once
 * per process by a registry flag that the static constructor reads. LegacyGo loops while
 * LegacyKeepAlive holds: it waits for the virtual channel number to become non-zero, refreshes the
 * named singleton event if the session main window changed, creates a uniquely named pipe, asks
 * the callbacks to open the channel end, and then runs LegacyReceiveLoop until a read fails. Each
 * message is a fixed-length <Size>0xXXXXXXXX</Size> header followed by that many payload bytes,
 * and LegacyTransmitData builds the same framing for outgoing text. Reads block on readLock until
 * LegacyOnCompletedRead pulses it. LegacyStop closes the stream and clears LegacyKeepAlive so that
 * LegacyGo stops reconnecting.
 */
namespace Obrotro.RedirectionManager.Manager.Common
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using Microsoft.Win32;
    using System.Text;
    using System.Xml;
    using System.Threading;
    using Diagnostics.Tracing;

    /// <summary>
    ///  Methods to be deprecated.
    /// </summary>
    public abstract partial class RedirectionManagerBase
    {
        static RedirectionManagerBase()
        {
            // The header always carries eight hex digits, so its length is fixed: 6 for "<Size>",
            // 2 for "0x", 8 digits and 7 for "</Size>" give 23 characters, and being ASCII they
            // are also 23 UTF-8 bytes; every reader fetches exactly this many bytes for a header.
            SizeInfoLength = "<Size>0x12345678</Size>".Length;

            using (Trace.Entry())
            {
                var LegacyBehaviorEnabled = false;
                // Any failure while reading the value, such as a stored type that is not an int
                // making the cast throw, leaves the flag false.
                try
                {
                    LegacyBehaviorEnabled = GetRegistryValue<int>(@"SOFTWARE\Obrotro\XenDesktop\DesktopViewer", @"EnableLegacyBehavior", 0) != 0;
                }
                catch (Exception)
                {
                }
                Log.Trace($"EnableLegacyBehavior: {LegacyBehaviorEnabled}");
                IsLegacyBehaviorEnabled = LegacyBehaviorEnabled;
            }
        }

        #region Legacy behavior
        /// <summary>
        /// Set only in the static constructor, so a registry change takes effect only in a new
        /// process, and it selects the legacy or task-based path for every instance.
        /// </summary>
        private static bool IsLegacyBehaviorEnabled {
            get;
        }

        /// <summary>
        /// Launches the Redirection Manager instance
        /// </summary>
        private void LegacyGo()
        {
            using (Trace.Entry())
            {
                // Only channel names of exactly seven characters are accepted; any other length
                // logs an error and returns without connecting.
                if (this.ChannelName.Length == 7)
                {
                    // Each pass sets up one pipe session; after the session ends or throws, the
                    // loop builds a new pipe, and only clearing LegacyKeepAlive ends it.
                    while (this.LegacyKeepAlive)
                    {
                        Log.Trace("RedirectionManagerBase::Go : Attempt to establish pipe connection");

                        try
                        {
                            Log.Trace("RedirectionManagerBase::Go : Attempt to establish pipe connection");

                            // Wait for the virtual channel to be loaded.
                            while (this.LegacyKeepAlive && Callbacks.GetGlobalChannelNumber(SessionId, ChannelName) == 0)
                            {
                                Log.Trace("RedirectionManagerBase::Go : Wait for VC to have loaded");
                                // Polls once per second, and it also stops when LegacyKeepAlive is
                                // cleared, which the check below then catches.
                                Thread.Sleep(1000);
                            }

                            if (this.LegacyKeepAlive)
                            {
                                IntPtr hSessionMainWindow = (IntPtr)this.Callbacks.GetSessionMainWindow(this.sessionId);
                                // A changed main window handle gets a new event whose name embeds
                                // it in decimal, e.g. handle 4660 with channel "ABCDEFG" gives
                                // Global\ObrotroRedirectionManager-4660-ABCDEFG; the previous
                                // event is closed first.
                                if (hSessionMainWindow != IntPtr.Zero && (IntPtr)hSessionMainWindow != this.handleSessionMainWindow)
                                {
                                    this.evtName = "Global\\ObrotroRedirectionManager-";
                                    this.evtName += hSessionMainWindow + "-" + ChannelName.Trim();
                                    Log.Trace($"RedirectionManagerBase::Go : Different main session window handle(Possibly ACR); create new EventWaitHandle; evtName = {this.evtName}");

                                    if (this.evtHandleSessionRedirManagerRunning != null)
                                    {
                                        this.evtHandleSessionRedirManagerRunning.Close();
                                    }
                                    this.evtHandleSessionRedirManagerRunning = new EventWaitHandle(false, EventResetMode.ManualReset, this.evtName, out this.evtCreatedNew);
                                    this.handleSessionMainWindow = hSessionMainWindow;
                                }

                                // Construct the pipe handle
                                string pipeName;
                                do
                                {
                                    // The tick count in hex makes every attempt a fresh name;
                                    // attempts repeat every 200 ms until the handle is valid or
                                    // LegacyKeepAlive is cleared, in which case the check below
                                    // skips CreateChannelComms.
                                    pipeName = @"\\.\pipe\" + "ObrotroRedirectionManager-" + ChannelName.Trim() + "-0x" + Convert.ToString(DateTime.Now.Ticks, 16);
                                    Log.Trace($"RedirectionManagerBase::Go : Attempt to create pipe {pipeName}");
                                    pipeHandle = UnsafeNamedPipe.CreateVCPipe(pipeName);
                                    Thread.Sleep(200);
                                } while (LegacyKeepAlive && pipeHandle.IsInvalid);

                                // Create the communication channel by opening the pipe handle on the virtual channel side
                                // Ask the host rendering manager to load its end of the pipes
                                if (this.LegacyKeepAlive && Callbacks.CreateChannelComms(SessionId, ChannelName, pipeName))
                                {
                                    Log.Trace("RedirectionManagerBase::Go : Create file stream over pipe");
                                    // The stream is opened only after the other side has been
                                    // asked to connect, and PipeStateChange(true) and (false)
                                    // bracket the receive loop so the subclass sees an active pipe
                                    // only while receiving.
                                    pipeFStream = UnsafeNamedPipe.OpenStream(pipeHandle);
                                    this.PipeStateChange(true);
                                    LegacyReceiveLoop();
                                    this.PipeStateChange(false);
                                }

                                // The handle is closed whether or not the channel was created, so
                                // every retry starts with a new pipe.
                                if (!pipeHandle.IsClosed)
                                {
                                    Log.Trace("RedirectionManagerBase::Go : Close pipe");
                                    UnsafeNamedPipe.ClosePipe(pipeHandle);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure ends this attempt; the pipe is reported inactive and the
                            // loop waits a second before retrying while LegacyKeepAlive is set.
                            Log.Error("RedirectionManagerBase::Go : Exception occurred");
                            this.PipeStateChange(false);
                            Thread.Sleep(1000);
                        }
                    }
                }
                else
                {
                    Log.Error("RedirectionManagerBase::Go : Invalid channel name");
                }
            }
        }

        /// <summary>
        /// Set by the constructor from the singleton check and cleared by LegacyStop; every legacy
        /// loop tests it.
        /// </summary>
        private Boolean LegacyKeepAlive { get; set; }

        /// <summary>
        /// Read from the pipe
        /// </summary>
        private void LegacyReceiveLoop()
        {
            using (Trace.Entry())
            {
                try
                {
                    while (this.LegacyKeepAlive)
                    {
                        Log.Trace("RedirectionManagerBase::ReceiveLoop : Attempt to read size of data from pipe");
                        // A closed pipe or a zero-byte read makes LegacyReadAsync throw, which
                        // lands in the catch below and returns control to LegacyGo.
                        byte[] resBuff = LegacyReadAsync(SizeInfoLength);

                        if (this.LegacyKeepAlive && resBuff.Length == SizeInfoLength)
                        {
                            MemoryStream ms = new MemoryStream(resBuff);
                            XmlReader xr = XmlReader.Create(ms);
                            // ReadToDescendant finds the Size element and Read moves to its text
                            // node, so Value holds text such as 0x0000002A for a 42-byte payload.
                            if (xr.ReadToDescendant("Size") && xr.Read())
                            {
                                int size = Convert.ToInt32(xr.Value, NativeConstants.HEXADECIMAL_RADIX);

                                Log.Trace("RedirectionManagerBase::ReceiveLoop : Attempt to read data ({0} bytes) from pipe", size);
                                // A size of 0 gives an empty buffer and a negative size fails on
                                // allocation; LegacyReadAsync turns both cases into its exception.
                                resBuff = LegacyReadAsync(size);

                                if (this.LegacyKeepAlive)
                                {
                                    Log.Trace("RedirectionManagerBase::ReceiveLoop : send data ({0} bytes) for processing", resBuff.Length);
                                    ProcessData(resBuff);
                                }
                            }
                            ms.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("RedirectionManagerBase::ReceiveLoop : Exception occurred - {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// These three fields are set in the constructor only when legacy behavior is enabled;
        /// readLock is the monitor passed as AsyncState to each BeginRead.
        /// </summary>
        private readonly AsyncCallback readAsyncCallback;
        private readonly AsyncCallback writeAsyncCallback;
        private readonly object readLock;

        /// <summary>
        /// Callback used for the asynchronous pipe read
        /// </summary>
        /// <param name="asyncResult">Information about the asynchronous read</param>
        private void LegacyOnCompletedRead(IAsyncResult asyncResult)
        {
            using (Trace.Entry())
            {
                // The reader holds readLock from before BeginRead until Wait releases it, so a
                // callback on another thread can only enter and pulse after the reader is waiting.
                Monitor.Enter(asyncResult.AsyncState);
                Monitor.Pulse(asyncResult.AsyncState);
                Monitor.Exit(asyncResult.AsyncState);
            }
        }

        /// <summary>
        /// Callback used for the asynchronous pipe write
        /// </summary>
        /// <param name="asyncResult">Information about the asynchronous write</param>
        private void LegacyOnCompletedWrite(IAsyncResult asyncResult)
        {
            using (Trace.Entry())
            {
                try
                {
                    // Write errors surface here rather than in LegacyWriteAsync, which has already
                    // returned, so the pipe is reported inactive from this callback.
                    pipeFStream.EndWrite(asyncResult);
                }
                catch
                {
                    Log.Error("RedirectionManagerBase::OnCompletedWrite : exception occurred while completing pipe write");
                    this.PipeStateChange(false);
                }
            }
        }

        /// <summary>
        /// Asynchronous read from the pipe
        /// </summary>
        /// <param name="count">The number of bytes to be read</param>
        /// <returns>The data that has been read</returns>
        private byte[] LegacyReadAsync(int count)
        {
            // Fills exactly count bytes with repeated BeginRead calls that continue at offset,
            // e.g. a 23-byte header may arrive as 10 and then 13 bytes.
            Log.Trace("RedirectionManagerBase::ReadAsync : Entry (count {0})", count);

            byte[] buffer;

            try
            {
                if (!pipeHandle.IsClosed)
                {
                    buffer = new Byte[count];
                    int offset = 0;

                    while (offset < count)
                    {
                        Monitor.Enter(readLock);
                        // The calling thread blocks in Wait until LegacyOnCompletedRead pulses
                        // readLock, and EndRead then collects the result.
                        var ar = pipeFStream.BeginRead(buffer, offset, count - offset, readAsyncCallback, readLock);
                        Monitor.Wait(readLock);
                        Monitor.Exit(readLock);

                        try
                        {
                            int bytesRead = pipeFStream.EndRead(ar);
                            // Zero bytes means the other end closed; the empty buffer is turned
                            // into the exception below.
                            if (bytesRead == 0)
                            {
                                buffer = new byte[0];
                                this.PipeStateChange(false);
                                break;
                            }
                            offset += bytesRead;
                        }
                        catch
                        {
                            this.PipeStateChange(false);
                            break;
                        }
                    }
                }
                else
                {
                    Log.Error("RedirectionManagerBase::ReadAsync : closed pipe detected");
                    this.PipeStateChange(false);
                    buffer = new Byte[0];
                }
            }
            catch
            {
                Log.Error("RedirectionManagerBase::ReadAsync : exception occurred while begin pipe read");
                this.PipeStateChange(false);
                buffer = new Byte[0];
            }

            // Every path that empties the buffer, and a requested count of 0, ends in this
            // exception, so callers never get an empty result.
            if (buffer.Length == 0)
            {
                Log.Error("RedirectionManagerBase::ReadAsync : received zero bytes of data; Throwing exception to end receive loop");
                throw new Exception("Zero Length Result Exception");
            }

            return buffer;
        }

        /// <summary>
        /// Write to the pipe
        /// </summary>
        /// <param name="data">The data to be transmitted</param>
        private void LegacyTransmitData(string data)
        {
            using (Trace.Entry())
            {
                // In legacy mode KeepAlive returns LegacyKeepAlive.
                if (KeepAlive)
                {
                    var build = new StringBuilder();
                    var dataTransmitted = Encoding.UTF8.GetBytes(data);
                    Log.Trace("Data Length: {0}", dataTransmitted.Length);
                    build.Append("<Size>0x");
                    // The length counts UTF-8 bytes, because the reader counts bytes, and X8 pads
                    // it to eight digits so the header is always SizeInfoLength bytes: "héllo"
                    // encodes to 6 bytes and gets <Size>0x00000006</Size>.
                    build.Append(dataTransmitted.Length.ToString("X8", System.Globalization.NumberFormatInfo.InvariantInfo));
                    build.Append("</Size>");
                    build.Append(data);

                    LegacyWriteAsync(build.ToString());
                }
            }
        }

        /// <summary>
        /// Asynchronous write to the pipe
        /// </summary>
        /// <param name="data">The data to be written</param>
        private void LegacyWriteAsync(string data)
        {
            using (Trace.Entry())
            {
                try
                {
                    if (!pipeHandle.IsClosed)
                    {
                        byte[] buffer = Encoding.UTF8.GetBytes(data);
                        // BeginWrite returns without waiting; completion and errors are handled in
                        // LegacyOnCompletedWrite, which uses pipeFStream directly, so no state
                        // object is passed.
                        pipeFStream.BeginWrite(buffer, 0, buffer.Length, writeAsyncCallback, null);
                    }
                    else
                    {
                        this.PipeStateChange(false);

                        Log.Error("RedirectionManagerBase::WriteAsync : closed pipe detected");
                    }
                }
                catch
                {
                    Log.Error("RedirectionManagerBase::WriteAsync : exception occurred while begin pipe write");
                    this.PipeStateChange(false);
                }
            }
        }
        /// <summary>
        /// Stops the RedirectionManager
        /// </summary>
        private void LegacyStop()
        {
            using (Trace.Entry())
            {
                if (pipeFStream != null)
                {
                    try
                    {
                        pipeFStream.Close();
                    }
                    catch (Exception)
                    {
                        Log.Error("RedirectionManagerBase::Stop : exception occurred while closing the pipe");
                    }
                }

                this.PipeStateChange(false);
                // Clearing LegacyKeepAlive after closing the stream stops LegacyGo from opening a
                // new pipe once the current session ends.
                this.LegacyKeepAlive = false;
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
        private void LegacyDispose(bool disposing)
        {
            using (Trace.Entry())
            {
                // The disposing flag is not consulted, so the stream and the event are released on
                // either path.
                if (pipeFStream != null)
                {
                    pipeFStream.Dispose();
                }

                if (this.evtHandleSessionRedirManagerRunning != null)
                {
                    this.evtHandleSessionRedirManagerRunning.Close();
                    // Nulling the field prevents a second Close from a later dispose or from a
                    // window-change refresh in LegacyGo.
                    this.evtHandleSessionRedirManagerRunning = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Looks under HKLM first and falls back to HKCU only when the value is missing there,
        /// returning defaultValue when neither has it; the (T) unbox requires the stored type to
        /// match T exactly, so a REG_DWORD matches int but a string value throws
        /// InvalidCastException.
        /// </summary>
        internal static T GetRegistryValue<T>(string subkey, string name, T defaultValue = default)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey))
            {
                var value = key?.GetValue(name);
                if (value == null)
                {
                    using (var key2 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey))
                    {
                        value = key2?.GetValue(name);
                    }
                }

                return (T)(value ?? defaultValue);
            }
        }
    }
}
