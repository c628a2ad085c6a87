/*
 * Holds two caller-supplied callbacks that read and write IArtificialMonitorLayoutSettings, and
 * forwards StoreSettings and RetrieveSettings to them along with the base class's SessionId. A
 * callback can arrive as a managed delegate or as a native function pointer. The pointer form is
 * first wrapped in the matching delegate type and then stored through the Delegate overload. Both
 * callback fields start out null, so RegisterCallback for Get or Set must run before the matching
 * Retrieve or Store call.
 */
using Obrotro.RedirectionManager.Manager.Common;
using Obrotro.RedirectionManager.COM;
using Obrotro.Diagnostics.Tracing;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Obrotro.RedirectionManager.Manager.ArtificialMonitorLayout
{
    public sealed class ArtificialMonitorLayoutManager : RedirectionManagerBase, IArtificialMonitorLayoutManager
    {
        public Delegate_for_RetrieveSettings retrieveSettings;
        public Delegate_for_StoreSettings storeSettings;

        public delegate IArtificialMonitorLayoutSettings Delegate_for_RetrieveSettings(int sessionUniqueId);

        public delegate bool Delegate_for_StoreSettings(int sessionUniqueId, IArtificialMonitorLayoutSettings settings);

        /// <summary>
        /// The base receives Constants.VC_INVALID and false, and the ProcessData and
        /// PipeStateChange overrides below have empty bodies, so the manager's work happens only
        /// through the settings callbacks.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public ArtificialMonitorLayoutManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent) :
            base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false)
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
        }

        /// <summary>
        /// Registers a native function as the callback of the code, through the Delegate overload.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Any code other than Get or Set leaves type null, and GetDelegateForFunctionPointer
            // then throws ArgumentNullException; a zero ptrNativeFunction throws the same way.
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

            // Both registration paths end in the same two fields.
            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, type));
        }

        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
            // The cast throws InvalidCastException when method is not the delegate type for that
            // code; an unrecognised code changes nothing.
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

        public bool StoreSettings(IArtificialMonitorLayoutSettings settings)
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
            // Throws NullReferenceException if no Set callback is registered; the returned flag is
            // whatever the callback reports.
            return storeSettings(SessionId, settings);
        }

        public IArtificialMonitorLayoutSettings RetrieveSettings()
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
            // Throws NullReferenceException if no Get callback is registered; the callback alone
            // decides what settings object comes back.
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
