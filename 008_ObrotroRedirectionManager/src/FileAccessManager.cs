/*
 * Lets native or managed code register get and set callbacks that persist a session's file access
 * AccessSettings. StoreSettings and RetrieveSettings forward to those callbacks with the base
 * class's SessionId. A native function pointer is first turned into the delegate type that matches
 * its code, then stored through the Delegate overload. The base uses Constants.VC_INVALID, and
 * channel data and pipe state changes are ignored.
 */
using System;
using System.Windows.Forms;
using Obrotro.ICA.FDX;
using System.Runtime.InteropServices;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    public sealed class FileAccessManager : RedirectionManagerBase
    {
        public Delegate_for_StoreSettings storeSettings = null;

        public Delegate_for_RetrieveSettings retrieveSettings = null;

        public FileAccessManager(uint sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent, Controller controller)
            : base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false, controller)
        {
            using (Tracing.CreateTraceEntryExit())
            {
            }
        }

        /// <summary>
        /// Gets or sets <see cref="retrieveSettings"/>.
        /// </summary>
        public delegate AccessSettings Delegate_for_RetrieveSettings(uint sessionUniqueId);

        /// <summary>
        /// Gets or sets <see cref="storeSettings"/>.
        /// </summary>
        public delegate bool Delegate_for_StoreSettings(uint sessionUniqueId, AccessSettings settings);
        
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // A code other than Get or Set leaves this null, and marshalling then throws
            // ArgumentNullException; a zero pointer throws the same way.
            Type dType = null;
            
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                    dType = typeof(Delegate_for_RetrieveSettings);
                    break;
                case SettingsCallbackFunction.Set:
                    dType = typeof(Delegate_for_StoreSettings);
                    break;
            }

            this.RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, dType));
        }

        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
            // Casting throws InvalidCastException when the method does not match the code's
            // delegate type; unknown codes change nothing.
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                    this.retrieveSettings = (Delegate_for_RetrieveSettings)method;
                    break;
                case SettingsCallbackFunction.Set:
                    this.storeSettings = (Delegate_for_StoreSettings)method;
                    break;
            }
        }

        public bool StoreSettings(AccessSettings settings)
        {
            // Needs a registered Set callback, because a null storeSettings throws
            // NullReferenceException.
            return storeSettings(SessionId, settings);
        }

        public AccessSettings RetrieveSettings()
        {
            // Needs a registered Get callback for the same reason.
            return retrieveSettings(SessionId);
        }


        protected override void ProcessData(byte[] data)
        {
        }

        protected override void PipeStateChange(bool newActiveState)
        {
        }
    }
}
