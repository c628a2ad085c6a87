/*
 * Exchanges relative-mouse settings with the remote side over the Constants.VC_CTXICA channel as
 * small XML messages. StoreSettings serializes three flags and transmits them without waiting for
 * a reply. RetrieveSettings sends a request and blocks on the _settingsdata monitor until
 * ProcessData, on receiving RespRelativeMouseData, fills that object and pulses it, or until its
 * waits time out. _settingsdata is both the lock object and the store these methods share, and
 * PipeStateChange(false) pulses the same monitor to release a waiting caller early.
 */
using Obrotro.Diagnostics.Tracing;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Xml;

namespace Obrotro.RedirectionManager
{
    //*********************************************************************************************
    // INPUT SETTINGS MANAGER DEFINITION START
    //*********************************************************************************************

    public sealed class InputManager : RedirectionManagerBase
    {
        private const string SourceFile = @"C:\jenkins\workspace\e8b6cb80f3e91fc14e2261e3499adfc6\ObrotroReceiver\src\deprecated\RedirectionManager\Manager\Input\InputManager.cs";

        /// <summary>
        /// Every read and write of this object in ProcessData and RetrieveSettings happens while
        /// its own monitor is held.
        /// </summary>
        private readonly InputSettings _settingsdata = new InputSettings();

