/*
 * Lets native or managed code decide how monitor-layout settings are loaded and saved for one
 * session. RegisterCallback stores a getter and a setter delegate, and RetrieveSettings and
 * StoreSettings call them with the base class's SessionId, wrapped in entry/exit tracing. Both
 * callbacks must be registered first, because calling an unset delegate field throws
 * NullReferenceException. The data and pipe-state overrides do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    sealed public class ArtificialMonitorLayoutManager : RedirectionManagerBase
    {
        /// <summary>
        /// Passes Constants.VC_INVALID and false to the base constructor, along with the caller's
        /// session id, callbacks, parent window and controller.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public ArtificialMonitorLayoutManager(uint sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent, Controller controller)
            : base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false, controller)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) { } //Report EntryExit
        }

        public delegate ArtificialMonitorLayoutSettings Delegate_for_RetrieveSettings(uint sessionUniqueId);
        public Delegate_for_RetrieveSettings retrieveSettings;

        public delegate bool Delegate_for_StoreSettings(uint sessionUniqueId, ArtificialMonitorLayoutSettings settings);
        public Delegate_for_StoreSettings storeSettings;

        /// <summary>
        /// Picks the delegate type that matches code, wraps the native function pointer as that
        /// type with Marshal.GetDelegateForFunctionPointer, and hands the result to the Delegate
        /// overload. Any code other than Get or Set leaves delegate_type null, and the marshal call
        /// then throws ArgumentNullException.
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
        /// Each code has one slot, so a later registration replaces the earlier one. An unmatched
        /// code is ignored, and a delegate of the wrong type throws InvalidCastException at the
        /// cast.
        /// </summary>
        public void RegisterCallback(Obrotro.RedirectionManager.SettingsCallbackFunction code, Delegate method)
        {
            switch (code)
            {
                case Obrotro.RedirectionManager.SettingsCallbackFunction.Get: retrieveSettings = (Delegate_for_RetrieveSettings)method; break;
                case Obrotro.RedirectionManager.SettingsCallbackFunction.Set: storeSettings = (Delegate_for_StoreSettings)method; break;
            }
        }

        public bool StoreSettings(ArtificialMonitorLayoutSettings settings)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) //Report EntryExit
            {
                return storeSettings(SessionId, settings);
            }
        }

        public ArtificialMonitorLayoutSettings RetrieveSettings()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) //Report EntryExit
            {
                return retrieveSettings(SessionId);
            }
        }

        protected override void ProcessData(byte[] data)
        {
            // Nothing to do:
            // We do not send ArtificialMonitorLayout from the plugin to server.
        }

        protected override void PipeStateChange(bool newActiveState)
        {
            // Nothing to do:
            // ArtificialMonitorLayout does not have an unmanaged implementation
        }
    }
}
