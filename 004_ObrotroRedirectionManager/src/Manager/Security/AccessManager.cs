/*
 * Defines three settings managers, AudioAccessManager, FileAccessManager and TWAINAccessManager,
 * whose bodies are identical apart from the local variable name. Each holds a Get and a Set
 * callback for IAccessSettings, registered either as a managed delegate or as a native function
 * pointer. The pointer form is converted into the class's own nested delegate type and then passed
 * to the Delegate overload. StoreSettings and RetrieveSettings simply call the stored callback
 * with the base class's SessionId. The data and pipe-state overrides do nothing, so the settings
 * callbacks are each class's only working path.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Common;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager.Manager.Security
{
    /// <summary>
    /// Each class declares its own nested delegate types, so a delegate built for one class does
    /// not pass the cast in another class's RegisterCallback, even though the signatures match.
    /// </summary>
    public sealed class AudioAccessManager : RedirectionManagerBase, IAccessManager
    {
        /// <summary>
        /// Both fields stay null until RegisterCallback supplies them, and being public they can
        /// also be assigned directly.
        /// </summary>
        public Delegate_for_RetrieveSettings retrieveSettings;
        public Delegate_for_StoreSettings storeSettings;

        public delegate IAccessSettings Delegate_for_RetrieveSettings(int sessionUniqueId);

        public delegate bool Delegate_for_StoreSettings(int sessionUniqueId, IAccessSettings settings);

        /// <summary>
        /// Passes Constants.VC_INVALID and false to the base, the same arguments the other two
        /// managers use.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public AudioAccessManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent) :
            base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false)
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
        }

        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Get and Set select a delegate type; any other code leaves EeImplType null, and
            // GetDelegateForFunctionPointer then throws ArgumentNullException.
            Type EeImplType = null;
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                    EeImplType = typeof(Delegate_for_RetrieveSettings);
                    break;
                case SettingsCallbackFunction.Set:
                    EeImplType = typeof(Delegate_for_StoreSettings);
                    break;
            }
            // A zero ptrNativeFunction also throws here, before anything is stored.
            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, EeImplType));
        }

        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
            // A method of the wrong delegate type throws InvalidCastException; an unrecognised
            // code is ignored.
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
            // Requires a prior Set registration, otherwise NullReferenceException; the result is
            // the callback's own success flag.
            return storeSettings(SessionId, settings);
        }

        public IAccessSettings RetrieveSettings()
        {
            // Requires a prior Get registration; a null result from the callback is passed through
            // unchanged.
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

    /// <summary>
    /// Same registration and forwarding rules as AudioAccessManager, using its own nested delegate
    /// types.
    /// </summary>
    public sealed class FileAccessManager : RedirectionManagerBase, IAccessManager
    {
        public Delegate_for_RetrieveSettings retrieveSettings;
        public Delegate_for_StoreSettings storeSettings;

        public delegate IAccessSettings Delegate_for_RetrieveSettings(int sessionUniqueId);

        public delegate bool Delegate_for_StoreSettings(int sessionUniqueId, IAccessSettings settings);

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public FileAccessManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent) :
            base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false)
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
        }

        /// <summary>
        /// As in the other managers, only Get and Set yield a delegate type, and any other code
        /// fails in the conversion below.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            Type EeImplType = null;
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                    EeImplType = typeof(Delegate_for_RetrieveSettings);
                    break;
                case SettingsCallbackFunction.Set:
                    EeImplType = typeof(Delegate_for_StoreSettings);
                    break;
            }
            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, EeImplType));
        }

        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
            // Casting to this class's nested delegate types means a delegate built for another
            // manager is rejected with InvalidCastException.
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
            // Invoking a null storeSettings throws NullReferenceException, so Set must be
            // registered first.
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

    /// <summary>
    /// Same registration and forwarding rules as the other two managers, using its own nested
    /// delegate types.
    /// </summary>
    public sealed class TWAINAccessManager : RedirectionManagerBase, IAccessManager
    {
        public Delegate_for_RetrieveSettings retrieveSettings;
        public Delegate_for_StoreSettings storeSettings;

        public delegate IAccessSettings Delegate_for_RetrieveSettings(int sessionUniqueId);

        public delegate bool Delegate_for_StoreSettings(int sessionUniqueId, IAccessSettings settings);

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public TWAINAccessManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent) :
            base(sessionUniqueId, callbacks, Constants.VC_INVALID, parent, false)
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
        }

        /// <summary>
        /// Only Get and Set pick a type; any other code leaves it null and the conversion throws.
        /// </summary>
        public void RegisterCallback(SettingsCallbackFunction code, IntPtr ptrNativeFunction)
        {
            Type EeImplType = null;
            switch (code)
            {
                case SettingsCallbackFunction.Get:
                    EeImplType = typeof(Delegate_for_RetrieveSettings);
                    break;
                case SettingsCallbackFunction.Set:
                    EeImplType = typeof(Delegate_for_StoreSettings);
                    break;
            }
            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, EeImplType));
        }

        public void RegisterCallback(SettingsCallbackFunction code, Delegate method)
        {
            // Unknown codes leave both fields as they were.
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
            // Throws NullReferenceException until a Set callback exists.
            return storeSettings(SessionId, settings);
        }

        public IAccessSettings RetrieveSettings()
        {
            // Throws NullReferenceException until a Get callback exists.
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
