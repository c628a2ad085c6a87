/*
 * WCSettings wraps a WCSettingsData value with Get and Set. WCManager passes settings storage and
 * retrieval to two callbacks, which RegisterCallback installs either as managed delegates or as
 * native function pointers. StoreSettings and RetrieveSettings can only work after the matching
 * callback is registered. GetBEffectEnable sends an XML request through the base channel and
 * blocks on wcBEffectEnabled. ProcessData stores the reply's flag in that object and pulses it,
 * while PipeStateChange(false) pulses it to release a waiter.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Xml;

namespace Obrotro.RedirectionManager.Manager.WC
{
    public class WCSettings : IWCSettings
    {
        private WCSettingsData _data;

        public WCSettings()
        {
            // The += appends to whatever the fields already hold; on a null field the result is
            // just the literal text.
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit())
            {
                //Initialisation settings data
                _data.ServerName += "default servername during construction";
                _data.DefWebCamName += "default web cam during construction";
            }
        }

        #region IWCSettings Members

        public Obrotro.RedirectionManager.COM.WCSettingsData Get() { return _data; }
        public void Set(Obrotro.RedirectionManager.COM.WCSettingsData data) { _data = data; }

        #endregion
    }

    public sealed class WCManager : RedirectionManagerBase, IWCManager
    {
        /// <summary>
        /// The native function passed to RegisterCallback must match this signature, because the
        /// pointer is converted into this delegate type.
        /// </summary>
        public delegate IWCSettings Delegate_for_RetrieveSettings(int sessionUniqueId);

        public delegate bool Delegate_for_StoreSettings(int sessionUniqueId, IWCSettings settings);

        public Delegate_for_StoreSettings storeSettings;
        public Delegate_for_RetrieveSettings retrieveSettings;

        /// <summary>
        /// Serves as the monitor for the request/response handshake and also holds the last
        /// reported flag; it is readonly so every thread locks the same instance.
        /// </summary>
        private readonly BEffectSetting wcBEffectEnabled = new BEffectSetting();

        private class BEffectSetting
        {
            public bool enabled;
        }

        #region IDisposable Wrapper
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public WCManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent) : base(sessionUniqueId, callbacks, Constants.VC_CTXWC, parent, false)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit())
            {
            }
        }

        #endregion

        #region IWC Members
        /// <summary>
        /// Picks the delegate type that matches the code, then converts the pointer. Any other code
        /// leaves methodType null, and the conversion rejects that with an exception.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code,IntPtr ptrNativeFunction)
        {
            Type methodType = null;
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                {
                    methodType = typeof(Delegate_for_RetrieveSettings);
                    break;
                }
                case SettingsCallbackFunction.Set:
                {
                    methodType = typeof(Delegate_for_StoreSettings);
                    break;
                }
            }
            RegisterCallback(code,Marshal.GetDelegateForFunctionPointer(ptrNativeFunction,methodType));
        }

        /// <summary>
        /// The cast throws if the delegate is not of the matching type; codes other than Get and
        /// Set are ignored.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code,Delegate method)
        {
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                {
                    retrieveSettings = (Delegate_for_RetrieveSettings)method;
                    break;
                }
                case SettingsCallbackFunction.Set:
                {
                    storeSettings = (Delegate_for_StoreSettings)method;
                    break;
                }
            }
        }

        /// <summary>
        /// Forwards the base class's SessionId; if no Set callback is registered, storeSettings is
        /// null and the call throws.
        /// </summary>
        public bool StoreSettings(IWCSettings settings) { return storeSettings(SessionId, settings); }

        public IWCSettings RetrieveSettings() { return retrieveSettings(SessionId); }

        public bool GetBEffectEnable()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit())
            {
                lock (wcBEffectEnabled)
                {
                    // The request is sent once and is followed by up to two waits of 5000 ms each.
                    // If the first wait times out, the count drops to 1 and the code waits again.
                    // If the second also times out, the count reaches 0 and the method returns
                    // after about 10 s.
                    int retryCount = 2;

                    // The request is sent while the lock is held, so ProcessData cannot pulse
                    // before the Wait starts. Monitor.Wait releases the lock while it waits, which
                    // lets ProcessData take it.
                    TransmitData("<ReqBEffectData></ReqBEffectData>");

                    do
                    {
                        if (Monitor.Wait(wcBEffectEnabled, 5000))
                            break;

                        // Our attempt to transmit data failed (we timed out
                        // while waiting for a response).
                        PipeStateChange(false);
                        --retryCount;

                    } while (retryCount > 0);

                    // After a timeout this is the previous value, which is false if no reply has
                    // ever arrived.
                    return wcBEffectEnabled.enabled;
                }
            }
        }

        public void SetBEffectEnable(bool enable)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit())
            {
                StringBuilder xmlStr = new StringBuilder("<SetBEffectData>");

                xmlStr.Append("<BEffectEnabled>");
                // bool.ToString gives "True" or "False", so it is lowered to match the "true" test
                // in ProcessData. For example, true produces
                // <SetBEffectData><BEffectEnabled>true</BEffectEnabled></SetBEffectData>. No reply
                // is awaited.
                xmlStr.Append(enable.ToString().ToLower());
                xmlStr.Append("</BEffectEnabled>");
                xmlStr.Append("</SetBEffectData>");

                Trace.WriteLine("Sending settings: " + xmlStr.ToString());

                TransmitData(xmlStr.ToString());
            }
        }
        #endregion

        #region Inherited Members

        protected override void ProcessData(byte[] data)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit())
            {
                var memStream = new MemoryStream(data);

                XmlReader reader = XmlReader.Create(memStream);

                Trace.WriteLine("Received: " + reader.ToString());

                // Only the first node read is checked, so the payload must start with the
                // RespBEffectData element for the flag to be read.
                if (reader.Read())
                {
                    if (reader.Name == "RespBEffectData")
                    {
                        lock (wcBEffectEnabled)
                        {
                            // The comparison lowercases the text, so "True" and "TRUE" also count
                            // as enabled. The pulse below runs even when the tag is missing, so
                            // the waiter wakes and returns the unchanged value.
                            if (reader.ReadToFollowing("BEffectEnabled"))
                            {
                                wcBEffectEnabled.enabled = (reader.ReadString().ToLower() == "true");
                            }
                            else
                            {
                                Trace.WriteLine("ProcessData: Failed to find BEffectEnabled flag");
                            }

                            Monitor.Pulse(wcBEffectEnabled);
                        }
                    }
                    else
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceError("WCManager::ProcessData Incorrect tag <{0}>detected", reader.Name);
                    }
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceError("WCManager::ProcessData Failed to read data from engine");
                }

                memStream.Close();
            }
        }
        /// <summary>
        /// Only a transition to inactive pulses, and Pulse wakes a single waiter. GetBEffectEnable
        /// also calls this itself after a timeout while it still holds the lock, and the lock is
        /// reentrant.
        /// </summary>
        protected override void PipeStateChange(bool newActiveState)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit())
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("New state: {0}", newActiveState);

                // Unblock any waiting threads
                if (newActiveState == false)
                {
                    lock (wcBEffectEnabled)
                    {
                        Monitor.Pulse(wcBEffectEnabled);
                    }
                }
            }
        }

        #endregion
    }
}
