/*
 * Reads install, operating-system, store and policy state for the client application from the
 * Windows registry, process information and the logged-on user's token, and writes a few per-user
 * records back. Most install lookups go through the injected IRegistryServices and try HKLM before
 * HKCU. The store, account and desktop-lock methods open Registry.CurrentUser or
 * Registry.LocalMachine directly. All methods that read the uninstall entry go through
 * GetUninstallRegPath, so the isCebIndependentV2 flag set by EnableCEBIndependentV2 must be set
 * before they run to switch every one of them to the second entry. Failures are mostly caught and
 * turned into empty strings, false, None or default objects rather than exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;
using UtilityDotNet.Helper;
using System.Reflection;

namespace UtilityDotNet
{
    /// <summary>
    /// Marked Windows-only for the platform analyzer because the class relies on the registry,
    /// Win32 token calls and WindowsIdentity, so calls from code not guarded for Windows raise
    /// analyzer warnings.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class CWAHelper : ICWAHelper
    {
        private const int MAX_PATH = 260;
        /// <summary>
        /// These registry paths are relative; each method decides whether they are opened under
        /// HKLM, HKCU or both, in that order.
        /// </summary>
        public const string icaclientInstallRegPath = @"SOFTWARE\Obrotro\Install\ICA Client";
        public const string browserInstallRegPath = @"SOFTWARE\Obrotro\Browser";
        public const string receiverInstallRegPath = @"SOFTWARE\Obrotro\Install\ReceiverInsideForOnline";
        public const string isAdminRegKey = @"is_admin";
        public const string receiverVersionRegKey = @"DisplayVersion";
        /// <summary>
        /// The two uninstall entries GetUninstallRegPath chooses between; DisplayVersion,
        /// ApplicationType, InstallType and InstallLocation are read from whichever is chosen.
        /// </summary>
        public const string winUninstallRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ObrotroOnlinePluginPackWeb";
        public const string winUninstallRegKeyCEB = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ObrotroEnterpriseBrowserV2";
        public const string obrotroRegKey = @"SOFTWARE\Obrotro";
        public const string appTypeRegKey = @"ApplicationType";
        public const string isAutomationRegPath = @"SOFTWARE\Obrotro\Automation";
        public const string isAutomationRegKey = @"IsItAutomation";
        public const string installFolder = "InstallFolder";
        public const string IsPrimary = "IsPrimary";
        public const string ServiceRecordId = "serviceRecordId";
        public const string installDir = "InstallDir";
        /// <summary>
        /// Operating-system values read by GetWin32OSType and the user-agent builder; UBR is read
        /// as a DWORD, the others as strings.
        /// </summary>
        public const string winOSTypeRegPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        public const string winOSProductNameRegKey = @"ProductName";
        public const string winOSMajorVersionRegKey = @"CurrentMajorVersionNumber";
        public const string winOSMinorVersionRegKey = @"CurrentMinorVersionNumber";
        public const string winOSDisplayVersionRegKey = @"DisplayVersion";
        public const string winOSUpdateBuildRevisionRegKey = @"UBR";
        public const string winOSBuildNumberRegKey = "CurrentBuild";
        public const string ExplorerProcessName = "explorer";
        public const string BCRfolder = @"BCR";
        public const string DisplayVersion = "DisplayVersion";
        public const string installTypeRegKey = "InstallType";
        public const string storeWin32App = "StoreWin32";
        /// <summary>
        /// The trailing backslash lets GetPrimaryStoreServiceRecordId append an account name
        /// directly; appending null leaves the account root itself.
        /// </summary>
        public const string GalretiaAccountKey = @"SOFTWARE\Obrotro\Receiver\GalretiaAccount\";
        public const string DazzleSiteKey = @"SOFTWARE\Obrotro\Dazzle\Sites\";
        public const string DazzleRegistryPath = @"SOFTWARE\Obrotro\Dazzle";
        public const string GacsStoreSrIdValue = "GACSConfiguredStoreSRID";

        /// <summary>
        /// Value names under the root key read by GetInstalledPackages and
        /// GetInstalledBrowserConfig; the two installed flags count only as a trimmed,
        /// case-insensitive "true".
        /// </summary>
        public const string isCEBInstalled = @"IsCEBInstalled";
        public const string isCWAInstalled = @"IsCWAInstalled";
        public const string CEBVersion = @"CEBVersion";
        public const string MinSupportedCWAVersion = @"MinSupportedCWAVersion";
        public const string MaxSupportedCWAVersion = @"MaxSupportedCWAVersion";
        public const string InstallLocation = @"InstallLocation";
        /// <summary>
        /// Ends in a backslash so GetFtuUrlForServiceRecordId can append a service record id
        /// directly; Addr is the value read from that subkey.
        /// </summary>
        public const string FtuUrlRegKey = @"SOFTWARE\Obrotro\Receiver\SR\FtuUrl\";
        public const string Addr = "Addr";
        /// <summary>
        /// Base under HKCU where SaveLastSessionLaunchAttemptedTime creates one subkey per client
        /// version to hold the launch timestamp.
        /// </summary>
        public const string AutoUpdateRegPath = @"SOFTWARE\Obrotro\ICA Client\AutoUpdate";
        public const string LastSessionLaunchAttemptedTimeKey = "LastSessionLaunchAttemptedTime";
        /// <summary>
        /// Value names handed out as a read-only list by GetValidLASKeys; nothing else in this
        /// class reads them.
        /// </summary>
        public const string CLIENT_CAPABILITIES_VALUE_NAME = "ClientCapabilities";
        public const string COUNTRY_CODE_VALUE_NAME = "CountryCode";
        public const string OSVERSION_VALUE_NAME = "OSVersion";
        public const string PLATFORM_TYPE_VALUE_NAME = "PlatformType";
        public const string CLIENT_VERSION_VALUE_NAME = "ClientVersion";
        public const string CLIENT_DEVICE_GUID_VALUE_NAME = "ClientDeviceGUID";
        public const string DEVICE_MODEL_VALUE_NAME = "DeviceModel";
        public const string PROCESSOR_ARCHITECTURE_VALUE_NAME = "ProcessorArchitecture";
        public const string TIME_ZONE_VALUE_NAME = "TimeZone";
        public const string LANGUAGE_CODE_VALUE_NAME = "LanguageCode";
        public const string DEVICE_MANAGEMENT_STATUS_VALUE_NAME = "DeviceManagementStatus";
        public const string DEVICE_MANAGEMENT_METADATA_VALUE_NAME = "DeviceManagementMetadata";
        public const string LAST_TELEMETRY_UPDATE_VALUE_NAME = "LastTelemetryUpdate";

        /// <summary>
        /// Private locations: the machine environment key for GetProcessorArchitecture, the
        /// package-type value for GetInstalledCWAPackageType, and the policy and desktop-lock keys
        /// and values read by the desktop-lock checks.
        /// </summary>
        private const string userArchRegPath = @"System\CurrentControlSet\Control\Session Manager\Environment";
        private const string userArchRegkey = @"PROCESSOR_ARCHITECTURE";
        private const string cwaPackageTypeRegPath = @"SOFTWARE\Obrotro\Install";
        private const string cwaPackageTypeRegkey = @"CwaPackageType";
        private const string SettingsCategoryPolicy = @"Software\Policies\Obrotro";
        private const string DesktopLockRegistryPath = @"Software\Obrotro\XenDesktop";
        private const string AllowDesktopLockKey = "AllowDesktopLockOnMachine";
        private const string FsoModeKey = "FSOMode";
        private const string EnableDesktopLockForUser = "EnableDesktopLockForUser";
        private const string EnableDesktopLockForAllStandardUsers = "EnableDesktopLockForAllStandardUsers";

        /// <summary>
        /// Supplies the store-manifest version and the build branch name; registryServices handles
        /// hive-aware reads, and clientInfoHandler owns the stored client id.
        /// </summary>
        private ICWAUtility _cwaUtility;
        private readonly IRegistryServices registryServices;
        private readonly ClientInfoHandler clientInfoHandler;

        /// <summary>
        /// Wires the default concrete implementations; the three-argument constructor lets tests
        /// pass substitutes.
        /// </summary>
        public CWAHelper() : this(new CWAUtility(), new RegistryServices(), new FileUtility())
        {
        }
        /// <summary>
        /// Chooses the uninstall entry returned by GetUninstallRegPath; it starts false and only
        /// EnableCEBIndependentV2 changes it, with no way to set it back.
        /// </summary>
        private bool isCebIndependentV2 = false;
        /// <summary>
        /// ClientInfoHandler is built here from the file utility rather than injected, so
        /// IFileUtility reaches the class only through client-id file access.
        /// </summary>
        public CWAHelper(ICWAUtility cwaUtility, IRegistryServices registryservices, IFileUtility fileUtility)
        {
            this._cwaUtility = cwaUtility;
            this.registryServices = registryservices;
            this.clientInfoHandler = new ClientInfoHandler(fileUtility);
        }

        /// <summary>
        /// Finds the packaged app's manifest next to the executable's virtual file system folder
        /// and asks the utility for the version recorded there.
        /// </summary>
        private string GetStoreCWAAppVersion()
        {
            // Any failure, for example MainModule being inaccessible, yields an empty string
            // instead of an exception.
            try
            {
                string storeVersion = string.Empty;
                using Process currentProcess = Process.GetCurrentProcess();
                var path = currentProcess.MainModule.FileName;

                string manifestPath = string.Empty;

                // Example: an executable at C:\Pkg\VFS\ProgramFilesX64\app.exe cuts at index 6 and
                // gives the manifest path C:\Pkg\AppxManifest.xml.
                int fileIndex = path.LastIndexOf(@"\VFS\", StringComparison.Ordinal);
                if (fileIndex != -1)
                {
                    manifestPath= Path.Combine(path.Substring(0, fileIndex), "AppxManifest.xml");
                }
                
                // Without a \VFS\ segment the empty manifestPath is passed on as is, and
                // GetStoredVersion decides what comes back.
                storeVersion = _cwaUtility.GetStoredVersion(manifestPath);
                return storeVersion;
            }
            catch (Exception ex)
            {
                //ignore
                return string.Empty;
            }
        }

        /// <summary>
        /// HKCU is tried only when the uninstall key cannot be opened under HKLM; an HKLM key that
        /// lacks DisplayVersion returns an empty string without looking in HKCU.
        /// </summary>
        private string GetWin32CWAAppVersion()
        {
            string win32Version = string.Empty;
            RegistryKey cwaKey = null;
            //In x64, there is appropriate redirection done by  OS
            if ((cwaKey = registryServices.OpenSubKey(GetUninstallRegPath(), RegistryBase.HKLM)) != null)
            {
                win32Version = registryServices.GetStringValue(cwaKey, DisplayVersion, string.Empty, true);
            }
            else if ((cwaKey = registryServices.OpenSubKey(GetUninstallRegPath(), RegistryBase.HKCU)) != null)
            {
                win32Version = registryServices.GetStringValue(cwaKey, DisplayVersion, string.Empty, true);
            }
            return win32Version;
        }

        /// <summary>
        /// Returns the ProductName value with the same HKLM-then-HKCU rule: the second hive is read
        /// only when the first key cannot be opened.
        /// </summary>
        private string GetWin32OSType()
        {
            string win32OSType = string.Empty;
            RegistryKey regKey = null;
            //In x64, there is appropriate redirection done by  OS
            if ((regKey = registryServices.OpenSubKey(winOSTypeRegPath, RegistryBase.HKLM)) != null)
            {
                win32OSType = registryServices.GetStringValue(regKey, winOSProductNameRegKey, string.Empty, true);
            }
            else if ((regKey = registryServices.OpenSubKey(winOSTypeRegPath, RegistryBase.HKCU)) != null)
            {
                win32OSType = registryServices.GetStringValue(regKey, winOSProductNameRegKey, string.Empty, true);
            }
            return win32OSType;
        }

        /// <summary>
        /// Builds the user-agent OS token. The local minor holds Version.Major, version holds
        /// Version.Minor and major holds Version.Build, so the string comes out as Major.Minor
        /// followed by Build.UBR.
        /// </summary>
        private string _GetDetailedWin32OSVersionForUserAgent()
        {
            RegistryKey regKey = null;
            string major = Environment.OSVersion.Version.Build.ToString();
            string minor = Environment.OSVersion.Version.Major.ToString();
            string version = Environment.OSVersion.Version.Minor.ToString();
            string ubr = string.Empty;
            string displayVersion = string.Empty;
            string win32Version = string.Empty;

            //In x64, there is appropriate redirection done by  OS
            if ((regKey = registryServices.OpenSubKey(winOSTypeRegPath, RegistryBase.HKLM)) != null)
            {
                // A missing UBR value reads as 0, so the tail becomes Build.0. If HKLM cannot be
                // opened, ubr and displayVersion stay empty and the result looks like Windows/10.0
                // ( Build 19045.).
                ubr = registryServices.GetDwordValue(regKey, winOSUpdateBuildRevisionRegKey, 0).ToString();
                displayVersion = registryServices.GetStringValue(regKey, winOSDisplayVersionRegKey, string.Empty, true);
            }
            // Major.Minor ({DisplayVersion} Build {Build}.{UBR})
            //According to this contract, building user agent "Windows/10.0 (22H2 Build 19045.4651)"
            win32Version = $"{"Windows"}/{minor}.{version} ({displayVersion} {"Build"} {major}.{ubr})";
            return win32Version;
        }



        /// <summary>
        /// Single place that resolves the uninstall entry; IsStoreApp, version, install-location
        /// and installed checks all follow isCebIndependentV2 through here.
        /// </summary>
        private string GetUninstallRegPath()
        {
            return isCebIndependentV2 ? winUninstallRegKeyCEB : winUninstallRegKey;
        }

        /// <summary>
        /// Call this before IsStoreApp, GetAppVersionForWindows method to check if enterprise application is installed or not
        /// </summary>
        public void EnableCEBIndependentV2()
        {
            isCebIndependentV2 = true;
        }

        /// <summary>
        /// The app counts as a store app when the uninstall key has an ApplicationType value of any
        /// type or content. HKCU is consulted only when the HKLM key cannot be opened.
        /// </summary>
        public bool IsStoreApp()
        {
            bool isUWP = false;
            RegistryKey cwaKey = null;
            //In x64, there is appropriate redirection done by  OS
            if ((cwaKey = registryServices.OpenSubKey(GetUninstallRegPath(), RegistryBase.HKLM)) != null)
            {
                object o = registryServices.GetValue(cwaKey, appTypeRegKey, null);
                isUWP = (o != null);
            }
            else if ((cwaKey = registryServices.OpenSubKey(GetUninstallRegPath(), RegistryBase.HKCU)) != null)
            {
                object o = registryServices.GetValue(cwaKey, appTypeRegKey, null);
                isUWP = (o != null);
            }
            return isUWP;
        }

        /// <summary>
        /// Store installs take their version from the package manifest; other installs take
        /// DisplayVersion from the uninstall key. Either way an empty string means no version was
        /// found.
        /// </summary>
        public string GetAppVersionForWindows()
        {
            string cwaVersion = "";

            if (IsStoreApp())
            {
                cwaVersion = GetStoreCWAAppVersion();
            }
            else
            {
                cwaVersion = GetWin32CWAAppVersion();
            }
            return cwaVersion;
        }

        public string GetOSTypeForWindows()
        {
            string retVal = "";
            retVal = GetWin32OSType();
            return retVal;
        }

        public string GetDetailedWin32OSVersionForUserAgent()
        {
            string retVal = "";
            retVal = _GetDetailedWin32OSVersionForUserAgent();
            return retVal;
        }

        /// <summary>
        /// Hands the client-id handler the explorer token of the caller's session, so the id is
        /// created for the logged-on user even when this process runs as another account.
        /// </summary>
        public bool CreateNewClientIdIfNeeded(bool bAdminLocation)
        {
            return this.clientInfoHandler.CreateNewClientIdIfNeeded(bAdminLocation, GetTokenOfLoggedOnUserUtil());
        }

        /// <summary>
        /// Only reads the persisted id; nothing is created when the file has none.
        /// </summary>
        public string GetStoredClientIdForWindows()
        {
            return this.clientInfoHandler.ReadClientIdFromFile();
        }

        /// <summary>
        /// Computes an id from the logged-on user's token on each call instead of reading the
        /// stored one; when no explorer process exists in the session, a zero token is passed.
        /// </summary>
        public string GetClientIdForWindows()
        {
            return DeviceIdGenerator.CreateClientID(GetTokenOfLoggedOnUserUtil());
        }

        /// <summary>
        /// HKLM wins whenever it holds a non-blank value; otherwise HKCU is read. Example: HKLM
        /// value "   " and HKCU value "C:\App\" returns "C:\App\". Neither hive set returns an
        /// empty string.
        /// </summary>
        public string GetRegistryValue(string regPath, string regKeyName)
        {
            string endValue = string.Empty;
            RegistryKey key;
            if ((key = registryServices.OpenSubKey(regPath, RegistryBase.HKLM)) != null)
            {
                endValue = registryServices.GetStringValue(key, regKeyName, string.Empty, true);
            }

            if (string.IsNullOrWhiteSpace(endValue) && (key = registryServices.OpenSubKey(regPath, RegistryBase.HKCU)) != null)
            {
                endValue = registryServices.GetStringValue(key, regKeyName, string.Empty, true);
            }

            return endValue;
        }
        public string GetClientInstallPath()
        {
            return GetRegistryValue(icaclientInstallRegPath, installFolder);
        }

        public string GetBrowserInstallPath()
        {
            return GetRegistryValue(browserInstallRegPath, installDir);
        }

        /// <summary>
        /// With no client install path, Path.Combine("", "BCR") returns the relative path "BCR".
        /// </summary>
        public string GetBCRInstallPath()
        {
            string bcrPath = Path.Combine(GetClientInstallPath(),BCRfolder);
            return bcrPath;
        }

        public string GetReceiverInstallPath()
        {
            return GetRegistryValue(receiverInstallRegPath, installFolder);
        }

        /// <summary>
        /// Reports whether the installed build came from a development branch, passing the branch
        /// name back through the ref parameter whatever the result.
        /// </summary>
        public bool CheckIfInternalData(ref string branchName)
        {
            bool retVal = false;
            try
            {
                // The file name is joined by plain concatenation, so the path lands inside the
                // install folder only when the stored folder value ends with a separator.
                string receiverDirPath = GetClientInstallPath() + @"Receiver\BuildInformation.txt";
                branchName = _cwaUtility.GetBranchName(receiverDirPath);
                // The substring test is case-sensitive, so "bugfix/x" or "release-master" match
                // while "Feature/x" does not. A null branch name throws, and the catch returns
                // false.
                if (branchName.Contains("feature") || branchName.Contains("bugfix") || branchName.Contains("master"))
                {
                    retVal = true;
                }
                return retVal;
            }
            catch (Exception ex)
            {
                return retVal;
            }
        }

        /// <summary>
        /// Uses explorer as the marker of the interactive user in the caller's session.
        /// </summary>
        public nint GetTokenOfLoggedOnUserUtil()
        {
            return GetTokenOfLoggedOnUserUsingProcess(ExplorerProcessName);
        }

        /// <summary>
        /// Looks for a process with the given name in the chosen session and returns a
        /// query-and-duplicate token of its owner, preferring a token that is not fully elevated.
        /// </summary>
        public nint GetTokenOfLoggedOnUserUsingProcess(string processName, int sessionID = -1)
        {
            IntPtr LoggedInUserToken = IntPtr.Zero;
            try
            {
                // A sessionID of -1 means the caller's own session; any other value selects that
                // session's processes.
                int currentSessionId = sessionID == -1 ? Process.GetCurrentProcess().SessionId : sessionID;
                var processCollection = Process.GetProcessesByName(processName).Where(p => p.SessionId == currentSessionId);
                foreach (Process process in processCollection)
                {
                    var hProc = Win32APIHelper.OpenProcess(Helper.ProcessAccessFlags.QueryInformation, true, process.Id);
                    if (hProc != IntPtr.Zero)
                    {
                        // Releases the token taken from a previous process before opening the next
                        // one, so only one token handle is held at a time.
                        Win32APIHelper.CloseHandle(LoggedInUserToken);
                        LoggedInUserToken = IntPtr.Zero;
                        // Query access lets the elevation type be read here; duplicate access is
                        // needed by callers such as IsUserAdmin that impersonate with the returned
                        // token.
                        int hToken1 = Win32APIHelper.OpenProcessToken(process.Handle, (uint)TokenAccessFlags.Query | (uint)TokenAccessFlags.Duplicate, ref LoggedInUserToken);
                        if (hToken1 != 0)
                        {
                            TOKEN_ELEVATION_TYPE elevation = TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault;
                            int elevationSize = Marshal.SizeOf((int)elevation);
                            uint returnLength = 0;
                            IntPtr elevationTypePtr = Marshal.AllocHGlobal(elevationSize);
                            bool elevationResult = Win32APIHelper.GetTokenInformation(LoggedInUserToken, TOKEN_INFORMATION_CLASS.TokenElevationType, elevationTypePtr, (uint)elevationSize, out returnLength);

                            if (elevationResult)
                            {
                                elevation = (TOKEN_ELEVATION_TYPE)Marshal.ReadInt32(elevationTypePtr);
                                // A Default or Limited token ends the search and is returned. A
                                // fully elevated token, or one whose type cannot be read, is kept
                                // only until the next process opens, so the last opened token is
                                // returned when none is unelevated.
                                if(elevation != TOKEN_ELEVATION_TYPE.TokenElevationTypeFull)
                                    break;
                            }
                        }
                        Win32APIHelper.CloseHandle(hProc);
                    }
                }
            }
            catch (Exception ex)
            {
                //ignore
            }
            // Zero when no process matched or no token could be opened; a non-zero handle is left
            // open for the caller.
            return LoggedInUserToken;
        }
        
        /// <summary>
        /// Admin installs are recognised by a non-blank DisplayVersion under the HKLM uninstall
        /// entry.
        /// </summary>
        public bool IsCWAInstalledByAdmin()
        {
            return IsCWAInstalled(RegistryBase.HKLM);
        }

        /// <summary>
        /// A 32-bit process cannot be the upgraded 64-bit build, so only a 64-bit process checks
        /// for a leftover entry in the 32-bit registry view.
        /// </summary>
        public bool UpgradeFrom32To64Detected()
        {
            if(!Environment.Is64BitProcess)
                return false;

            if(IsCWAInstalledAtPathWithView(GetUninstallRegPath(), RegistryBase.HKLM, RegistryView.Registry32))
                return true;

            return false;
        }

        /// <summary>
        /// Opens HKLM in an explicit view instead of going through registryServices, so a 64-bit
        /// process can read the 32-bit uninstall entry. Both keys are closed in finally, even after
        /// an exception.
        /// </summary>
        private static bool IsCWAInstalledAtPathWithView(string registryPath, RegistryBase registryBase, RegistryView registryView)
        {
            string version = string.Empty;
            RegistryKey baseRegistryKey = null;
            RegistryKey parentRegistryKey = null;
            try
            {
                baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
                if (baseRegistryKey != null)
                {
                    parentRegistryKey = baseRegistryKey.OpenSubKey(registryPath);
                    if (parentRegistryKey != null)
                    {
                        version = parentRegistryKey.GetValue(DisplayVersion) as string ?? string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
            finally
            {
                parentRegistryKey?.Close();
                baseRegistryKey?.Close();
            }

            // An entry that exists but has a blank DisplayVersion does not count as installed.
            return !string.IsNullOrWhiteSpace(version);
        }

        /// <summary>
        /// Installed means the uninstall entry in the given hive has a non-blank DisplayVersion.
        /// </summary>
        private bool IsCWAInstalled(RegistryBase registryBase)
        {
            string version = string.Empty;
            RegistryKey regKey;

            if ((regKey = registryServices.OpenSubKey(GetUninstallRegPath(), registryBase)) != null)
            {
                version = registryServices.GetStringValue(regKey, DisplayVersion, string.Empty, true);
            }
            return (!string.IsNullOrWhiteSpace(version));
        }

        /// <summary>
        /// The HKCU lookup runs only when HKLM has no version, so per-machine installs are detected
        /// first.
        /// </summary>
        public bool IsCWAInstalled()
        {
            return IsCWAInstalled(RegistryBase.HKLM) || IsCWAInstalled(RegistryBase.HKCU);
        }

        /// <summary>
        /// Checks HKLM and then HKCU for an InstallType equal to "StoreWin32", ignoring case. HKCU
        /// is also read when the HKLM key exists but holds a different or missing type.
        /// </summary>
        public bool IsStoreWin32App()
        {
            bool retVal = false;
            RegistryKey regKey;
            List<RegistryBase> registryBases = new() { RegistryBase.HKLM, RegistryBase.HKCU };
            foreach (RegistryBase registryBase in registryBases)
            {
                if ((regKey = registryServices.OpenSubKey(GetUninstallRegPath(), registryBase)) != null)
                {
                    retVal = string.Equals(registryServices.GetStringValue(regKey, installTypeRegKey, null, true), storeWin32App, StringComparison.OrdinalIgnoreCase);
                    if(retVal) 
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The machine-level switch gates everything. The per-user policy then decides when set,
        /// and the all-standard-users policy applies only to non-admins with no user policy.
        /// Example: configured, user policy unset, HKLM policy true and a standard user returns
        /// true; the same inputs for an admin return false.
        /// </summary>
        public bool IsDesktopLockEnabled(nint loggedInUserToken = 0)
        {
            bool retVal = false;
            try
            {
                // All four inputs are read before any decision, even when the machine switch is
                // off; an exception in any of them leaves the result false.
                bool isFso = IsDesktopLockConfigured();
                bool? isHklmFsoSet = IsDesktopLockEnabledInHklmGpo();
                // A zero token reads the current process's HKCU; any other token impersonates its
                // owner to read that user's hive.
                bool? isFsoEnabledForUser = (loggedInUserToken == 0) ? IsDesktopLockEnabledInHkcuGpo() : IsDesktopLockEnabledInHkcuGpoUsingToken(loggedInUserToken);
                bool IsStandardUser = !IsUserAdmin(loggedInUserToken);

                if (isFso == false)
                {
                    retVal = false;
                }
                else if (isFsoEnabledForUser != null)
                {
                    retVal = (bool)isFsoEnabledForUser;
                }
                else if ((isHklmFsoSet != null) && IsStandardUser == true)
                {
                    retVal = (bool)isHklmFsoSet;
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Desktop lock counts as configured when either the policy value or the FSOMode value
        /// under the desktop-lock key converts to true.
        /// </summary>
        public bool IsDesktopLockConfigured()
        {
            bool isFsoMachineSupported = false;
            bool isFsoRegistrySupported = false;

            try
            {
                using (RegistryKey policyKey = Registry.LocalMachine.OpenSubKey(SettingsCategoryPolicy))
                {
                    if (policyKey != null)
                    {
                        object allowDesktopLockFlag = policyKey.GetValue(AllowDesktopLockKey);
                        policyKey.Close();

                        // Convert.ToBoolean turns a DWORD 0 into false and any other number into
                        // true, and accepts the strings "true" and "false". A string such as "1"
                        // throws FormatException, which the catch turns into false.
                        isFsoMachineSupported = ((allowDesktopLockFlag != null) && Convert.ToBoolean(allowDesktopLockFlag));
                    }

                }

                // The second key is read only when the policy value is not true, and is skipped
                // entirely if the first read threw.
                if (!isFsoMachineSupported)
                {
                    using (RegistryKey fsoModeEnableKey = Registry.LocalMachine.OpenSubKey(DesktopLockRegistryPath))
                    {
                        if (fsoModeEnableKey != null)
                        {
                            object processKey = fsoModeEnableKey.GetValue(FsoModeKey);
                            fsoModeEnableKey.Close();
                            isFsoRegistrySupported = (processKey != null) && Convert.ToBoolean(processKey);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return isFsoRegistrySupported || isFsoMachineSupported;
        }
        
        /// <summary>
        /// Tri-state: null means the all-standard-users policy value is absent, which lets
        /// IsDesktopLockEnabled fall through to false instead of treating it as off.
        /// </summary>
        private bool? IsDesktopLockEnabledInHklmGpo()
        {
            bool? isFsoMachineSupported = null;

            try
            {
                using (RegistryKey policyKey = Registry.LocalMachine.OpenSubKey(SettingsCategoryPolicy))
                {
                    if (policyKey != null)
                    {
                        object allowDesktopLockAllowed = policyKey.GetValue(EnableDesktopLockForAllStandardUsers);
                        if (allowDesktopLockAllowed != null)
                        {
                            isFsoMachineSupported = Convert.ToBoolean(allowDesktopLockAllowed);
                        }

                        policyKey.Close();

                    }
                }
            }
            catch (Exception)
            {
            }

            return isFsoMachineSupported;
        }

        /// <summary>
        /// Reads the per-user policy from the hive of the token's owner. Null means the value is
        /// absent or the read failed.
        /// </summary>
        private bool? IsDesktopLockEnabledInHkcuGpoUsingToken(nint loggedInUserToken)
        {
            bool? isFsoUserEnabled = null;
            bool impersonateResult = false;
            RegistryKey policyKey = null;
            try
            {
                // Impersonating first makes RegOpenCurrentUser open the impersonated user's hive
                // rather than the process account's; if impersonation fails, the process account's
                // hive is read.
                impersonateResult = Win32APIHelper.ImpersonateLoggedOnUser(loggedInUserToken);

                var result = Win32APIHelper.RegOpenCurrentUser(1u, out var hKeyCurrentUser);

                // The SafeRegistryHandle owns hKeyCurrentUser and closes it when the using block
                // ends.
                using (var safeRegistryHandle = new SafeRegistryHandle(hKeyCurrentUser, true))
                {
                    if ((policyKey = RegistryKey.FromHandle(safeRegistryHandle)) != null &&
                        (policyKey = policyKey.OpenSubKey(SettingsCategoryPolicy)) != null)
                    {
                        object allowDesktopLockUserFlag = policyKey.GetValue(EnableDesktopLockForUser);
                        if (allowDesktopLockUserFlag != null)
                        {
                            isFsoUserEnabled = Convert.ToBoolean(allowDesktopLockUserFlag);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reverts only after a successful impersonation, and does so in finally so the
                // thread never keeps the user's identity after an exception.
                if (impersonateResult)
                    Win32APIHelper.RevertToSelf();
                policyKey?.Close();
            }
            return isFsoUserEnabled;
        }

        /// <summary>
        /// Same tri-state read as the token-based version, but against the hive of the account
        /// running this process.
        /// </summary>
        private bool? IsDesktopLockEnabledInHkcuGpo()
        {
            bool? isFsoUserEnabled = null;
            try
            {
                using (RegistryKey policyKey = Registry.CurrentUser.OpenSubKey(SettingsCategoryPolicy))
                {
                    if (policyKey != null)
                    {
                        object allowDesktopLockUserFlag = policyKey.GetValue(EnableDesktopLockForUser);
                        if (allowDesktopLockUserFlag != null)
                        {
                            isFsoUserEnabled = Convert.ToBoolean(allowDesktopLockUserFlag);
                        }

                        policyKey.Close();
                    }
                }
            }
            catch (Exception)
            {
            }

            return isFsoUserEnabled;
        }

        /// <summary>
        /// Returns the configUrl of the primary store, or a default StoreInfo's value when no
        /// primary store is found.
        /// </summary>
        public string GetPrimaryStoreConfigUrl() => GetPrimaryStoreInfo().configUrl;

        /// <summary>
        /// Makes the same decision as the other overload and also reports every input as
        /// comma-separated key:value pairs, for example
        /// isDesktopLockAllowedOnMachine:True,isStandardUser:False.
        /// </summary>
        public bool IsDesktopLockEnabled(out string desktopLockInfo, nint loggedInUserToken = 0)
        {
            bool retVal = false;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            try
            {
                bool isFso = IsDesktopLockConfigured();
                // Appending "" to a bool gives "True" or "False", and to a null bool? gives an
                // empty string, so an unset policy appears as isDesktopLockEnabledForCurrentUser:
                // with nothing after the colon.
                parameters["isDesktopLockAllowedOnMachine"] = isFso+"";
                bool? isHklmFsoSet = IsDesktopLockEnabledInHklmGpo();
                parameters["isDesktopLockEnabledForAllStandardUsers"] = isHklmFsoSet+"";
                bool? isFsoEnabledForUser = (loggedInUserToken == 0) ? IsDesktopLockEnabledInHkcuGpo() : IsDesktopLockEnabledInHkcuGpoUsingToken(loggedInUserToken);
                parameters["isDesktopLockEnabledForCurrentUser"] = isFsoEnabledForUser+"";
                bool IsStandardUser = !IsUserAdmin(loggedInUserToken);
                parameters["isStandardUser"] = IsStandardUser + "";

                if (isFso == false)
                {
                    retVal = false;
                } 
                else if (isFsoEnabledForUser != null)
                {
                    retVal = (bool)isFsoEnabledForUser;
                }
                else if ((isHklmFsoSet != null) && IsStandardUser == true)
                {
                    retVal = (bool)isHklmFsoSet;
                }
                parameters["isDesktopLockEnabled"] = retVal + "";

            }
            catch (Exception ex)
            {
                // After an exception, the report holds the inputs gathered so far plus the full
                // exception text, has no isDesktopLockEnabled entry, and the result stays false.
                parameters["Exception"] = ex.ToString();
            }

            //requirement says method should return string and we should send isDesktopLockEnabled or Not as a string
            // but to support our use case as we can't break the API
            //created a new method where we can send it as an string
            desktopLockInfo = string.Join(",", parameters.Select(kvp => kvp.Key + ":" + kvp.Value));
            return retVal;
        }

        /// <summary>
        /// Finds the primary account's service record id and resolves it to store details; no id,
        /// or any failure, returns an empty StoreInfo.
        /// </summary>
        public StoreInfo GetPrimaryStoreInfo()
        {
            StoreInfo storeInfo = new StoreInfo();
            try
            {
                string primaryStoreSRId = GetPrimaryStoreServiceRecordId();
                if (string.IsNullOrWhiteSpace(primaryStoreSRId))
                    return storeInfo;

                storeInfo = GetStoreInfoForServiceRecordId(primaryStoreSRId);
            }
            catch
            {
            }

            return storeInfo;
        }

        /// <summary>
        /// Scans the HKCU site subkeys for one whose serviceRecordId matches, copies its values
        /// into a StoreInfo by reflection, and sets StoreId to the site subkey name.
        /// </summary>
        public StoreInfo GetStoreInfoForServiceRecordId(string serviceRecordId)
        {
            StoreInfo storeInfo = new StoreInfo();
            try
            {
                if (string.IsNullOrWhiteSpace(serviceRecordId))
                    return storeInfo;
                // Every writable StoreInfo property name is used as a registry value name, so
                // adding a writable string property makes it load automatically from the site key.
                var propertiesWithMatchingName = storeInfo.GetType().GetProperties()
                    .Where(p => p.CanWrite)
                    .Select(p => p.Name);

                using (var subKey = Registry.CurrentUser.OpenSubKey(DazzleSiteKey))
                {
                    if (subKey == null)
                        return storeInfo;

                    foreach (string subKeyName in subKey.GetSubKeyNames())
                    {
                        using (var siteSubKey = subKey.OpenSubKey(subKeyName))
                        {
                            // A site subkey that cannot be opened ends the search at once,
                            // returning an object without StoreId or FtuUrl.
                            if (siteSubKey == null)
                                return storeInfo;

                            // the key is GUID i suppose, but always compare as case-insensitive strings.
                            if (serviceRecordId.Equals((string)siteSubKey.GetValue(ServiceRecordId), StringComparison.OrdinalIgnoreCase))
                            {
                                foreach (var propertyName in propertiesWithMatchingName)
                                {
                                    var value = (string)siteSubKey.GetValue(propertyName);
                                    // Get the PropertyInfo by its name
                                    var property = storeInfo.GetType().GetProperty(propertyName);
                                    if (property == null)
                                    {
                                        continue;
                                    }
                                    // Set the property value
                                    property.SetValue(storeInfo, Convert.ChangeType(value, property.PropertyType), null);
                                }
                                storeInfo.StoreId = subKeyName;
                                break;
                            }
                        }
                    }
                    // The FtuUrl lookup uses the requested id even when no site matched, in which
                    // case only FtuUrl may be filled and StoreId keeps its default.
                    storeInfo.FtuUrl = GetFtuUrlForServiceRecordId(serviceRecordId);
                }
            }
            catch
            {
            }

            return storeInfo;
        }

        /// <summary>
        /// Reads Addr from the FtuUrl subkey named after the service record id; a blank id or a
        /// missing subkey gives an empty string.
        /// </summary>
        public string GetFtuUrlForServiceRecordId(string serviceRecordId)
        {
            string ftuUrl = string.Empty;

            try
            {
                if (string.IsNullOrWhiteSpace(serviceRecordId))
                    return ftuUrl;

                // A subkey without an Addr value returns null rather than an empty string. A
                // non-string Addr throws InvalidCastException, and the catch leaves the empty
                // string.
                using (var subKey = Registry.CurrentUser.OpenSubKey(FtuUrlRegKey + serviceRecordId))
                {
                    if (subKey != null)
                        ftuUrl = (string)subKey.GetValue(Addr);
                }
            }
            catch
            {
            }

            return ftuUrl;
        }

        /// <summary>
        /// Picks the first account subkey whose IsPrimary value is "True" in any case, then returns
        /// the first subkey name beneath that account as the service record id.
        /// </summary>
        public string GetPrimaryStoreServiceRecordId()
        {
            string primaryStoreSrId = string.Empty;
            try
            {
                string accountName = null;
                using (var subKey = Registry.CurrentUser.OpenSubKey(GalretiaAccountKey))
                {
                    if (subKey == null)
                        return primaryStoreSrId;

                    foreach (string subKeyName in subKey.GetSubKeyNames())
                    {
                        using (var siteSubKey = subKey.OpenSubKey(subKeyName))
                        {
                            if (subKey != null)
                            {
                                // A missing IsPrimary value reads as null and does not match, so
                                // only an explicit true string marks the primary account.
                                if (bool.TrueString.Equals((string)siteSubKey.GetValue(IsPrimary), StringComparison.OrdinalIgnoreCase))
                                {
                                    accountName = subKeyName;
                                    break;
                                }
                            }
                        }
                    }
                }

                // When no account is marked primary, accountName stays null and this opens the
                // GalretiaAccount key itself. The first account subkey name is then returned.
                using (var subKey = Registry.CurrentUser.OpenSubKey(GalretiaAccountKey + accountName))
                {
                    if (subKey != null)
                        primaryStoreSrId = subKey.GetSubKeyNames()[0];  // account name is service Record Id as of now
                }
            }
            catch
            {
            }

            return primaryStoreSrId;
        }

        /// <summary>
        /// Builds one StoreInfo for each site subkey under the HKCU site key, filled by the same
        /// reflection mapping as GetStoreInfoForServiceRecordId but with no FtuUrl.
        /// </summary>
        public List<StoreInfo> GetAllStoreInfo()
        {
            List<StoreInfo> allStoreInfo = new List<StoreInfo>();
            try
            {
                StoreInfo storeInfo = new StoreInfo();
                var memberNames = storeInfo.GetType().GetProperties()
                    .Where(p => p.CanWrite)
                    .Select(p => p.Name);

                using (var subKey = Registry.CurrentUser.OpenSubKey(DazzleSiteKey))
                {
                    if (subKey == null)
                        return allStoreInfo;

                    foreach (string subKeyName in subKey.GetSubKeyNames())
                    {
                        // A fresh object for each site keeps entries from sharing values left over
                        // from the previous site.
                        storeInfo = new StoreInfo();
                        using (var siteSubKey = subKey.OpenSubKey(subKeyName))
                        {
                            // An unopenable site stops the scan and returns only the sites read
                            // before it; an exception inside the loop likewise keeps the stores
                            // collected so far.
                            if (siteSubKey == null)
                                return allStoreInfo;

                            foreach (var memberName in memberNames)
                            {
                                var storeValue = (string)siteSubKey.GetValue(memberName);
                                // Get the PropertyInfo by its name
                                var property = storeInfo.GetType().GetProperty(memberName);
                                if (property == null)
                                {
                                    continue;
                                }
                                // Set the property value
                                property.SetValue(storeInfo, Convert.ChangeType(storeValue, property.PropertyType), null);
                            }

                            storeInfo.StoreId = subKeyName;
                            allStoreInfo.Add(storeInfo);
                        }
                    }
                }
            }
            catch
            {
            }

            return allStoreInfo;
        }

        /// <summary>
        /// Resolves the store whose service record id is held in the GacsStoreSrIdValue value under
        /// the Dazzle key.
        /// </summary>
        public StoreInfo GetGacsStoreInfo()
        {
            StoreInfo gacsInfo = new StoreInfo();

            try
            {
                using (var dazzleKey = Registry.CurrentUser.OpenSubKey(DazzleRegistryPath))
                {
                    if (dazzleKey != null)
                    {
                        // A missing value reads as null, which GetStoreInfoForServiceRecordId
                        // answers with an empty StoreInfo.
                        var gacsSrId = (string)dazzleKey.GetValue(GacsStoreSrIdValue);
                        gacsInfo = GetStoreInfoForServiceRecordId(gacsSrId);
                    }
                }
            }
            catch(Exception)
            {

            }

            return gacsInfo;
        }

        /// <summary>
        /// With a non-zero token, the check runs while impersonating the token's owner, because
        /// WindowsIdentity.GetCurrent then reports the thread's impersonated identity. If
        /// impersonation fails, the process account is checked instead.
        /// </summary>
        public bool IsUserAdmin(nint loggedInUserToken = 0)
        {
            bool isAdmin = false;
            IntPtr ptrElevationResult = IntPtr.Zero;
            try
            {
                if (loggedInUserToken != 0)
                {
                    bool impersonateResult = Win32APIHelper.ImpersonateLoggedOnUser(loggedInUserToken);
                    isAdmin = IsLoggedInUserAdmin();
                    if (impersonateResult)
                        Win32APIHelper.RevertToSelf();
                }
                else
                {
                    isAdmin = IsLoggedInUserAdmin();
                }
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            finally
            {
                if (ptrElevationResult != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrElevationResult);
            }
            return isAdmin;
        }

        /// <summary>
        /// Treats membership in the Administrators role, or a token whose elevation type is Full or
        /// Limited, as admin. Any failure counts as not admin.
        /// </summary>
        private bool IsLoggedInUserAdmin()
        {
            bool isAdmin = false;
            IntPtr ptrElevationResult = IntPtr.Zero;
            try
            {
                // Get current user token
                using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                {
                    // Get current windows principle
                    WindowsPrincipal currentPrincipal = new WindowsPrincipal(currentIdentity);

                    // Check if user is in role 'Administrator' if yes he/she is an admin
                    if (currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        isAdmin = true;
                    }
                    else
                    {
                        // Check elevation type of the user, i.e. 
                        // TokenElevationTypeLimited - is Administrator but not Running as administrator
                        // TokenElevationTypeFull - is both Administrator as well as running as administrator
                        // TokenElevationTypeDefault - default user, not an Administrator
                        int iElevationResultSize = Marshal.SizeOf(typeof(int));
                        ptrElevationResult = Marshal.AllocHGlobal(iElevationResultSize);
                        // Reads the four-byte TOKEN_ELEVATION_TYPE of the current identity's token
                        // into the buffer allocated above, which finally frees.
                        bool bGetTokenInfo = Win32APIHelper.GetTokenInformation(currentIdentity.Token, TOKEN_INFORMATION_CLASS.TokenElevationType, ptrElevationResult, iElevationResultSize, out iElevationResultSize);

                        if (!bGetTokenInfo)
                        {
                            // Get last error and throw an exception
                            Exception ex = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                            // The thrown exception is caught below, so a failed token query makes
                            // the method return false.
                            throw new InvalidOperationException("Couldn't get token information", ex);
                        }

                        TOKEN_ELEVATION_TYPE elevationResult = (TOKEN_ELEVATION_TYPE)Marshal.ReadInt32(ptrElevationResult);

                        switch (elevationResult)
                        {
                            case TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault:
                                // Default user has Limited privileges no matter his role
                                isAdmin = false;
                                break;
                            case TOKEN_ELEVATION_TYPE.TokenElevationTypeFull:
                                // Full administrator
                                isAdmin = true;
                                break;
                            case TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited:
                                // Administrator not running elevated
                                isAdmin = true;
                                break;
                            // An elevation value outside the three known ones leaves isAdmin
                            // false.
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            finally
            {
                if (ptrElevationResult != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrElevationResult);
            }
            return isAdmin;
        }

        /// <summary>
        /// Combines the two installed flags into one enum value; a flag that is missing, unreadable
        /// or not "true" counts as not installed.
        /// </summary>
        public InstalledPackages GetInstalledPackages()
        {
            var installedPackage = InstalledPackages.None;
            try
            {
                bool isCEBInstalledVal = false;
                bool isCWAInstalledVal = false;

                string regValue;
                // A false return leaves the flag false; the value is trimmed before comparison, so
                // " TRUE " counts.
                if (registryServices.GetStringValueFromHKLMIfNotThenHKCU(obrotroRegKey, isCEBInstalled, out regValue, string.Empty, true))
                {
                    isCEBInstalledVal = regValue.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                }

                regValue = string.Empty;
                if (registryServices.GetStringValueFromHKLMIfNotThenHKCU(obrotroRegKey, isCWAInstalled, out regValue, string.Empty, true))
                {
                    isCWAInstalledVal = regValue.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                }

                // CEB true with CWA true gives ALL, CEB alone gives CEBOnly, CWA alone gives
                // CWAOnly, and neither gives None.
                installedPackage = isCEBInstalledVal ? (isCWAInstalledVal ? InstalledPackages.ALL : InstalledPackages.CEBOnly) : (isCWAInstalledVal ? InstalledPackages.CWAOnly : InstalledPackages.None);
            }
            catch
            {
                installedPackage = InstalledPackages.None;
            }
            return installedPackage;
        }

        /// <summary>
        /// HKLM is read when its root key opens; HKCU only when it does not. Values are taken from
        /// the first hive found, even if they are empty there.
        /// </summary>
        public InstalledBrowserConfig GetInstalledBrowserConfig()
        {
            var installedBrowserConfig = new InstalledBrowserConfig();
            try
            {
                //HKLM preferred if not, see in HKCU

                List<RegistryBase> registryBases = new() { RegistryBase.HKLM, RegistryBase.HKCU };
                foreach (RegistryBase registryBase in registryBases)
                {
                    var regKey = registryServices.OpenSubKey(obrotroRegKey, registryBase);
                    if (regKey != null)
                    {
                        // Each version is trimmed, and a missing value becomes an empty string
                        // rather than null.
                        installedBrowserConfig.CEBVersion = registryServices.GetStringValue(regKey, CEBVersion, string.Empty, true).Trim();
                        installedBrowserConfig.MinSupportedCWAVersion = registryServices.GetStringValue(regKey, MinSupportedCWAVersion, string.Empty, true).Trim();
                        installedBrowserConfig.MaxSupportedCWAVersion = registryServices.GetStringValue(regKey, MaxSupportedCWAVersion, string.Empty, true).Trim();
                        break;
                    }
                }
            }
            catch
            {
            }
            return installedBrowserConfig;
        }


        /// <summary>
        /// Same fallback as GetRegistryValue, but on the uninstall entry: HKCU is read when HKLM
        /// has no non-blank InstallLocation.
        /// </summary>
        public string GetCWAInstallLocationFromMSUninstallKey()
        {
            try
            {
                string installLocation = string.Empty;
                RegistryKey cwaKey = null;
                //In x64, there is appropriate redirection done by  OS
                if ((cwaKey = registryServices.OpenSubKey(GetUninstallRegPath(), RegistryBase.HKLM)) != null)
                {
                    installLocation = registryServices.GetStringValue(cwaKey, InstallLocation, string.Empty, true);
                }

                if (string.IsNullOrWhiteSpace(installLocation) && (cwaKey = registryServices.OpenSubKey(GetUninstallRegPath(), RegistryBase.HKCU)) != null)
                {
                    installLocation = registryServices.GetStringValue(cwaKey, InstallLocation, string.Empty, true);
                }
                return installLocation;
            }
            catch (Exception ex)
            {
                //ignore
                return string.Empty;
            }
        }


        /// <summary>
        /// Reads the machine-wide PROCESSOR_ARCHITECTURE environment value from HKLM, which
        /// describes the system rather than this process. GetCurrentProcessPlatformType reports the
        /// process instead.
        /// </summary>
        public string GetProcessorArchitecture()
        {
            string processorArch = string.Empty;
            RegistryKey processorArchKey = null;
            try
            {
                {
                    if ((processorArchKey = registryServices.OpenSubKey(userArchRegPath, RegistryBase.HKLM)) != null)
                    {
                        processorArch = registryServices.GetStringValue(processorArchKey, userArchRegkey, string.Empty, true);
                    }
                }
            }
            catch (Exception e)
            {
                processorArch = string.Empty;
            }
            return processorArch;
        }

        /// <summary>
        /// Reads the package type from the same hive the install was made in.
        /// </summary>
        public string GetInstalledCWAPackageType()
        {
            string packageType = string.Empty;
            RegistryKey packageTypeKey = null;

            // An HKLM uninstall entry with a version selects the machine hive; otherwise HKCU is
            // read.
            RegistryBase registryBase = IsCWAInstalledByAdmin() ? RegistryBase.HKLM : RegistryBase.HKCU;

            try
            {
                {
                    if ((packageTypeKey = registryServices.OpenSubKey(cwaPackageTypeRegPath, registryBase)) != null)
                    {
                        packageType = registryServices.GetStringValue(packageTypeKey, cwaPackageTypeRegkey, string.Empty, true);
                    }
                }
            }
            catch (Exception e)
            {
                packageType = string.Empty;
            }
            return packageType;
        }

        /// <summary>
        /// Reports this process's own architecture, so a 32-bit build running on a 64-bit machine
        /// returns "x86". Architectures not listed map to an empty string.
        /// </summary>
        public string GetCurrentProcessPlatformType()
        {
            return RuntimeInformation.ProcessArchitecture switch
            {
                Architecture.Arm64 => "ARM64",
                Architecture.X64 => "x64",
                Architecture.X86 => "x86",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Returns the file version of this process's executable, or an empty string when it is
        /// unset or cannot be read.
        /// </summary>
        public string GetInstallerVersion()
        {
            string installerVersion = string.Empty;
            try
            {
                var process = Process.GetCurrentProcess();
                FileVersionInfo fileVersionInfo = process?.MainModule?.FileVersionInfo;
                if (fileVersionInfo != null && !string.IsNullOrEmpty(fileVersionInfo.FileVersion))
                {
                    installerVersion = fileVersionInfo.FileVersion;
                }
            }
            catch (Exception e)
            {
                installerVersion = string.Empty;
            }
            return installerVersion;
        }

        /// <summary>
        /// Records the launch time under a subkey named for the installed client version; with no
        /// detectable version nothing is written. Registry errors are not caught here and reach the
        /// caller.
        /// </summary>
        public void SaveLastSessionLaunchAttemptedTime()
        {
            var cwaVersion = GetAppVersionForWindows();

            if (string.IsNullOrWhiteSpace(cwaVersion))
                return;

            var pathToSave = $@"{AutoUpdateRegPath}\version\{cwaVersion}";

            using (var subKey = Registry.CurrentUser.CreateSubKey(pathToSave, true))
            {
                if (subKey != null)
                {
                    // Stored as a QWORD of local-time ticks, the 100-nanosecond intervals counted
                    // by DateTime.Ticks.
                    subKey.SetValue(LastSessionLaunchAttemptedTimeKey, DateTime.Now.Ticks, RegistryValueKind.QWord);
                }
            }
        }

        /// <summary>
        /// Keeps two parallel semicolon lists under HKCU, store discovery URLs and their gateway
        /// URLs, and adds a store only if its URL is new. Returns an empty string on success or
        /// when nothing is written, and the exception message on failure.
        /// </summary>
        public string SaveStoreAndGateWayUrlsToRegistry(string storeUrl, string gatewayUrl)
        {
            string status = string.Empty;
            string registryPath = @"Software\Obrotro\Dazzle\HybridStores";
            string storeFrontUrlValue = "StoreFrontDiscoveryUrl";
            string storefrontRequestGatewayURL = "StorefrontRequestGatewayURL";

            try
            {
                // A null, empty or whitespace store URL leaves the registry untouched; other URLs
                // are stored trimmed.
                storeUrl = string.IsNullOrWhiteSpace(storeUrl) ? string.Empty : storeUrl.Trim();
                if (!string.IsNullOrEmpty(storeUrl))
                {
                    using (RegistryKey Key = Registry.CurrentUser.CreateSubKey(registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (Key != null)
                        {
                            // Get storeFrontUrl
                            object storeFrontUrls = Key.GetValue(storeFrontUrlValue);

                            if (storeFrontUrls != null)
                            {
                                // Check for storeUrl presence if present do not add store url
                                bool isStoreUrlPresent = storeFrontUrls.ToString().Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries).Select(s=>s.Trim()).Any(s => s.Equals(storeUrl, StringComparison.InvariantCultureIgnoreCase));
                                if (!isStoreUrlPresent)
                                {
                                    // Save storeFrontUrl, append storeFrontUrl with StoreFrontDiscoveryUrl when multiple entries are present
                                    string val = storeFrontUrls + ";" + storeUrl;
                                    Key.SetValue(storeFrontUrlValue, val);

                                    // Save gatewayUrl

                                    gatewayUrl = string.IsNullOrEmpty(gatewayUrl) ? "None" : gatewayUrl;

                                    var urls = Key.GetValue(storefrontRequestGatewayURL)?.ToString();
                                    val = urls + ";" + gatewayUrl;
                                    Key.SetValue(storefrontRequestGatewayURL, val);
                                }
                            }
                            else
                            {
                                // Fresh system, save stroreUrl and gatewayUrl
                                Key.SetValue(storeFrontUrlValue, storeUrl);

                                // Save gatewayUrl

                                gatewayUrl = string.IsNullOrEmpty(gatewayUrl) ? "None" : gatewayUrl;
                                Key.SetValue(storefrontRequestGatewayURL, gatewayUrl);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                status = e.Message;
            }

            return status;
        }
        /// <summary>
        /// Builds a new list on every call and returns it wrapped read-only, so callers cannot
        /// change the 13 value names.
        /// </summary>
        public IReadOnlyList<string> GetValidLASKeys()
        {
            var validLASKeys = new List<string>()
            {
                CLIENT_CAPABILITIES_VALUE_NAME,
                COUNTRY_CODE_VALUE_NAME,
                OSVERSION_VALUE_NAME,
                PLATFORM_TYPE_VALUE_NAME,
                CLIENT_VERSION_VALUE_NAME,
                CLIENT_DEVICE_GUID_VALUE_NAME,
                DEVICE_MODEL_VALUE_NAME,
                PROCESSOR_ARCHITECTURE_VALUE_NAME,
                TIME_ZONE_VALUE_NAME,
                LANGUAGE_CODE_VALUE_NAME,
                DEVICE_MANAGEMENT_STATUS_VALUE_NAME,
                DEVICE_MANAGEMENT_METADATA_VALUE_NAME,
                LAST_TELEMETRY_UPDATE_VALUE_NAME
            };
            return validLASKeys.AsReadOnly();
        }
    }

}
