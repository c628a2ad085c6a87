/*
 * Stores and fetches a session's artificial monitor layout settings through two callbacks that a
 * host supplies, instead of through the pipe traffic the base class carries. The host registers a
 * getter and a setter with the Delegate overload of RegisterCallback. StoreSettings and
 * RetrieveSettings then call those callbacks with this manager's SessionId. ProcessData and
 * PipeStateChange have empty bodies, so incoming pipe data and pipe state changes have no effect
 * here.
 */
using System;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Common;

namespace Obrotro.RedirectionManager.Manager.ArtificialMonitorLayout
{
    public sealed class ArtificialMonitorLayoutManager
        :
            RedirectionManagerBase,
            IArtificialMonitorLayoutManager
    {
        public delegate IArtificialMonitorLayoutSettings Delegate_for_RetrieveSettings(int sessionUniqueId);

        public delegate bool Delegate_for_StoreSettings(int sessionUniqueId, IArtificialMonitorLayoutSettings settings);

        // The delegate instances
        public Delegate_for_StoreSettings storeSettings;

        public Delegate_for_RetrieveSettings retrieveSettings;

        // Constructor
        public ArtificialMonitorLayoutManager(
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
        // IArtificialMonitorLayoutManager impl
        //
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
        }

        /// <summary>
        /// Get fills retrieveSettings and Set fills storeSettings. A delegate of another type makes
        /// the cast throw InvalidCastException. Any other code leaves both fields as they were.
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
            }
        }

        public bool StoreSettings(IArtificialMonitorLayoutSettings settings)
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            // Needs an earlier RegisterCallback with Set (and with Get for RetrieveSettings),
            // because calling a field that is still null throws NullReferenceException.
            return storeSettings(SessionId, settings);
        }

        public IArtificialMonitorLayoutSettings RetrieveSettings()
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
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
