/*
 * Loads a native feature-flag library into the process and exposes its exported functions as
 * static C# methods that return flag values. The static constructor runs Init once. Init looks for
 * the library first in the running executable's folder and then at a path read from a registry
 * value chosen by process architecture. It then resolves one export for each
 * FeatureFlagHelperMethods member into the shared _functions table. Each public method checks
 * _isInitialized, looks up its pointer, wraps it in a delegate with the matching native signature,
 * and calls it. Failures along that path are written to Trace and turned into a fixed per-method
 * default instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Obrotro.FeatureFlagsWrapper
{
    /// <summary>
    /// All state lives in static fields filled by the static constructor, so the native library is
    /// loaded and its exports are resolved at most once per AppDomain, before the first member is
    /// used.
    /// </summary>
    internal static class FeatureFlagHelper
    {

        // Registry path for module name
        public const string CWARegistryLocation = @"Software\Obrotro\Install\ICA Client";
        public const string CWALaunchLocation = "InstallFolder";
        public const string Receiver = "Receiver";
        /// <summary>
        /// File name that Init appends to the executable's directory when probing for the library
        /// there.
        /// </summary>
        public const string FeatureFlagHelperDLL = "FeatureFlagHelper.dll";

        // Path to the FeatureFlagHelper dll
        public const string FeatureFlagHelperPath = @"Software\Obrotro\Receiver\Modules\FeatureFlagHelper.dll";

        /// <summary>
        /// Zero means no library is loaded yet; Init checks it after each load attempt to decide
        /// whether to try the next location.
        /// </summary>
        private static IntPtr _moduleHandle = IntPtr.Zero;
        /// <summary>
        /// Set to true only after the library has loaded and the export scan has run; every public
        /// method tests it first and returns its default while it is false.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Maps each method identifier to its resolved export address. A missing key means
        /// GetProcAddress found no export of that name, and the matching wrapper then returns its
        /// default.
        /// </summary>
        private static readonly Dictionary<FeatureFlagHelperMethods, IntPtr> _functions = new Dictionary<FeatureFlagHelperMethods, IntPtr>();

        /// <summary>
        /// Status codes the native side writes or returns; the numeric values 0 and 1 must stay
        /// equal to the native definitions, because they cross the boundary as plain ints.
        /// </summary>
        private enum FEATURE_FLAG_STATUS : int
        {
            FLAG_FOUND = 0,
            FLAG_NOTFOUND = 1
        };

        /// <summary>
        /// Init passes each member's ToString() to GetProcAddress as the export name, so member
        /// names must match the native export names exactly. Renaming a member breaks its lookup,
        /// and adding a member adds one more export to resolve.
        /// </summary>
        private enum FeatureFlagHelperMethods
        {
            isAuthmanLiteEnabled,
            isLongLivedTokenEnabled,
            isConnectionLeaseEnabled,
            isIcaFileInMemoryEnabled,
            isSendNetworkInfoToCASEnabled,
            isDevicePostureEnabled,
            isSeamlessZtnaSsoEnabled,
            isCwaToSraIpcEnabled,
            isCwaToSraCloudStoreEnabled,
            isCommonGacsLibraryFlowEnabled,
            isHTTPRedirectionEnabled,
            isUserAgentControllerEnabled,
            isTokenStoringEnabled,
            isConfigAccountFromSelfServiceEnabled,
            isSoftwareRenderingEnabledforSelfService,
            isAnalyticsBufferingEnabled,
            isAccountMigrationEnabled,
            isEdgeWebviewEnabled,
            isOverLayGreyScreenRemovalEnabled,
            isJumpListSupportEnabled,
            isStartMenuActionsSupportEnabled,
            isReconnectionPromptEnabled,
            isNewLaunchExpEnabled,
            isPerformanceInstrumentationEnabled,
            isAppProtectionAntiDllInjectionEnabled,
            isAppProtectionHealthCheckerEnabled,
            isAppProtectionEventsToDirectorEnabled,
            isQuickDesktopLaunchEnabled,
            isLaunchCEBFromWSUIEnabled,
            isDesktopViewerPowerSavingEnabled,
            isNewLaunchExperienceForSFEnabled,
            isCompressedGroupsEnabled,
            isDesktopShortcutsViaWSUIEnabled,
            isQuickDesktopLaunchForSFEnabled,
            isUnifiedAuthenticationEnabled,
            isAADSSOEnabled,
            isAuthenticatedGACSSupportEnabled,
            isAuthenticatedGACSSupportForOnPremPostAuthEnabled,
            isSelfServicePerfImprovementEnabled,
            isBrowserModeForCloudEnabled,
            isOnPremFTUPerfImprovementEnabled,
            isStaLeaseFallbackEnabled,
            isLocalAppProtectionEnabled,
            isChromiumTabStyleEnabled,
            isGoNativeForCloudEnabled,
            isResumableDownloadEnabled,
            isMultiStoreGACSSupportEnabled,
            isSingleStoreHybridGACSSupportEnabled,
            isGacsHybridForBeEnabled,
            isBatchingFilesForShieldEnabled,
            isVisuallyReadyNotificationsEnabled,
            isSimplifyBeaconLogicEnabled,
            isWorkspaceRestarterEnabled,
            isConnectionStrengthIndicatorEnabled,
            isOfflineAvailabilityIndicatorEnabled,
            isSentryForLaunchFailureEnabled,
            isSentryForAmEnabled,
            isScheduledAutoUpdateEnabled,
            isDiagnosticToolAsAdminEnabled,
            isDSAuthResiliencyEnabled,
            isGatewayDNSCachingEnabled,
            isActiveUserUpdateFeatureEnabled,
            isSentryForKernelCrashEnabled,
            isSentryForClientEnabled,
            isUdtRetryThreadEnabled,
            isAudioPLCEnabled,
            isResetSSLContextOnLogonEnabled,
            isPrinterMonitoringForClientEnabled,
            isInSessionReconnectEnabled,
            isPopSurveyEnabled,
            isWebLogOffSupportEnabled,
            isUsbRestartDeviceV2Enabled,
            isNewEndPointSettingsUIEnabled,
            isNewInSessionSettingsUIEnabled,
            isNewSettingsUIEnabled,
            isHdxDirectIntelligentRoutingEnabled,
            isVdgusbnV2Enabled,
            isFeatureEnabled,
            isSentryCrashReportingEnabled,
            getFeatureFlagStringValue,
            getFeatureFlagDwordValue,
            GetUpdaterChannelingConfig,
            isSilentAutoUpdateEnabled,
            getPluginsFeatureFlagStatusForCsharp,
            GetSelectedUpdaterChannelFromLD,
            useCEBFeatureFlags,
            isAutoUpdateV2Enabled,
            isAotLogCollectionEnabled,
            IsFeatureFlagEnabled,
            GetFeatureFlagDword,
            GetFeatureFlagString,
        }

        /// <summary>
        /// Win32 LoadLibrary with the path marshalled as an ANSI string. It returns IntPtr.Zero on
        /// failure, which is the only failure signal Init checks. The search-path attribute
        /// controls where kernel32 itself is loaded from, not the path passed in.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        /// <summary>
        /// Win32 GetProcAddress; export names are narrow strings, hence CharSet.Ansi, and
        /// ExactSpelling stops the runtime from trying A or W suffixed variants of this entry
        /// point.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Runs once before any static member is touched. It calls Init with no path, so Init skips
        /// the explicit-path branch, and the bool result is discarded; a failed load only shows up
        /// through _isInitialized staying false.
        /// </summary>
        static FeatureFlagHelper()
        {
            Init();
        }

        /// <summary>
        /// Reads the library's full path from a registry value whose name is passed in, trying HKLM
        /// before HKCU. It returns an empty string when the key or value is absent, when the value
        /// is empty, or when reading throws.
        /// </summary>
        private static string GetModulePath(string modulePath)
        {
            string strModulePath = string.Empty;
            string strPath = string.Empty;

            RegistryKey myRegKey = null;
            try
            {
                // The key is opened read-only; a missing key yields null rather than an exception.
                myRegKey = Registry.LocalMachine.OpenSubKey(FeatureFlagHelperPath);
                if (myRegKey == null)
                {
                    // HKCU is consulted only when the HKLM key itself is missing. If the HKLM key
                    // exists but lacks the value, the result is empty and HKCU is not tried.
                    myRegKey = Registry.CurrentUser.OpenSubKey(FeatureFlagHelperPath);
                }

                // GetValue returns the supplied empty default when the value name is absent, and
                // the null-coalescing covers a null key. A value that is not a string, such as a
                // DWORD, makes the cast throw InvalidCastException, which the catch below turns
                // into an empty result.
                strPath = (string)(myRegKey?.GetValue(modulePath, strModulePath) ?? strModulePath);

                if (string.IsNullOrEmpty(strPath))
                {
                    Trace.WriteLine("ERROR: Couldn't read FeatureFlagHelper dll registry path");
                }
            }
            catch
            {
                // Any registry failure, including a security exception or a bad cast, falls back
                // to the empty string, and Init treats that as "no registry path".
                strPath = strModulePath;
                Trace.WriteLine("ERROR: Couldn't read FeatureFlagHelper dll registry path due to exception");
            }
            finally
            {
                // Closes whichever key was opened, on both the success and the exception path.
                myRegKey?.Close();
            }

            return strPath;
        }

        /// <summary>
        /// Chooses the registry value name for the running process's architecture, so a process
        /// reads the path of the library built for its own bitness.
        /// </summary>
        private static string GetModulePathName()
        {
            string pRegEntryNameToCheck;
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X64:
                    pRegEntryNameToCheck = "X64";
                    break;
                case Architecture.Arm64:
                    pRegEntryNameToCheck = "ARM64";
                    break;
                // Every architecture other than X64 and Arm64, including X86 and 32-bit Arm, maps
                // to "X86". For example, a 32-bit process on a 64-bit OS reports X86 and reads the
                // "X86" value.
                default:
                    pRegEntryNameToCheck = "X86";
                    break;
            }
            return pRegEntryNameToCheck;
        }

        // This method initializes the module handle and retrieves function pointers  

        private static bool Init(string path = "")
        {
            // Everything, including the export scan, runs inside this try, so an exception at any
            // step leaves _isInitialized false and returns false instead of failing the static
            // constructor.
            try
            {
                // If already initialized, return true  
                if (_isInitialized)
                {
                    return true;
                }

                // An explicit directory wins when given. The static constructor passes none, so
                // from there this branch is skipped.
                if (!string.IsNullOrEmpty(path))
                {
                    // LoadLibrary receives a full path here, so the normal DLL search order is not
                    // used for this attempt.
                    _moduleHandle = LoadLibrary(Path.Combine(path, FeatureFlagHelperDLL));
                }

                // Reached when no path was given or loading from it failed; the probe order is the
                // explicit path, then the executable's folder, then the registry.
                if (_moduleHandle == IntPtr.Zero)
                {
                    // Try loading from the current process directory  
                    using (Process currentProcess = Process.GetCurrentProcess())
                    {
                        // MainModule can be null, and both it and GetDirectoryName are
                        // null-guarded to an empty string. If reading MainModule throws, the outer
                        // catch returns false and the registry fallback is not reached.
                        string modulePath = currentProcess.MainModule?.FileName ?? string.Empty;

                        if (!string.IsNullOrEmpty(modulePath))
                        {
                            // Strips the executable name, for example turning a full .exe path
                            // into its containing folder.
                            modulePath = Path.GetDirectoryName(modulePath) ?? string.Empty;
                        }

                        if (!string.IsNullOrEmpty(modulePath))
                        {
                            // Builds the candidate library path in that folder. If the file is
                            // absent, LoadLibrary returns zero and the registry fallback runs.
                            modulePath = Path.Combine(modulePath, FeatureFlagHelperDLL);
                            _moduleHandle = LoadLibrary(modulePath);
                        }
                    }
                }

                if (_moduleHandle == IntPtr.Zero)
                {
                    // Fallback to registry path  
                    string pathFromRegistry = GetModulePath(GetModulePathName());
                    // An empty registry result means no configured location, so no LoadLibrary
                    // call is made and the handle stays zero.
                    if (!string.IsNullOrEmpty(pathFromRegistry))
                    {
                        _moduleHandle = LoadLibrary(pathFromRegistry);
                    }
                }

                // All three locations failed; the method returns without setting _isInitialized,
                // which makes every wrapper return its default.
                if (_moduleHandle == IntPtr.Zero)
                {
                    Trace.WriteLine("ERROR: FeatureFlagHelper.dll could not be loaded.");
                    return false;
                }

                // Retrieve function pointers  
                if (_moduleHandle != IntPtr.Zero)
                {
                    // Walks every enum member so that one scan fills the whole table. A missing
                    // export is traced but does not stop the scan or fail initialization.
                    foreach (FeatureFlagHelperMethods method in Enum.GetValues(typeof(FeatureFlagHelperMethods)))
                    {
                        // The enum member's name is the export name looked up, for example
                        // isAuthmanLiteEnabled.
                        IntPtr functionPointer = GetProcAddress(_moduleHandle, method.ToString());
                        if (functionPointer == IntPtr.Zero)
                        {
                            Trace.WriteLine($"ERROR: Function {method} not found in {FeatureFlagHelperDLL}.");
                        }
                        else
                        {
                            // Only exports that were found are stored, so TryGetValue in the
                            // wrappers doubles as an "export exists" test.
                            _functions[method] = functionPointer;
                        }
                    }

                    // Set even when some exports were missing. Together with the early return at
                    // the top, this keeps later Init calls from reloading the library or
                    // rescanning exports.
                    _isInitialized = true;
                    return true;
                }


            }
            catch (Exception ex)
            {
                // Only the exception message is traced here, not the stack, and control falls
                // through to return false.
                Trace.WriteLine("ERROR: Exception occurred while loading feature flag handlers: " + ex.Message);
            }

            return false;
        }


        // Marshal the unmanaged function as a delegate  
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool StandardDelegate();

        /// <summary>
        /// Shared body for every parameterless boolean export. It returns the native result, or
        /// defaultValue when initialization failed, when the export is missing, when delegate
        /// creation fails, or when the call throws. Callers choose the default per flag.
        /// </summary>
        private static bool StandardCallHelper(FeatureFlagHelperMethods method, bool defaultValue = false)
        {
            try
            {
                // Checked on every call because Init may have failed; without this guard the
                // lookup below would simply miss and return the same default with a less specific
                // trace message.
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                // A missing key means the export was not found at load time, and the flag reports
                // its default.
                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue;
                }

                // Wraps the raw address in a StandardDelegate. The runtime cannot verify that the
                // native function really takes no arguments and returns a Win32 BOOL; a mismatch
                // here corrupts the call.
                var function = Marshal.GetDelegateForFunctionPointer<StandardDelegate>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                // The bool return uses the default 4-byte Win32 BOOL marshalling, so any nonzero
                // native value becomes true.
                return function();
            }
            catch (Exception e)
            {
                // The full exception, stack included, is traced, and the method then returns
                // defaultValue.
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return defaultValue;
        }
        /// <summary>
        /// Reports true when the native library or this export is unavailable or the call fails;
        /// the flags from here to isConnectionLeaseEnabled share that on-by-default fallback.
        /// </summary>
        public static bool isAuthmanLiteEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAuthmanLiteEnabled, defaultValue: true);
        }

        public static bool isLongLivedTokenEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isLongLivedTokenEnabled, defaultValue: true);
        }

        public static bool isConnectionLeaseEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isConnectionLeaseEnabled, defaultValue: true);
        }

        /// <summary>
        /// Passes no defaultValue, so a missing library or export reports false; the same
        /// off-by-default fallback applies through isCommonGacsLibraryFlowEnabled.
        /// </summary>
        public static bool isIcaFileInMemoryEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isIcaFileInMemoryEnabled);
        }

        public static bool isSendNetworkInfoToCASEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSendNetworkInfoToCASEnabled);
        }

        public static bool isDevicePostureEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDevicePostureEnabled);
        }

        public static bool isSeamlessZtnaSsoEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSeamlessZtnaSsoEnabled);
        }

        public static bool isCwaToSraIpcEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isCwaToSraIpcEnabled);
        }

        public static bool isCwaToSraCloudStoreEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isCwaToSraCloudStoreEnabled);
        }

        public static bool isCommonGacsLibraryFlowEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isCommonGacsLibraryFlowEnabled);
        }

        /// <summary>
        /// Falls back to true, as do the next three flags through
        /// isConfigAccountFromSelfServiceEnabled.
        /// </summary>
        public static bool isHTTPRedirectionEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isHTTPRedirectionEnabled, defaultValue: true);
        }

        public static bool isUserAgentControllerEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isUserAgentControllerEnabled, defaultValue: true);
        }

        public static bool isTokenStoringEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isTokenStoringEnabled, defaultValue: true);
        }

        public static bool isConfigAccountFromSelfServiceEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isConfigAccountFromSelfServiceEnabled, defaultValue: true);
        }

        /// <summary>
        /// Off by default on failure, unlike the true-default flags on either side of it.
        /// </summary>
        public static bool isSoftwareRenderingEnabledforSelfService()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSoftwareRenderingEnabledforSelfService);
        }

        /// <summary>
        /// On by default when the native call cannot be made.
        /// </summary>
        public static bool isAnalyticsBufferingEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAnalyticsBufferingEnabled, defaultValue: true);
        }

        /// <summary>
        /// Off by default when the native call cannot be made.
        /// </summary>
        public static bool isAccountMigrationEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAccountMigrationEnabled);
        }

        /// <summary>
        /// This flag and isOverLayGreyScreenRemovalEnabled both fall back to true.
        /// </summary>
        public static bool isEdgeWebviewEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isEdgeWebviewEnabled, defaultValue: true);
        }

        public static bool isOverLayGreyScreenRemovalEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isOverLayGreyScreenRemovalEnabled, defaultValue: true);
        }

        /// <summary>
        /// Falls back to false; the same holds for each flag down to
        /// isAppProtectionAntiDllInjectionEnabled.
        /// </summary>
        public static bool isJumpListSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isJumpListSupportEnabled);
        }

        public static bool isStartMenuActionsSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isStartMenuActionsSupportEnabled);
        }

        public static bool isReconnectionPromptEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isReconnectionPromptEnabled);
        }

        public static bool isNewLaunchExpEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewLaunchExpEnabled);
        }

        public static bool isPerformanceInstrumentationEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isPerformanceInstrumentationEnabled);
        }

        public static bool isAppProtectionAntiDllInjectionEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionAntiDllInjectionEnabled);
        }

        /// <summary>
        /// This flag and isAppProtectionEventsToDirectorEnabled fall back to true, unlike
        /// isAppProtectionAntiDllInjectionEnabled just above.
        /// </summary>
        public static bool isAppProtectionHealthCheckerEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionHealthCheckerEnabled, defaultValue: true);
        }

        public static bool isAppProtectionEventsToDirectorEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionEventsToDirectorEnabled, defaultValue: true);
        }

        /// <summary>
        /// Off by default on failure; the long run of false-default flags continues through
        /// isChromiumTabStyleEnabled.
        /// </summary>
        public static bool isQuickDesktopLaunchEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isQuickDesktopLaunchEnabled);
        }

        public static bool isLaunchCEBFromWSUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isLaunchCEBFromWSUIEnabled);
        }

        public static bool isDesktopViewerPowerSavingEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDesktopViewerPowerSavingEnabled);
        }

        public static bool isNewLaunchExperienceForSFEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewLaunchExperienceForSFEnabled);
        }

        public static bool isCompressedGroupsEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isCompressedGroupsEnabled);
        }

        public static bool isDesktopShortcutsViaWSUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDesktopShortcutsViaWSUIEnabled);
        }

        public static bool isQuickDesktopLaunchForSFEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isQuickDesktopLaunchForSFEnabled);
        }

        public static bool isUnifiedAuthenticationEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isUnifiedAuthenticationEnabled);
        }

        public static bool isAADSSOEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAADSSOEnabled);
        }

        public static bool isAuthenticatedGACSSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAuthenticatedGACSSupportEnabled);
        }

        public static bool isAuthenticatedGACSSupportForOnPremPostAuthEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAuthenticatedGACSSupportForOnPremPostAuthEnabled);
        }

        public static bool isSelfServicePerfImprovementEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSelfServicePerfImprovementEnabled);
        }

        public static bool isBrowserModeForCloudEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isBrowserModeForCloudEnabled);
        }

        public static bool isOnPremFTUPerfImprovementEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isOnPremFTUPerfImprovementEnabled);
        }

        public static bool isStaLeaseFallbackEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isStaLeaseFallbackEnabled);
        }

        public static bool isLocalAppProtectionEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isLocalAppProtectionEnabled);
        }

        public static bool isChromiumTabStyleEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isChromiumTabStyleEnabled);
        }

        /// <summary>
        /// This flag and isResumableDownloadEnabled report true when the library or export is
        /// unavailable.
        /// </summary>
        public static bool isGoNativeForCloudEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isGoNativeForCloudEnabled, defaultValue: true);
        }

        public static bool isResumableDownloadEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isResumableDownloadEnabled, defaultValue: true);
        }

        /// <summary>
        /// Off by default; the false fallback continues through isSimplifyBeaconLogicEnabled.
        /// </summary>
        public static bool isMultiStoreGACSSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isMultiStoreGACSSupportEnabled);
        }

        public static bool isSingleStoreHybridGACSSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSingleStoreHybridGACSSupportEnabled);
        }

        public static bool isGacsHybridForBeEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isGacsHybridForBeEnabled);
        }

        public static bool isBatchingFilesForShieldEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isBatchingFilesForShieldEnabled);
        }

        public static bool isVisuallyReadyNotificationsEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isVisuallyReadyNotificationsEnabled);
        }

        public static bool isSimplifyBeaconLogicEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSimplifyBeaconLogicEnabled);
        }

        /// <summary>
        /// On by default; every flag from here through isSentryForAmEnabled falls back to true.
        /// </summary>
        public static bool isWorkspaceRestarterEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isWorkspaceRestarterEnabled, defaultValue: true);
        }

        public static bool isConnectionStrengthIndicatorEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isConnectionStrengthIndicatorEnabled, defaultValue: true);
        }

        public static bool isOfflineAvailabilityIndicatorEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isOfflineAvailabilityIndicatorEnabled, defaultValue: true);
        }

        public static bool isSentryForLaunchFailureEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSentryForLaunchFailureEnabled, defaultValue: true);
        }

        public static bool isSentryForAmEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSentryForAmEnabled, defaultValue: true);
        }

        /// <summary>
        /// Off by default on failure, as are isDiagnosticToolAsAdminEnabled and
        /// isDSAuthResiliencyEnabled.
        /// </summary>
        public static bool isScheduledAutoUpdateEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isScheduledAutoUpdateEnabled);
        }

        public static bool isDiagnosticToolAsAdminEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDiagnosticToolAsAdminEnabled);
        }

        public static bool isDSAuthResiliencyEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isDSAuthResiliencyEnabled);
        }

        /// <summary>
        /// On by default; the true fallback covers each flag through isAudioPLCEnabled.
        /// </summary>
        public static bool isGatewayDNSCachingEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isGatewayDNSCachingEnabled, defaultValue: true);
        }

        public static bool isActiveUserUpdateFeatureEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isActiveUserUpdateFeatureEnabled, defaultValue: true);
        }

        public static bool isSentryForKernelCrashEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSentryForKernelCrashEnabled, defaultValue: true);
        }

        public static bool isSentryForClientEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isSentryForClientEnabled, defaultValue: true);
        }

        public static bool isUdtRetryThreadEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isUdtRetryThreadEnabled, defaultValue: true);
        }

        public static bool isAudioPLCEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isAudioPLCEnabled, defaultValue: true);
        }

        /// <summary>
        /// Falls back to false, between two runs of true-default flags.
        /// </summary>
        public static bool isResetSSLContextOnLogonEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isResetSSLContextOnLogonEnabled);
        }

        /// <summary>
        /// Falls back to true when the native call cannot be made.
        /// </summary>
        public static bool isPrinterMonitoringForClientEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isPrinterMonitoringForClientEnabled, defaultValue: true);
        }

        /// <summary>
        /// This flag and isPopSurveyEnabled fall back to false.
        /// </summary>
        public static bool isInSessionReconnectEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isInSessionReconnectEnabled);
        }

        public static bool isPopSurveyEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isPopSurveyEnabled);
        }

        /// <summary>
        /// Falls back to true when the native call cannot be made.
        /// </summary>
        public static bool isWebLogOffSupportEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isWebLogOffSupportEnabled, defaultValue: true);
        }

        /// <summary>
        /// Off by default; every remaining parameterless flag, through isVdgusbnV2Enabled, falls
        /// back to false.
        /// </summary>
        public static bool isUsbRestartDeviceV2Enabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isUsbRestartDeviceV2Enabled);
        }

        public static bool isNewEndPointSettingsUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewEndPointSettingsUIEnabled);
        }

        public static bool isNewInSessionSettingsUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewInSessionSettingsUIEnabled);
        }

        public static bool isNewSettingsUIEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isNewSettingsUIEnabled);
        }

        public static bool isHdxDirectIntelligentRoutingEnabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isHdxDirectIntelligentRoutingEnabled);
        }

        public static bool isVdgusbnV2Enabled()
        {
            return StandardCallHelper(FeatureFlagHelperMethods.isVdgusbnV2Enabled);
        }

        // Marshal the unmanaged function as a delegate  
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool Delegate_isFeatureEnabled([In][MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus);

        /// <summary>
        /// Looks up an arbitrary flag by key. It returns the native boolean and sets found from the
        /// status the native side writes back. On any failure it returns false with found false, so
        /// callers can tell "flag off" apart from "flag unknown" only through found.
        /// </summary>
        public static bool isFeatureEnabled(string strFeatureKey, ref bool found)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isFeatureEnabled;
            bool isEnabled = false;
            // Cleared before any early return, so found is false on every failure path and never
            // keeps a caller's earlier value.
            found = false;

            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return isEnabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return isEnabled;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_isFeatureEnabled>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return isEnabled;
                }

                // Starts as FLAG_NOTFOUND so that if the native code leaves the status untouched,
                // found still ends up false.
                FEATURE_FLAG_STATUS featureFlagStatus = FEATURE_FLAG_STATUS.FLAG_NOTFOUND;
                // The key is passed as a wide string; a null key produces an empty StringBuilder,
                // so an empty string is sent rather than a null pointer.
                bool result = function(new StringBuilder(strFeatureKey), ref featureFlagStatus);
                // Only FLAG_FOUND (0) sets found; any other status, including values outside the
                // enum, leaves it false while the native return value is still passed through.
                found = featureFlagStatus == FEATURE_FLAG_STATUS.FLAG_FOUND;
                return result;
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return isEnabled;
        }

        /// <summary>
        /// Takes one BOOL argument telling the native side whether to impersonate; the MarshalAs
        /// makes it a 4-byte value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool Delegate_isSentryCrashReportingEnabled([In][MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);

        /// <summary>
        /// Unlike most wrappers with an impersonation argument, this one reports true when the
        /// library, the export or the call is unavailable.
        /// </summary>
        public static bool isSentryCrashReportingEnabled(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isSentryCrashReportingEnabled;
            // The fallback returned on each failure path below.
            bool enabled = true;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return enabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return enabled;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_isSentryCrashReportingEnabled>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return enabled;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return enabled;
        }



        /// <summary>
        /// The native side fills strFlagVal, whose capacity is given in characters by FlagValSize,
        /// and returns a FEATURE_FLAG_STATUS instead of a bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate FEATURE_FLAG_STATUS Delegate_getFeatureFlagStringValue([In][MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagVal, [In] int FlagValSize);

        /// <summary>
        /// Reads a string-typed flag into a fixed 256-character buffer. It returns the buffer
        /// contents and sets found when the native status is FLAG_FOUND; on failure it returns an
        /// empty string with found false.
        /// </summary>
        public static string getFeatureFlagStringValue(string strFeatureKey, ref bool found)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getFeatureFlagStringValue;
            string flagValue = string.Empty;
            found = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return flagValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return flagValue;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_getFeatureFlagStringValue>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return flagValue;
                }

                // The same number is the StringBuilder capacity and the size passed to the native
                // side, so the two cannot disagree.
                int MAX_BUFFER = 256;
                StringBuilder flagKeyString = new StringBuilder(strFeatureKey);
                StringBuilder flagValString = new StringBuilder(MAX_BUFFER);
                // found is derived from the return status, not from an out parameter as in
                // isFeatureEnabled.
                found = function(flagKeyString, flagValString, MAX_BUFFER) == FEATURE_FLAG_STATUS.FLAG_FOUND;
                // Whatever the native side wrote is returned whether or not the flag was found, so
                // callers should check found before trusting the text.
                return flagValString.ToString();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return flagValue;
        }

        /// <summary>
        /// Returns the DWORD as an int and reports the lookup status through a ref argument. It
        /// also takes an impersonation switch and a session token handle that are passed straight
        /// through.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int Delegate_getFeatureFlagDwordValue([In][MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus, [In][MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// Reads a numeric flag. It returns 0 with found false on any failure, so a stored 0 and a
        /// failed lookup are told apart only by found. hSessionToken defaults to IntPtr.Zero, which
        /// reaches the native side as a null handle.
        /// </summary>
        public static int getFeatureFlagDwordValue(string strFeatureKey, ref bool found, bool isProcessImpersonationNeeded = false, IntPtr hSessionToken = default(IntPtr))
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getFeatureFlagDwordValue;
            int dwFlagValue = 0;
            found = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return dwFlagValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return dwFlagValue;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_getFeatureFlagDwordValue>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return dwFlagValue;
                }

                StringBuilder flagKeyString = new StringBuilder(strFeatureKey);
                // As in isFeatureEnabled, the status starts as FLAG_NOTFOUND so an untouched
                // status reads as not found.
                FEATURE_FLAG_STATUS featureFlagStatus = FEATURE_FLAG_STATUS.FLAG_NOTFOUND;
                int result = function(flagKeyString, ref featureFlagStatus, isProcessImpersonationNeeded, hSessionToken);
                // A DWORD above int.MaxValue comes back negative here, since the native value is
                // reinterpreted as a signed int; for example 0xFFFFFFFF arrives as -1.
                found = featureFlagStatus == FEATURE_FLAG_STATUS.FLAG_FOUND;
                return result;
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return dwFlagValue;
        }

        /// <summary>
        /// Native signature: one BOOL impersonation argument and an int result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int Delegate_GetUpdaterChannelingConfig([In][MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);

        /// <summary>
        /// Returns the native channeling configuration value, or 0 on any failure; the 0 fallback
        /// is indistinguishable from a native result of 0.
        /// </summary>
        public static int GetUpdaterChannelingConfig(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetUpdaterChannelingConfig;
            // The failure fallback, distinct from the DEFAULT_CHANNEL of 1 that
            // GetSelectedUpdaterChannelFromLD returns.
            int dwFlagValue = 0;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return dwFlagValue;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return dwFlagValue;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_GetUpdaterChannelingConfig>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return dwFlagValue;
                }

                int result = function(isProcessImpersonationNeeded);
                return result;
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return dwFlagValue;
        }

        /// <summary>
        /// Native signature: one BOOL impersonation argument and a BOOL result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool Delegate_isSilentAutoUpdateEnabled([In][MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);

        /// <summary>
        /// Reports false whenever the library, the export or the call is unavailable.
        /// </summary>
        public static bool isSilentAutoUpdateEnabled(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isSilentAutoUpdateEnabled;
            bool enabled = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return enabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return enabled;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_isSilentAutoUpdateEnabled>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return enabled;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return enabled;
        }

        /// <summary>
        /// The native side reads pluginCount wide strings and writes the same number of BOOLs into
        /// pluginStatus, so both arrays must hold at least pluginCount elements. The [Out] array is
        /// copied back after the call returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void Delegate_getPluginsFeatureFlagStatusForCsharp(
            [In] int pluginCount, // 1) # of pluginIds
            [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] pluginIds, // 2) Actual pluginIds
            [Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] pluginStatus, // 3) Output
            [In][MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded
        );

        /// <summary>
        /// Asks the native side for a boolean per plugin id and writes the results into a
        /// dictionary keyed by id. The dictionary starts with every id set to true, so any failure
        /// after that point leaves every plugin at true. Impersonation defaults to true here,
        /// unlike the other wrappers.
        /// </summary>
        public static void GetPluginsFeatureFlagStatus(List<string> pluginIds,
                                                 ref Dictionary<string, bool> dictOfPlugins,
                                                 bool isProcessImpersonationNeeded = true)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getPluginsFeatureFlagStatusForCsharp;

            // An empty or null list yields a fresh empty dictionary and no native call.
            if (pluginIds == null || pluginIds.Count == 0)
            {
                Trace.TraceError($"No plugin Ids were provided to {method}.");
                dictOfPlugins = new Dictionary<string, bool>();
                return;
            }

            // Builds the true-for-every-id fallback. This runs outside the try block, so a null or
            // duplicate id makes ToDictionary throw ArgumentNullException or ArgumentException
            // straight to the caller.
            Dictionary<string, bool> defaultPlugins = pluginIds.ToDictionary(pluginId => pluginId, _ => true);
            dictOfPlugins = defaultPlugins;

            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return;
                }

                var gacsExtension = Marshal.GetDelegateForFunctionPointer<Delegate_getPluginsFeatureFlagStatusForCsharp>(functionPointer);
                if (gacsExtension == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return;
                }

                // The count, the id array and the output array all come from the same list, so
                // their lengths match what the native side is told.
                int count = pluginIds.Count;
                string[] pluginIdsArray = pluginIds.ToArray();
                bool[] pluginsOutput = new bool[count];

                // Blocks until the native side has filled pluginsOutput, one entry per index of
                // pluginIdsArray.
                gacsExtension(count, pluginIdsArray, pluginsOutput, isProcessImpersonationNeeded);

                // Map the output back to dictOfPlugins
                for (int i = 0; i < count; i++)
                {
                    // Results are matched by position: output index i belongs to pluginIds[i].
                    // dictOfPlugins is the same object as defaultPlugins, so the entries are
                    // overwritten in place.
                    string id = pluginIds[i];
                    bool isDisabled = pluginsOutput[i];
                    dictOfPlugins[id] = isDisabled;
                }
            }
            catch (Exception e)
            {
                // The exception is traced, and dictOfPlugins is assigned defaultPlugins again
                // below.
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
                dictOfPlugins = defaultPlugins;
            }
        }

        /// <summary>
        /// Native signature: one BOOL impersonation argument and an int channel number.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int Delegate_GetSelectedUpdaterChannelFromLD([In][MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);

        /// <summary>
        /// Returns the channel number from the native side, or DEFAULT_CHANNEL on any failure.
        /// </summary>
        public static int GetSelectedUpdaterChannelFromLD(bool isProcessImpersonationNeeded = false)
        {
            // The value returned on each failure path; callers cannot tell it apart from a native
            // result of 1.
            const int DEFAULT_CHANNEL = 1;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetSelectedUpdaterChannelFromLD;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return DEFAULT_CHANNEL;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return DEFAULT_CHANNEL;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_GetSelectedUpdaterChannelFromLD>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return DEFAULT_CHANNEL;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return DEFAULT_CHANNEL;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void Delegate_useCEBFeatureFlags();

        /// <summary>
        /// Calls a native export that takes no arguments and returns nothing. Failures are only
        /// traced, and the caller gets no signal of whether the call happened.
        /// </summary>
        public static void useCEBFeatureFlags()
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.useCEBFeatureFlags;

            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_useCEBFeatureFlags>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return;
                }

                // No result is read back; the call's effect exists only on the native side.
                function();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }
        }

        /// <summary>
        /// Native signature: one BOOL impersonation argument and a BOOL result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool Delegate_isAutoUpdateV2Enabled([In][MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);

        /// <summary>
        /// Reports false when the library, the export or the call is unavailable.
        /// </summary>
        public static bool isAutoUpdateV2Enabled(bool isProcessImpersonationNeeded = false)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isAutoUpdateV2Enabled;
            bool enabled = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return enabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return enabled;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_isAutoUpdateV2Enabled>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return enabled;
                }

                return function(isProcessImpersonationNeeded);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return enabled;
        }

        /// <summary>
        /// Takes an impersonation BOOL and a session token handle, passed through unchanged, and
        /// returns a BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool Delegate_isAotLogCollectionEnabled(
            [MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// Off by default on failure. hSessionToken defaults to IntPtr.Zero, so callers that pass
        /// no token send a null handle.
        /// </summary>
        public static bool isAotLogCollectionEnabled(bool isProcessImpersonationNeeded = false, IntPtr hSessionToken = default(IntPtr))
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isAotLogCollectionEnabled;
            bool enabled = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return enabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return enabled;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_isAotLogCollectionEnabled>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return enabled;
                }

                // Both arguments go to the native side as given; this wrapper does not validate
                // the handle.
                return function(isProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return enabled;
        }

        /// <summary>
        /// The flag name is marshalled as a wide string. Both bools use the default 4-byte BOOL
        /// marshalling, so they need no MarshalAs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool Delegate_IsFeatureFlagEnabled(
            [In][MarshalAs(UnmanagedType.LPWStr)] string flagName, bool bIsProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// Generic boolean lookup by flag name. It returns the native result, or false on any
        /// failure; unlike isFeatureEnabled, it has no found output, so a missing flag and a
        /// disabled one look the same.
        /// </summary>
        public static bool IsFeatureFlagEnabled(string flagName, bool bIsProcessImpersonationNeeded = false, IntPtr hSessionToken = default(IntPtr))
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.IsFeatureFlagEnabled;
            bool enabled = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return enabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return enabled;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_IsFeatureFlagEnabled>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return enabled;
                }

                return function(flagName, bIsProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return enabled;
        }

        /// <summary>
        /// Returns the DWORD as uint, so the full unsigned range survives, unlike
        /// getFeatureFlagDwordValue's int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate uint Delegate_GetFeatureFlagDword(
            [In][MarshalAs(UnmanagedType.LPWStr)] string flagName, bool bIsProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// Generic numeric lookup by flag name. It returns 0 when the library, the export or the
        /// call is unavailable.
        /// </summary>
        public static uint GetFeatureFlagDword(string flagName, bool bIsProcessImpersonationNeeded = false, IntPtr hSessionToken = default(IntPtr))
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetFeatureFlagDword;
            // The failure fallback; it cannot be told apart from a flag whose value is 0.
            uint val = 0;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return val;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return val;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_GetFeatureFlagDword>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return val;
                }

                return function(flagName, bIsProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return val;
        }
        /// <summary>
        /// The caller supplies the value buffer and its size in characters. A StringBuilder
        /// argument is marshalled in and out by default, so the native writes come back without an
        /// explicit [Out].
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int Delegate_GetFeatureFlagString(
            [In][MarshalAs(UnmanagedType.LPWStr)] string flagName,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pstrFlagValue, int iFlagValueBuffSize,
            bool bIsProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// Reads a string flag into a buffer of bufferSize characters, 260 by default. It returns
        /// the text only when the native call returns 0, and an empty string otherwise. A negative
        /// bufferSize makes the StringBuilder constructor throw, and the catch turns that into an
        /// empty result.
        /// </summary>
        public static string GetFeatureFlagString(string flagName, int bufferSize = 260, bool isProcessImpersonationNeeded = false, IntPtr hSessionToken = default)
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetFeatureFlagString;
            string val = string.Empty;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return val;
                }

                if (!_functions.TryGetValue(method, out IntPtr functionPointer))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return val;
                }

                var function = Marshal.GetDelegateForFunctionPointer<Delegate_GetFeatureFlagString>(functionPointer);
                if (function == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return val;
                }

                // The same bufferSize is the StringBuilder capacity and the size reported to the
                // native side.
                StringBuilder flagValString = new StringBuilder(bufferSize);
                // A native return of 0 means success. Any other code discards whatever was written
                // into the buffer and returns the empty fallback instead.
                return function(flagName, flagValString, bufferSize, isProcessImpersonationNeeded, hSessionToken) == 0 ? flagValString.ToString() : val;
            }
            catch (Exception e)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {e}");
            }

            return val;
        }
    }
}
