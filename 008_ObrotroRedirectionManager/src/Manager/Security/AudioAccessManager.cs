/*
 * Stores and fetches a session's audio access settings through two registered callbacks rather
 * than through the pipe the base class manages. RegisterCallback accepts either a managed delegate
 * or a native function pointer. A native pointer is wrapped in the matching nested delegate type
 * and then stored through the managed overload. StoreSettings and RetrieveSettings pass this
 * manager's SessionId to those callbacks, so both must be registered before use. ProcessData and
 * PipeStateChange are left empty.
 */
using System;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Common;

namespace Obrotro.RedirectionManager.Manager.Security
{
    public sealed class AudioAccessManager
        :
            RedirectionManagerBase,
            IAccessManager
    {
        /// <summary>
        /// These delegate types are non-generic, which Marshal.GetDelegateForFunctionPointer
        /// requires. A native function registered for Get or Set must match the matching signature.
        /// </summary>
        public delegate IAccessSettings Delegate_for_RetrieveSettings(int sessionUniqueId);

        public delegate bool Delegate_for_StoreSettings(int sessionUniqueId, IAccessSettings settings);

        // The delegate instances
        public Delegate_for_StoreSettings storeSettings;

        public Delegate_for_RetrieveSettings retrieveSettings;

        // Constructor
        public AudioAccessManager(
            int sessionUniqueId,
            InteropCallback callbacks,
            Win32WindowHandle parent
        )
            : base(
                sessionUniqueId,
                callbacks,
                Constants.VC_INVALID,
                parent,
                false
            )
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
        }

        //
        // IAccessManager impl
        //
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Only Get and Set choose a delegate type. The wrapped pointer is then routed through
            // the managed overload below, so both registration paths end in the same two fields.
            Type type = null;
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                    type = typeof(Delegate_for_RetrieveSettings);
                    break;
                case SettingsCallbackFunction.Set:
                    type = typeof(Delegate_for_StoreSettings);
                    break;
            }

            RegisterCallback(code, System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, type));
        }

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
            }
        }

        public bool StoreSettings(IAccessSettings settings)
        {
            return storeSettings(SessionId, settings);
        }

        public IAccessSettings RetrieveSettings()
        {
            return retrieveSettings(SessionId);
        }

        protected override void ProcessData(byte[] data)
        {
            // Not used.
        }

        protected override void PipeStateChange(bool newActiveState)
        {
            // Not used.
        }
    }
}