        public InputManager(UInt32 sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent, Controller controller)
            : base(sessionUniqueId, callbacks, Constants.VC_CTXICA, parent, false, controller)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(46, ".ctor", SourceFile)))
            {
            }
        }

        //
        // Base class function implementation
        //
        protected override void ProcessData(byte[] data)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(56, "ProcessData", SourceFile)))
            {
                MemoryStream ms     = new MemoryStream(data);
                // The switch examines only the first node Read returns, so the root element has to
                // be the first node of the message.
                XmlReader    reader = XmlReader.Create(ms);

                System.Diagnostics.Trace.WriteLine("Received: " + reader.ToString());

                if (reader.Read())
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(63, "ProcessData", SourceFile), "InputManager::ProcessData: processing tag {0} ", new object[] { reader.Name });

                    switch (reader.Name)
                    {
                        //
                        // Respond to Relative Mouse data query
                        //
                        case "RespRelativeMouseData":
                            {
                                // Taken so the flags change as a unit relative to
                                // RetrieveSettings, which holds this monitor except while inside
                                // Monitor.Wait.
                                Monitor.Enter(_settingsdata);
                                try
                                {

                                // ReadToFollowing only moves forward, so the flags must appear in
                                // this order; if HostSupported is missing the reader runs to the
                                // end and none of the later flags are found either, leaving their
                                // previous values.
                                if(reader.ReadToFollowing("HostSupported"))
                                {
                                    // Case-insensitive match: "True" or "TRUE" give true, while
                                    // any other text such as "1" gives false.
                                    _settingsdata.HostSupported = ((reader.ReadString().ToLowerInvariant() == "true") ? true : false);
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("ProcessData: Failed to find HostSupported flag");
                                }

                                if(reader.ReadToFollowing("FeatureSupported"))
                                {
                                    _settingsdata.FeatureSupported = ((reader.ReadString().ToLowerInvariant() == "true") ? true : false);
                                }

                                if (reader.ReadToFollowing("EnableRelativeMouse"))
                                {
                                    _settingsdata.EnableRelativeMouse = ((reader.ReadString().ToLowerInvariant() == "true") ? true : false);
                                }

                                if(reader.ReadToFollowing("ConstrainToWindow"))
                                {
                                    _settingsdata.ConstrainToWindow = ((reader.ReadString().ToLowerInvariant() == "true") ? true : false);
                                }

                                if (reader.ReadToFollowing("ScaleMouseInput"))
                                {
                                    _settingsdata.ScaleMouseInput = ((reader.ReadString().ToLowerInvariant() == "true") ? true : false);
                                }

                                // Wakes a thread blocked in RetrieveSettings; it resumes only
                                // after the finally block releases the monitor.
                                Monitor.Pulse(_settingsdata);
                                }
                                finally
                                {
                                Monitor.Exit(_settingsdata);
                                }
                            }
                            break;

                        // An unrecognized root is only traced; nothing is pulsed, so a waiting
                        // RetrieveSettings runs on to its timeout.
                        default:
                            TraceModule<MyTraceModuleInstaller>.TraceError(new TC(101, "ProcessData", SourceFile), "InputManager::ProcessData Incorrect tag <{0}>detected", new object[] { reader.Name });
                            break;
                    }
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceError(new TC(106, "ProcessData", SourceFile), "InputManager::ProcessData Failed to read data from engine");
                }

                ms.Close();
            }
        }

        //
        // Interface function
        //
        public bool StoreSettings(InputSettings settings)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(118, "StoreSettings", SourceFile)))
            {
                InputSettings newSettings = settings;

                // For example, EnableRelativeMouse true and the other two false give
                // <SetRelativeMouseData><EnableRelativeMouse>true</EnableRelativeMouse><ConstrainToWindow>false</ConstrainToWindow><ScaleMouseInput>false</ScaleMouseInput></SetRelativeMouseData>;
                // HostSupported and FeatureSupported are not sent.
                StringBuilder builder = new StringBuilder("<SetRelativeMouseData>");

                builder.Append("<EnableRelativeMouse>");
                // bool.ToString yields "True" or "False", so it is lowercased to the form
                // ProcessData compares against.
                builder.Append(newSettings.EnableRelativeMouse.ToString().ToLowerInvariant());
                builder.Append("</EnableRelativeMouse>");

                builder.Append("<ConstrainToWindow>");
                builder.Append(newSettings.ConstrainToWindow.ToString().ToLowerInvariant());
                builder.Append("</ConstrainToWindow>");

                builder.Append("<ScaleMouseInput>");
                builder.Append(newSettings.ScaleMouseInput.ToString().ToLowerInvariant());
                builder.Append("</ScaleMouseInput>");

                builder.Append("</SetRelativeMouseData>");

                System.Diagnostics.Trace.WriteLine("Sending settings: " + builder.ToString());

                TransmitData(builder.ToString());

                // The result is true whatever happens to the message; it does not confirm the
                // remote side applied it.
                return true;
            }
        }

        //
        // Interface function
        //
        public InputSettings RetrieveSettings()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(147, "RetrieveSettings", SourceFile)))
            {
                InputSettings resultSettings = new InputSettings();
                
                // The monitor is taken before the request goes out so the reply cannot be
                // processed, and its pulse lost, before this thread is waiting; ProcessData blocks
                // on Monitor.Enter until Wait releases the lock.
                Monitor.Enter(_settingsdata);

                int iterCount = 2;

                TransmitData("<ReqRelativeMouseData></ReqRelativeMouseData>");

                do
                {
                    // Wait releases the monitor and returns true when pulsed, or false after 5000
                    // ms; with iterCount 2 a silent peer gives two timeouts, about 10 seconds in
                    // all, before the loop ends.
                    if (Monitor.Wait(_settingsdata,5000))
                    {
                        break;
                    }
                    PipeStateChange(false);
                    iterCount--;
                } while (iterCount > 0);

                // Reached after a pulse or after both timeouts, so the values may be left from an
                // earlier reply or still the defaults; the instance created above is replaced.
                resultSettings = _settingsdata;
                Monitor.Exit(_settingsdata);

                return resultSettings;
            }
        }

        //
        // Base class function implementation
        //
        protected override void PipeStateChange(bool newActiveState)
        {
            TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(179, "PipeStateChange", SourceFile), "InputManager::PipeStateChange: Entry new state {0}", new object[] { newActiveState });

            // Only a change to inactive pulses, so a caller blocked in RetrieveSettings stops
            // waiting early; that pulse counts as a reply and ends its loop with whatever values
            // are stored.
            if (!newActiveState)
            {
                Monitor.Enter(_settingsdata);
                Monitor.Pulse(_settingsdata);
                Monitor.Exit(_settingsdata);
            }
        }
    }

    //*********************************************************************************************
    // INPUT SETTINGS MANAGER DEFINITION END
    //*********************************************************************************************
}
