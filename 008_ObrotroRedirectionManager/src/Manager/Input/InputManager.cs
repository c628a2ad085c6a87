/*
 * Reads and changes one session's relative-mouse settings by exchanging small XML messages with
 * the engine over the base class's pipe. RetrieveSettings sends a request and blocks on a monitor
 * over the shared _settingsdata object. ProcessData fills that object under the same lock when a
 * reply arrives and pulses the waiter. PipeStateChange also pulses it when the pipe goes inactive,
 * so the wait ends early. StoreSettings sends new values without waiting for a reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Common;

namespace Obrotro.RedirectionManager.Manager.Input
{
    public sealed class InputManager : RedirectionManagerBase, IInputManager
    {
        private readonly InputSettings _settingsdata = new InputSettings();
         
        public InputManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent)
                 : base(sessionUniqueId, callbacks, Constants.VC_CTXICA, parent, false)
        {
            using (MyTraceModule.TraceEntryExit())
            {

            }
        }
        protected override void ProcessData(byte[] data)
        {
            using (MyTraceModule.TraceEntryExit())
            {
                 MemoryStream stream = new MemoryStream(data);
                 XmlReader reader = XmlReader.Create(stream);

                 Trace.WriteLine("Received: " + reader.ToString());

                 // The reply's root element must be the very first node, because an XML
                 // declaration or leading whitespace would be read here instead and logged as an
                 // incorrect tag.
                 if (reader.Read())
                 {
                     MyTraceModule.TraceInformation("InputManager::ProcessData: processing tag {0} ", reader.Name);
                     if (reader.Name == "RespRelativeMouseData")
                     {
                         Monitor.Enter(_settingsdata);

                         // ReadToFollowing only moves forward, so the five flags must arrive in
                         // this order. Once one is missing, the reader sits at the end, and every
                         // later flag is skipped and keeps its earlier value.
                         if (reader.ReadToFollowing("HostSupported"))
                         {
                             // Any text other than a case-insensitive "true" gives false, so
                             // "True" sets the flag but "1" clears it.
                             _settingsdata.HostSupported = (reader.ReadString().ToLower() == "true") ? true : false;
                         }
                         else
                         {
                             Trace.WriteLine("ProcessData: Failed to find HostSupported flag");
                         }

                         if (reader.ReadToFollowing("FeatureSupported"))
                         {
                             _settingsdata.FeatureSupported = (reader.ReadString().ToLower() == "true") ? true : false;
                         }

                         if (reader.ReadToFollowing("EnableRelativeMouse"))
                         {
                             _settingsdata.EnableRelativeMouse = (reader.ReadString().ToLower() == "true") ? true : false;
                         }

                         if (reader.ReadToFollowing("ConstrainToWindow"))
                         {
                             _settingsdata.ConstrainToWindow = (reader.ReadString().ToLower() == "true") ? true : false;
                         }

                         if (reader.ReadToFollowing("ScaleMouseInput"))
                         {
                             _settingsdata.ScaleMouseInput = (reader.ReadString().ToLower() == "true") ? true : false;
                         }
                         // Wakes a RetrieveSettings call that is blocked in Monitor.Wait; with no
                         // waiter, the pulse has no effect.
                         Monitor.Pulse(_settingsdata);
                         Monitor.Exit(_settingsdata);
                     }
                     else
                     {
                         MyTraceModule.TraceError("InputManager::ProcessData Incorrect tag <{0}>detected", reader.Name);
                     }
                 }
                 else
                 {
                    MyTraceModule.TraceError("InputManager::ProcessData Failed to read data from engine");
                 }
                 stream.Close();
             }
        }

        public bool StoreSettings(IInputSettings settings)
        {
            using (MyTraceModule.TraceEntryExit())
            {
                // Throws InvalidCastException for any IInputSettings that is not this class. Only
                // the three user choices are sent, each as lowercase true or false; with only
                // EnableRelativeMouse set, the message is
                // <SetRelativeMouseData><EnableRelativeMouse>true</EnableRelativeMouse><ConstrainToWindow>false</ConstrainToWindow><ScaleMouseInput>false</ScaleMouseInput></SetRelativeMouseData>.
                InputSettings tempSettings = (InputSettings)settings;
                StringBuilder sb = new StringBuilder("<SetRelativeMouseData>");

                sb.Append("<EnableRelativeMouse>");
                sb.Append(tempSettings.EnableRelativeMouse.ToString().ToLower());
                sb.Append("</EnableRelativeMouse>");

                sb.Append("<ConstrainToWindow>");
                sb.Append(tempSettings.ConstrainToWindow.ToString().ToLower());
                sb.Append("</ConstrainToWindow>");

                sb.Append("<ScaleMouseInput>");
                sb.Append(tempSettings.ScaleMouseInput.ToString().ToLower());
                sb.Append("</ScaleMouseInput>");

                sb.Append("</SetRelativeMouseData>");

                Trace.WriteLine("Sending settings: " + sb.ToString());

                TransmitData(sb.ToString());
            }
            return true;
        }

        public IInputSettings RetrieveSettings()
        {
            using (MyTraceModule.TraceEntryExit())
            {
                InputSettings results = new InputSettings();

                // The lock is taken before the request goes out, so a fast reply blocks in
                // ProcessData's Monitor.Enter until Wait releases the lock, and its pulse cannot
                // be missed.
                Monitor.Enter(_settingsdata);
                int retrycnt = 2;

                TransmitData("<ReqRelativeMouseData></ReqRelativeMouseData>");

                // The request is sent once and at most two 5000 ms waits follow, so a silent
                // engine holds the caller for about ten seconds before the stored values are
                // returned.
                while (retrycnt > 0)
                {
                    if (Monitor.Wait(_settingsdata, 5000))
                    {
                        break;
                    }
                    
                    // Monitor locks are re-entrant, so calling this while the lock is held does
                    // not deadlock.
                    PipeStateChange(false);

                    retrycnt--;
                }

                // Returns the shared object itself, so later replies keep changing what the caller
                // holds; after timeouts it carries the last reported or default values.
                InputSettings res = _settingsdata;
                Monitor.Exit(_settingsdata);
                return res;
            }
        }

        protected override void PipeStateChange(bool newActiveState)
        {
            MyTraceModule.TraceInformation("InputManager::PipeStateChange: Entry new state {0}", newActiveState);
            // Only a change to inactive wakes a waiting RetrieveSettings, whose Wait then returns
            // true and stops retrying.
            if (!newActiveState)
            {
                Monitor.Enter(_settingsdata);
                Monitor.Pulse(_settingsdata);
                Monitor.Exit(_settingsdata);
            }
        }
    }
}
