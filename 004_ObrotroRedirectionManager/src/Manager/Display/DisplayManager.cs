namespace Obrotro.RedirectionManager.Manager.Display
{
    using Obrotro.Diagnostics.Tracing;
    using Obrotro.RedirectionManager.COM;
    using Obrotro.RedirectionManager.Manager.Common;
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;

    /// <summary>
    /// public class to manage the display operations
    /// </summary>
    public sealed class DisplayManager : RedirectionManagerBase, IDisplayManager
    {
        /// <summary>
        /// storeSettings
        /// </summary>
        public Delegate_for_StoreSettings storeSettings;
        /// <summary>
        /// retrieveSettings
        /// </summary>
        public Delegate_for_RetrieveSettings retrieveSettings;
        /// <summary>
        /// Initializes a new instance of the DisplayManager class.
        /// This is the constructor where it really does something, initializing the Data 
        /// Transfer i.e Virtual channel
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <param name="callbacks"></param>
        /// <param name="parent"></param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public DisplayManager(
            int sessionUniqueId,
            InteropCallback callbacks,
            Win32WindowHandle parent)
            : base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false)
        {
            // VC_INVALID is passed because display settings go through native callbacks, not a
            // channel of this manager.
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
            }
        }

        /// <summary>
        /// register call back
        /// </summary>
        /// <param name="code"></param>
        /// <param name="ptrNativeFunction"></param>
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Codes that match no case leave type null, and GetDelegateForFunctionPointer then
            // throws ArgumentNullException.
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

            // The native function has to stay valid for as long as this delegate can be called.
            this.RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, type));
        }

        /// <summary>
        /// RegisterCallback
        /// </summary>
        /// <param name="code"></param>
        /// <param name="method"></param>
        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
            // An unknown code is ignored silently. The cast throws if the delegate does not match
            // the expected type.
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
        /// Delegate for RetrieveSettings
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <returns>Delegate for RetrieveSettings</returns>
        public delegate IDisplaySettings Delegate_for_RetrieveSettings(int sessionUniqueId);
        /// <summary>
        /// Delegate for StoreSettings
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <param name="settings"></param>
        /// <returns>Delegate for StoreSettings</returns>
        public delegate bool Delegate_for_StoreSettings(
            int sessionUniqueId,
            IDisplaySettings settings);

        /// <summary>
        /// StoreSettings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns>StoreSettings</returns>
        public bool StoreSettings(IDisplaySettings settings)
        {
            // Throws NullReferenceException if no Set callback has been registered.
            return this.storeSettings(this.SessionId, settings);
        }

        /// <summary>
        /// RetrieveSettings
        /// </summary>
        /// <returns>RetrieveSettings</returns>
        public IDisplaySettings RetrieveSettings()
        {
            // Throws NullReferenceException if no Get callback has been registered.
            return this.retrieveSettings(this.SessionId);
        }

        /// <summary>
        /// ProcessData
        /// </summary>
        /// <param name="data"></param>
        protected override void ProcessData(byte[] data)
        {
            // Display manager doesn't need this. kept because it is defined as abstract in base class
        }

        /// <summary>
        /// PipeStateChange
        /// </summary>
        /// <param name="newActiveState"></param>
        protected override void PipeStateChange(bool newActiveState)
        {
            // Display manager doesn't need this. kept because it is defined as abstract in base class
        }
    }
}
