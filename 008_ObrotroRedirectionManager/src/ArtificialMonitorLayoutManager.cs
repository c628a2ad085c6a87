/*
 * Lets the host register get and set callbacks for a session's artificial monitor layout settings.
 * StoreSettings and RetrieveSettings forward to those callbacks and pass the base class's
 * SessionId. Only managed delegates are accepted here. The base is built with
 * Constants.VC_INVALID, and incoming channel data and pipe state changes are ignored.
 */
using System;
using System.Windows.Forms;
using Obrotro.ICA.Common;
using Obrotro.ICA.Desktop.MonitorLayout;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    public sealed class ArtificialMonitorLayoutManager : RedirectionManagerBase
    {
        public Delegate_for_StoreSettings storeSettings = null;

        public Delegate_for_RetrieveSettings retrieveSettings = null;

        public ArtificialMonitorLayoutManager(uint sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent, Controller controller)
            : base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false, controller)
        {
            using (Tracing.CreateTraceEntryExit())
            {
            }
        }

        /// <summary>
        /// Gets or sets <see cref="retrieveSettings"/>.
        /// </summary>
        public delegate ArtificialMonitorLayoutSettings Delegate_for_RetrieveSettings(uint sessionUniqueId);

        /// <summary>
        /// Gets or sets <see cref="storeSettings"/>.
        /// </summary>
        public delegate bool Delegate_for_StoreSettings(uint sessionUniqueId, ArtificialMonitorLayoutSettings settings);

        /// <summary>
        /// Returns at once without using the pointer, so a native function never becomes a callback
        /// here and callers must use the Delegate overload.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            return;
        }

        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
            // A delegate of the wrong type for the code throws InvalidCastException; codes other
            // than Get and Set change nothing.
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

        public bool StoreSettings(ArtificialMonitorLayoutSettings settings)
        {
            using (Tracing.CreateTraceEntryExit())
            {
                // storeSettings must be registered first, because invoking a null delegate throws
                // NullReferenceException.
                return storeSettings(SessionId, settings);
            }
        }

        public ArtificialMonitorLayoutSettings RetrieveSettings()
        {
            using (Tracing.CreateTraceEntryExit())
            {
                // The same precondition holds for retrieveSettings and the Get callback.
                return retrieveSettings(SessionId);
            }
        }


        protected override void ProcessData(byte[] data)
        {
        }

        protected override void PipeStateChange(bool newActiveState)
        {
        }
    }
}
