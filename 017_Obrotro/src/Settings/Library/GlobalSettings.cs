/*
 * Loads a fixed set of global viewer options from a data store whose file path comes from a
 * registry value, and exposes them as typed properties with built-in defaults. The constructor
 * reads each option once into a nullable field, so null means the option was never stored, and
 * each getter substitutes its own default for null. Each setter updates its field and then calls
 * UpdateDataStore, which rewrites every non-null option under a lock. IsAdmin is a separate static
 * check of the current process's Windows token.
 */
using Microsoft.Win32;
using System;
using System.Security.Principal;
using DesktopLockConfigHelper;
using Windows.Win32;
using Windows.Win32.Security;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Settings.Library
{
    public class GlobalSettings    
    {
        /// <summary>
        /// Null when the registry gives no path or an empty one; UpdateDataStore picks its lock
        /// based on whether this is null.
        /// </summary>
        private readonly string globalConfigFilePath;

        public CustomerConfigurableSettings Toolbar { get; private set; }
        /// <summary>
        /// Nullable backing fields: null means the store had no value, which lets the getters apply
        /// their own defaults and lets UpdateDataStore skip options that were never set.
        /// </summary>
        private bool? _DisableDisconnectWarning;
        private bool? _DisableICOFocusFix;
        private int? _ExtendConnectScreenMS;
        private bool? _PreventCgpWarnings;
        /// <summary>
        /// Values for PreventAlwaysOnTopWindowPopover; the setter does not check that a value is
        /// one of these, and an unset option reads as the disabled value 0.
        /// </summary>
        public const int PREVENT_ALWAYS_ON_TOP_WINDOW_POPOVER_VALUE_DISABLED = 0;
        public const int PREVENT_ALWAYS_ON_TOP_WINDOW_POPOVER_VALUE_ENABLED_ON_WIN7 = 1;
        public const int PREVENT_ALWAYS_ON_TOP_WINDOW_POPOVER_VALUE_ENABLED = 2;
        private int? _PreventAlwaysOnTopWindowPopover;
        private bool? _DesktopLockMode;

        public GlobalSettings()
        {
            // Looks up GlobalConfigFilePath under HKCU and HKLM, in that order; the cast to string
            // throws if the value found is of another registry type.
            globalConfigFilePath = (string)RegistryDataStore.registryValueFallback(
                new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine },
                @"Software\Obrotro\XenDesktop\DesktopViewer\",
                "GlobalConfigFilePath");

            // An empty registry value is treated the same as a missing one.
            if(globalConfigFilePath != null && globalConfigFilePath.Length == 0)
            {
                globalConfigFilePath = null;
            }

            // Opened with false here and with true in UpdateDataStore; Commit is called only after
            // all reads are done.
            DataStore globalSettings = DataStore.Create(null, globalConfigFilePath, false);

            // Each cast to a nullable type keeps a missing setting as null rather than turning it
            // into a default value.
            _DisableDisconnectWarning = (bool?)globalSettings.GetSetting("DisableDisconnectWarning", typeof(bool));
            _DisableICOFocusFix = (bool?)globalSettings.GetSetting("DisableICOFocusFix", typeof(bool));
            _ExtendConnectScreenMS = (int?)globalSettings.GetSetting("ExtendConnectScreenMS", typeof(int));
            _PreventCgpWarnings = (bool?)globalSettings.GetSetting("PreventCgpWarnings", typeof(bool));
            _PreventAlwaysOnTopWindowPopover = (int?)globalSettings.GetSetting("PreventAlwaysOnTopWindowPopover", typeof(int));

            string DesktopLockMessage;
            // Desktop lock state comes from the helper rather than the data store and has no
            // setter, so it is never written back; the helper's message is only traced.
            _DesktopLockMode = new DesktopLockConfigHelper.DesktopLockConfigHelper().IsDesktopLockEnabled(out DesktopLockMessage, 0);
            TraceModule<MyTraceModuleInstaller>.TraceInformation("DesktopLock Info: " + DesktopLockMessage);
            // These two options are fixed after construction and are not included in
            // UpdateDataStore.
            ForceFullScreenStartup = (bool?)globalSettings.GetSetting("ForceFullscreen", typeof(bool));
            AlwaysUseAllMonitorsForMaximize = (bool?)globalSettings.GetSetting("UseAllMonitorsWhenMaximizing", typeof(bool));

            globalSettings.Commit();

            // Toolbar and CSI notification settings are built after the store is committed and are
            // handled by CustomerConfigurableSettings, not by UpdateDataStore.
            this.Toolbar = new CustomerConfigurableSettings(enableoption: true, groupName: "Toolbar", optionNames: ToolbarOptionNames.GetAll(), regConfigFileOptionName: "Toolbar");
            this.CSINotification = new CustomerConfigurableSettings(enableoption: false, groupName: "CSI", optionNames: new[] { "enableCsiNotifications" }, regConfigFileOptionName: "ICA Client");
        }

        /// <summary>
        /// Static so every instance writing to a configured file takes the same lock; with no file
        /// path each instance locks its own dummyLock, so instances do not wait on each other then.
        /// </summary>
        private static readonly object globalConfigFileLock = new object();
        private readonly object dummyLock = new object();
        
        /// <summary>
        /// Writes all non-null options, not only the one just changed. For example, if
        /// DisableDisconnectWarning was loaded and ExtendConnectScreenMS is then set to 500, both
        /// values are written before the commit.
        /// </summary>
        private void UpdateDataStore()
        {
            lock (globalConfigFilePath != null ? globalConfigFileLock : dummyLock)
            {
                DataStore globalSettings = DataStore.Create(null, globalConfigFilePath, true);
                if (_DisableDisconnectWarning != null)
                    globalSettings.SetSetting("DisableDisconnectWarning", (bool)_DisableDisconnectWarning);
                if (_DisableICOFocusFix != null)
                    globalSettings.SetSetting("DisableICOFocusFix", (bool)_DisableICOFocusFix);
                if (_ExtendConnectScreenMS != null)
                    globalSettings.SetSetting("ExtendConnectScreenMS", (int)_ExtendConnectScreenMS);
                if (_PreventCgpWarnings != null)
                    globalSettings.SetSetting("PreventCgpWarnings", (bool)_PreventCgpWarnings);
                if (_PreventAlwaysOnTopWindowPopover != null)
                    globalSettings.SetSetting("PreventAlwaysOnTopWindowPopover", (int)_PreventAlwaysOnTopWindowPopover);
                globalSettings.Commit();
            }
        }

        public bool DisableDisconnectWarning
        {
            get
            {
                return _DisableDisconnectWarning ?? false;
            }
            set
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("GlobalSetting: DisableDisconnectWarning.Set: Entry. value: {0}.", value.ToString());
                this._DisableDisconnectWarning = value;
                UpdateDataStore();
            }
        }

        public bool DisableICOFocusFix
        {
            get
            {
                // Unlike the other booleans here, an unset DisableICOFocusFix reads as true.
                return _DisableICOFocusFix ?? true;
            }
            set
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("GlobalSetting: DisableICOFocusFix.Set: Entry. value: {0}.", value.ToString());
                this._DisableICOFocusFix = value;
                UpdateDataStore();
            }
        }

        public int ExtendConnectScreenMS
        {
            get
            {
                return _ExtendConnectScreenMS ?? 0;
            }
            set
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("GlobalSetting: ExtendConnectScreenMS.Set: Entry. value: {0}.", value.ToString());
                this._ExtendConnectScreenMS = value;
                UpdateDataStore();
            }
        }

        public bool PreventCgpWarnings
        {
            get
            {
                return _PreventCgpWarnings ?? false;
            }
            set
            {

                TraceModule<MyTraceModuleInstaller>.TraceInformation("GlobalSetting: PreventCgpWarnings.Set: Entry. value: {0}.", value.ToString());
                this._PreventCgpWarnings = value;
                UpdateDataStore();
            }
        }

        public int PreventAlwaysOnTopWindowPopover
        {
            get
            {
                return _PreventAlwaysOnTopWindowPopover ?? 0;
            }
            set
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("GlobalSetting: PreventAlwaysOnTopWindowPopover.Set: Entry. value: {0}.", value.ToString());
                this._PreventAlwaysOnTopWindowPopover = value;
                UpdateDataStore();
            }
        }

        public bool DesktopLockMode
        {
            get
            {
                return _DesktopLockMode ?? false;
            }
        }

        public bool? ForceFullScreenStartup { get; private set; }

        /// <summary>
        /// If <c>true</c>, maximizes Destop Viewer window over all monitors, even if
        /// session is restricted to a single monitor. Useful for simulating a multi-
        /// monitor environment by covering most of the screen.
        /// </summary>
        public bool? AlwaysUseAllMonitorsForMaximize { get; private set; }

        public CustomerConfigurableSettings CSINotification { get; private set; }

        /// <summary>
        /// Determines if the current process has administrator privileges.  Handles normal elevation on Windows Vista and
        /// above with UAC enabled.
        /// Should be invoked in the context of the process for which it is to be determined.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown if the current user identity can't be determined</exception>
        /// <returns><c>true</c> if the current user is in the Administrator group, or has token elevation, <c>false</c> otherwise</returns>
        public static bool IsAdmin()
        {
            // Turns a null identity into an InvalidOperationException instead of failing later on
            // a null reference.
            WindowsIdentity identity = WindowsIdentity.GetCurrent() ?? throw new InvalidOperationException("Couldn't get the current user identity");

            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // Group membership is checked first; only a non-member on Windows NT version 6 or
            // later reaches the token query.
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }
            else if (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT || System.Environment.OSVersion.Version.Major < 6)
            {
                return false;
            }


            // A TOKEN_ELEVATION_TYPE value is 32 bits, so four bytes are enough; only the low byte
            // is read below, which holds the whole value for the small enum values on
            // little-endian Windows.
            Span<byte> elevationBuffer = stackalloc byte[4];
            using (var token = new SafeAccessTokenHandle(identity.Token))
            {
                // On failure the last Win32 error becomes the inner exception, so callers see
                // InvalidOperationException either way.
                if (!PInvoke.GetTokenInformation(token, TOKEN_INFORMATION_CLASS.TokenElevationType, elevationBuffer, out uint _))
                {
                    Exception ex = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    throw new InvalidOperationException("Couldn't get token information", ex);
                }

                TOKEN_ELEVATION_TYPE elevationType = (TOKEN_ELEVATION_TYPE)elevationBuffer[0];
                switch (elevationType)
                {
                    case TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault:
                        // TokenElevationTypeDefault - User is not using a split token, so they cannot elevate.
                        return false;
                    case TOKEN_ELEVATION_TYPE.TokenElevationTypeFull:
                        // TokenElevationTypeFull - User has a split token, and the process is running elevated.
                        return true;
                    // Because a limited split token also returns true, a non-elevated process of a
                    // user who is able to elevate counts as admin.
                    case TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited:
                        // TokenElevationTypeLimited - User has a split token, but the process is not running elevated.
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
