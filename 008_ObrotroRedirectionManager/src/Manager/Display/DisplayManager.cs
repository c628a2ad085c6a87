/*
 * Exposes one session's display settings by forwarding store and retrieve requests to callbacks
 * the host registers. The host first registers a Get and a Set callback through either
 * RegisterCallback overload. StoreSettings and RetrieveSettings then call those callbacks with the
 * session id kept by RedirectionManagerBase. The two empty overrides at the end mean that incoming
 * pipe data and pipe state changes are ignored.
 */
using System;
using System.Runtime.InteropServices;
using Obrotro.RedirectionManager.COM;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager.Manager.Common;

namespace Obrotro.RedirectionManager.Manager.Display
{
    public sealed class DisplayManager : RedirectionManagerBase, IDisplayManager
    {
        public DisplayManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent)
            : base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false)
        {
            using (MyTraceModule.TraceEntryExit())
            {
            }
        }

        /// <summary>
        /// Register a call back function.
        /// </summary>
        /// <param name="code">Callback type</param>
        /// <param name="ptrNativeFunction">function pointer to callback function</param>
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Left null for a code other than Get or Set, which makes
            // Marshal.GetDelegateForFunctionPointer throw ArgumentNullException.
            Type delegateTypeFromCallbackUI = null;

            switch (code)
            {
                case (SettingsCallbackFunction.Get):
                    delegateTypeFromCallbackUI = typeof(Delegate_for_RetrieveSettings);
                    break;

                case (SettingsCallbackFunction.Set):
                    delegateTypeFromCallbackUI = typeof(Delegate_for_StoreSettings);
                    break;
            }

            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, delegateTypeFromCallbackUI));
        }


        /// <summary>
        /// Register a call back function.
        /// </summary>
        /// <param name="code">Callback type</param>
        /// <param name="method">delegate to callback function</param>
        public void RegisterCallback(SettingsCallbackFunction code, System.Delegate method)
        {
            // Replaces any earlier delegate for the same code, and a delegate of the wrong type
            // throws InvalidCastException.
            switch (code)
            {
                case (SettingsCallbackFunction.Get):
                    retrieveSettings = (Delegate_for_RetrieveSettings)method;
                    break;

                case (SettingsCallbackFunction.Set):
                    storeSettings = (Delegate_for_StoreSettings)method;
                    break;
            }
        }

        /// <summary>
        /// Both fields stay null until they are registered, so calling StoreSettings or
        /// RetrieveSettings first throws NullReferenceException.
        /// </summary>
        public Delegate_for_StoreSettings storeSettings;
        public Delegate_for_RetrieveSettings retrieveSettings;
        public delegate IDisplaySettings Delegate_for_RetrieveSettings(Int32 sessionUniqueId);
        public delegate Boolean Delegate_for_StoreSettings(Int32 sessionUniqueId, IDisplaySettings settings);

        /// <summary>
        /// Stores display settings.
        /// </summary>
        public bool StoreSettings(IDisplaySettings settings)
        {
            // Passes the base class's SessionId so the host can tell which session's settings to
            // save, and returns the host's result unchanged.
            return (storeSettings(SessionId, settings));
        }

        /// <summary>
        /// Retrieve display settings.
        /// </summary>
        public IDisplaySettings RetrieveSettings()
        {
            return (retrieveSettings(SessionId));
        }

        protected override void ProcessData(byte[] data) { }
        protected override void PipeStateChange(bool newActiveState) { }
    }
}
