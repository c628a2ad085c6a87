/*
 * Exposes AccessSettings for one session through a registered getter and setter. RegisterCallback
 * accepts either a native function pointer, which it marshals to a delegate, or a managed
 * delegate, and stores it by code. RetrieveSettings and StoreSettings call the stored delegate
 * with SessionId. A missing registration throws NullReferenceException at call time. Incoming data
 * and pipe-state changes are ignored.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    sealed public class TWAINAccessManager : RedirectionManagerBase
    {
        /// <summary>
        /// Along with the caller's arguments, the base is given Constants.VC_INVALID and false.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public TWAINAccessManager(uint sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent, Controller controller)
            : base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false, controller)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) { } //Report EntryExit
        }

        public delegate AccessSettings Delegate_for_RetrieveSettings(uint sessionUniqueId);
        public Delegate_for_RetrieveSettings retrieveSettings;

        public delegate bool Delegate_for_StoreSettings(uint sessionUniqueId, AccessSettings settings);
        public Delegate_for_StoreSettings storeSettings;

        /// <summary>
        /// The native pointer becomes a delegate of the type chosen by code and is then stored
        /// through the Delegate overload. An unmatched code leaves delegate_type null, so
        /// Marshal.GetDelegateForFunctionPointer throws ArgumentNullException.
        /// </summary>
        public void RegisterCallback(Obrotro.RedirectionManager.SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            System.Type delegate_type = null;
            switch (code)
            {
                case Obrotro.RedirectionManager.SettingsCallbackFunction.Get: delegate_type = typeof(Delegate_for_RetrieveSettings); break;
                case Obrotro.RedirectionManager.SettingsCallbackFunction.Set: delegate_type = typeof(Delegate_for_StoreSettings); break;
            }
            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, delegate_type));
        }

        /// <summary>
        /// There is one slot per code, and a new registration replaces the old one. A mismatched
        /// delegate type throws InvalidCastException, and other codes are ignored.
        /// </summary>
        public void RegisterCallback(Obrotro.RedirectionManager.SettingsCallbackFunction code, Delegate method)
        {
            switch (code)
            {
                case Obrotro.RedirectionManager.SettingsCallbackFunction.Get: retrieveSettings = (Delegate_for_RetrieveSettings)method; break;
                case Obrotro.RedirectionManager.SettingsCallbackFunction.Set: storeSettings = (Delegate_for_StoreSettings)method; break;
            }
        }

        public bool StoreSettings(AccessSettings settings)
        {
            return storeSettings(SessionId, settings);
        }

        public AccessSettings RetrieveSettings()
        {
            return retrieveSettings(SessionId);
        }

        protected override void ProcessData(byte[] data)
        {
            // Nothing to do:
            // We do not send data from the plugin to server.
        }

        protected override void PipeStateChange(bool newActiveState)
        {
            // Nothing to do:
            // TWAINAccess does not have an unmanaged implementation
        }
    }
}
