/*
 * Forwards display settings for one session to callbacks supplied by the host instead of
 * exchanging them over a channel. The host registers a retrieve and a store callback through
 * RegisterCallback, either as managed delegates or as native function pointers that are wrapped as
 * delegates first. StoreSettings and RetrieveSettings then invoke them with the session id kept by
 * the base class. Both callbacks must be registered before those calls, because an unregistered
 * field is still null and invoking it throws NullReferenceException. ProcessData and
 * PipeStateChange are empty, so channel data and pipe changes have no effect here.
 */
using Obrotro.Diagnostics.Tracing;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Obrotro.RedirectionManager
{
    //*********************************************************************************************
    // DISPLAY SETTINGS MANAGER DEFINITION START
    //*********************************************************************************************

    public sealed class DisplayManager : RedirectionManagerBase
    {
        private const string SourceFile = @"C:\jenkins\workspace\e8b6cb80f3e91fc14e2261e3499adfc6\ObrotroReceiver\src\deprecated\RedirectionManager\Manager\Display\DisplayManager.cs";

        public Delegate_for_StoreSettings    storeSettings    = null;
        public Delegate_for_RetrieveSettings retrieveSettings = null;

        public delegate DisplaySettings Delegate_for_RetrieveSettings(UInt32 sessionUniqueId);
        public delegate bool            Delegate_for_StoreSettings(UInt32 sessionUniqueId, DisplaySettings settings);

        /// <summary>
        /// Under code access security the immediate caller must hold unmanaged-code permission,
        /// checked when the call is linked rather than on each call.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public DisplayManager(UInt32 sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent, Controller controller)
            : base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false, controller)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(17, ".ctor", SourceFile)))
            {
            }
        }

        //
        // Interface function
        //
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            Type myType = null;
            // Picks the delegate type the native pointer is wrapped as; a code other than Get or
            // Set leaves it null, and GetDelegateForFunctionPointer then throws
            // ArgumentNullException.
            switch (code)
            {
                case (SettingsCallbackFunction.Get):
                    myType = typeof (Delegate_for_RetrieveSettings);
                    break;
                case (SettingsCallbackFunction.Set):
                    myType = typeof (Delegate_for_StoreSettings);
                    break;
            }
            // Hands the wrapped delegate to the other overload so both registration paths fill the
            // same fields; the native function must match the chosen delegate's signature.
            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, myType));
        }

        //
        // Interface function
        //
        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
            // Each code replaces any earlier callback for it; the cast throws InvalidCastException
            // if the delegate is not the matching type, and other codes are ignored.
            switch (code)
            {
                case (SettingsCallbackFunction.Get):
                    this.retrieveSettings = (Delegate_for_RetrieveSettings)method;
                    break;
                case (SettingsCallbackFunction.Set):
                    storeSettings = (Delegate_for_StoreSettings)method;
                    break;
            }
        }

        //
        // Interface function
        //
        public bool StoreSettings(DisplaySettings settings)
        {
            return storeSettings(SessionId, settings);
        }

        //
        // Interface function
        //
        public DisplaySettings RetrieveSettings()
        {
            return retrieveSettings(SessionId);
        }

        //
        // Base class function implementation
        //
        protected override void ProcessData(byte[] data)
        {
        }

        //
        // Base class function implementation
        //
        protected override void PipeStateChange(bool newActiveState)
        {
        }
    }

    //*********************************************************************************************
    // DISPLAY SETTINGS MANAGER DEFINITION END
    //*********************************************************************************************
}
