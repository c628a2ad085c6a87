using System;
using System.Windows.Forms;
using Obrotro.ICA.Desktop.Display;
using System.Runtime.InteropServices;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    /// <summary>
    /// Reads and writes display settings only through host callbacks; it passes
    /// Constants.VC_INVALID, so it uses no virtual channel of its own.
    /// </summary>
    public sealed class DisplayManager : RedirectionManagerBase
    {
        public Delegate_for_StoreSettings storeSettings = null;

        public Delegate_for_RetrieveSettings retrieveSettings = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayManager"/> class.
        /// DisplayManager handles storing and retrieving the current Display Settings and updating DisplayControl when these settings change
        /// NOTE: The default behaviour of this manager is to set the mode to resolution based (ActualSize) unless the application explicitly changes this.
        /// </summary>
        /// <param name="sessionUniqueId">
        /// uint associated with a session, supplied by ICA Client
        /// </param>
        /// <param name="callbacks">
        /// InteropCallback class instance populated by the client
        /// </param>
        /// <param name="parent">
        /// The form that will parent this UI.  For docking, etc.
        /// </param>
        /// <param name="controller">
        /// Display Control of the session.
        /// </param>
        public DisplayManager(uint sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent, Controller controller)
            : base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false, controller)
        {
            using (Tracing.CreateTraceEntryExit())
            {
            }
        }

        /// <summary>
        /// Gets or sets <see cref="retrieveSettings"/>.
        /// </summary>
        public delegate DisplaySettings Delegate_for_RetrieveSettings(uint sessionUniqueId);

        /// <summary>
        /// Gets or sets <see cref="storeSettings"/>.
        /// </summary>
        public delegate bool Delegate_for_StoreSettings(uint sessionUniqueId, DisplaySettings settings);

        /// <summary>
        /// Same pattern as InteropCallback: the code picks the delegate type used to wrap the
        /// native pointer.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Null for any code other than Get or Set, which makes the marshalling call below
            // throw.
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

        /// <summary>
        /// The cast throws if the delegate does not match the signature expected for the code.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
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

        /// <summary>
        /// Throws NullReferenceException if no Set callback has been registered.
        /// </summary>
        public bool StoreSettings(DisplaySettings settings)
        {                      
            return storeSettings(SessionId, settings);
        }

        /// <summary>
        /// Throws NullReferenceException if no Get callback has been registered; the host decides
        /// what is returned.
        /// </summary>
        public DisplaySettings RetrieveSettings()
        {
            return retrieveSettings(SessionId);
        }


        /// <summary>
        /// Nothing to process, since this manager has no channel data.
        /// </summary>
        protected override void ProcessData(byte[] data)
        {
        }

        protected override void PipeStateChange(bool newActiveState)
        {
        }
    }
}
