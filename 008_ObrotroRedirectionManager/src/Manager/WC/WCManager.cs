/*
 * Gets and sets a per-session flag (named BEffect) with a remote end by exchanging small XML
 * messages through the base class's TransmitData and ProcessData. It also forwards settings
 * storage and retrieval to delegates supplied through RegisterCallback. GetBEffectEnable sends a
 * request and blocks on the wcBEffectEnabled monitor. ProcessData writes the reply into that same
 * object and pulses it, and PipeStateChange(false) pulses it to release a waiter early.
 * StoreSettings and RetrieveSettings need the matching RegisterCallback call first, since both
 * delegate fields start as null.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Obrotro.RedirectionManager.COM;
using System.Threading;
using System.Diagnostics;
using Obrotro.Diagnostics.Tracing;


namespace Obrotro.RedirectionManager.Manager.WC
{
    public sealed class WCManager : Common.RedirectionManagerBase, IWCManager
    {
        /// <summary>Stores settings locally</summary>
        public Delegate_for_StoreSettings storeSettings;
        /// <summary>Retrieves settings</summary>
        public Delegate_for_RetrieveSettings retrieveSettings;

        public delegate bool Delegate_for_StoreSettings(Int32 sessionUniqueId, IWCSettings settings);
        public delegate IWCSettings Delegate_for_RetrieveSettings(Int32 sessionUniqueId);

        /// <summary>
        /// Serves both as the lock and wait target for Monitor and as the holder of the last
        /// received value. Being readonly keeps the monitor's identity fixed for every thread.
        /// </summary>
        private readonly BEffectSetting wcBEffectEnabled = new BEffectSetting();

        /// <summary>
        /// A reference type wrapping the bool, because Monitor needs an object whose identity
        /// persists; a boxed bool would give a new object on each boxing.
        /// </summary>
        private class BEffectSetting
        {
            public bool enabled;
        };

        /// <summary>
        /// The class constructor.
        /// </summary>
        /// <param name="sessionUniqueId">Unique ICA session id</param>
        /// <param name="callbacks">Callback mechanism for updates.</param>
        /// <param name="parent">Parent handle (for setting parent/child relationship for windows managed by the redirection manager)</param>
        public WCManager(
            Int32 sessionUniqueId,
            Common.InteropCallback callbacks,
            Common.Win32WindowHandle parent)
            : base(sessionUniqueId, callbacks, Constants.VC_CTXWC, parent, false)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
            }
        }

        /// <summary>
        /// Registers a callback
        /// </summary>
        /// <param name="code">callback code</param>
        /// <param name="ptrNativeFunction">Function pointer</param>
        public void RegisterCallback(SettingsCallbackFunction code, System.IntPtr ptrNativeFunction)
        {
            // Stays null for any code other than Get or Set, and GetDelegateForFunctionPointer
            // then throws ArgumentNullException.
            System.Type t = null;

            switch (code)
            {
                case SettingsCallbackFunction.Get:
                    t = typeof(Delegate_for_RetrieveSettings);
                    break;
                case SettingsCallbackFunction.Set:
                    t = typeof(Delegate_for_StoreSettings);
                    break;
                default: break;
            }

            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, t));
        }

        /// <summary>
        /// Casts the delegate to the type expected for the code, so a delegate of another type
        /// throws InvalidCastException; unknown codes are ignored.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code, System.Delegate method)
        {
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                    retrieveSettings = (Delegate_for_RetrieveSettings)method;
                    break;
                case SettingsCallbackFunction.Set:
                    storeSettings = (Delegate_for_StoreSettings)method;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Store the user specified settings.
        /// </summary>
        /// <param name="settings">User specified settings</param>
        public bool StoreSettings(IWCSettings settings)
        {
            // Invokes the registered store callback with this session's id and returns its result.
            return (storeSettings(SessionId, settings));
        }

        /// <summary>
        /// Retieve user specified settings from local store.
        /// </summary>
        /// <returns>User specified settings</returns>
        public IWCSettings RetrieveSettings()
        {
            return (retrieveSettings(SessionId));
        }

        /// <summary>
        /// Retrieves user's feedback choice.
        /// </summary>
        /// <returns>true if BEffect is permitted, otherwise false</returns>
        public bool GetBEffectEnable()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                // The lock is taken before the request is sent. ProcessData needs this lock to
                // pulse, so a fast reply cannot pulse before Wait starts; Wait releases the lock
                // while blocked.
                Monitor.Enter(wcBEffectEnabled);
                int retryCount = 2;
                TransmitData("<ReqBEffectData></ReqBEffectData>");

                // The request is sent only once; each pass just waits again. With retryCount 2 and
                // two timeouts, the count goes 2 to 1 to 0, giving at most about 10 seconds before
                // the stored value is returned.
                do
                {
                    bool signaled = Monitor.Wait(wcBEffectEnabled, 5000);
                    if (signaled)
                    {
                        break;
                    }
                    else
                    {
                        // Re-enters the monitor this thread already holds and pulses it; no other
                        // thread can be waiting here, so it does not wake this thread.
                        PipeStateChange(false);
                    }
                    --retryCount;
                } while (retryCount > 0);

                Monitor.Exit(wcBEffectEnabled);

                // Returns whatever was last stored: the reply's value, or the previous value
                // (false initially) after timeouts or a pipe-loss pulse.
                return wcBEffectEnabled.enabled;
            }
        }

        /// <summary>
        /// Modifies user's feedback choice for BEffect. This might get used later by the UI.
        /// </summary>
        /// <param name="enable">Whether BEffect is enabled or not</param>
        public void SetBEffectEnable(bool enable)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                // Produces, for example,
                // <SetBEffectData><BEffectEnabled>true</BEffectEnabled></SetBEffectData>.
                // bool.ToString gives "True", lowered to match the parsing in ProcessData. No
                // reply is awaited.
                StringBuilder msgData = new StringBuilder("<SetBEffectData>");

                msgData.Append("<BEffectEnabled>");
                msgData.Append(enable.ToString().ToLower());
                msgData.Append("</BEffectEnabled>");

                msgData.Append("</SetBEffectData>");
                Trace.WriteLine("Sending settings: " + msgData.ToString());
                TransmitData(msgData.ToString());
            }
        }

        /// <summary>
        /// Process data received from the daemon
        /// </summary>
        /// <param name="data">Data to be processed</param>
        protected override void ProcessData(byte[] data)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                MemoryStream xmlData = new MemoryStream(data);
                XmlReader xr = XmlReader.Create(xmlData);
                Trace.WriteLine("Received: " + xr.ToString());

                // Only the first node read is checked, and its name must be RespBEffectData.
                if (xr.Read())
                {
                    if (xr.Name == "RespBEffectData")
                    {
                        Monitor.Enter(wcBEffectEnabled);
                        try
                        {
                        // ReadToFollowing searches forward from the current node. The text is
                        // compared case-insensitively with "true", so any other text stores false.
                        if (xr.ReadToFollowing("BEffectEnabled"))
                        {
                            wcBEffectEnabled.enabled = (xr.ReadString().ToLower() == (true.ToString().ToLower()));
                        }
                        else
                        {
                            Trace.WriteLine("ProcessData: Failed to find BEffectEnabled flag");
                        }

                        // Pulses even when the flag was missing, so a waiting GetBEffectEnable
                        // returns the previous value instead of waiting out its timeout. A pulse
                        // with no waiter has no effect.
                        Monitor.Pulse(wcBEffectEnabled);
                        }
                        finally
                        {
                        Monitor.Exit(wcBEffectEnabled);
                        }
                    }
                    else
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "WCManager::ProcessData Incorrect tag <{0}>detected", xr.Name);
                    }
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "WCManager::ProcessData Failed to read data from engine");
                }

                xmlData.Close();
            }
        }

        /// <summary>
        /// Callback which indicates changes to the connection state.
        /// </summary>
        /// <param name="newActiveState">Current pipe state</param>
        protected override void PipeStateChange(bool newActiveState)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "New state: {0}", newActiveState);

                // Only loss of the pipe pulses the monitor, so a blocked GetBEffectEnable is
                // released at once rather than waiting up to its full timeout.
                if (newActiveState == false)
                {
                    Monitor.Enter(wcBEffectEnabled); 
                    Monitor.Pulse(wcBEffectEnabled);
                    Monitor.Exit(wcBEffectEnabled);
                }
            }
        }
    }
}
