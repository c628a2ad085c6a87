/*
 * Loads a native branding library at run time and exposes its brand name, help URL and rebranding
 * type, with built-in defaults when the library or its exports cannot be found. One lazily created
 * instance holds the module handle and three delegates bound through GetProcAddress. Init must
 * succeed before the Get methods return library values. The static properties call Init on every
 * access, and Init returns at once after the first full success. The library variant depends on
 * whether the current process is one of a fixed list of browser executables or the caller asks for
 * the browser. The brand name and help URL are cached in static fields shared by all callers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
 
namespace BrandingHelper
{
    public sealed class BrandingHelper
    {
        /// <summary>
        /// Module selector that the BrandName property passes to GetBrandName. These are mutable
        /// static ints, not constants.
        /// </summary>
        public static int CWA_CoreComponent = 0;
        /// <summary>
        /// Rebranding type values. BrandingType_None (2) is what callers get when the library is
        /// unavailable or its call throws.
        /// </summary>
        public static int BrandingType_Muted = 0;
        public static int BrandingType_CoBranding = 1;
        public static int BrandingType_None = 2;

        public const string STR_DEFAULT_BRAND_NAME = "Obrotro Workspace";
        public const string DEFAULT_BROWSER_NAME = "Obrotro Enterprise Browser";
        /// <summary>
        /// Brand name cache. IntializeBrandingLibrary sets it to the browser or workspace default
        /// before loading anything, so BrandName still has a name when Init fails. GetBrandName
        /// overwrites it.
        /// </summary>
        private static string _strBrandName  = string.Empty;
        /// <summary>
        /// Help URL cache. Once it is non-empty, GetHelpURL returns it without calling the library
        /// again.
        /// </summary>
        private static string _strHelpURL = string.Empty;
        /// <summary>
        /// Module handle from LoadLibrary. A non-zero handle together with all three delegates
        /// marks initialization as complete. GetBrandingDLLHandle hands it out so other code can
        /// bind further exports.
        /// </summary>
        public IntPtr _hObrotroBrandHelper;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool GetBrandNameHandler([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pstrAvailableWorkspaceName, int iWorkspaceNameBuffSize, int iBrandingModule);
        private GetBrandNameHandler _PtrGetBrandNameHandler;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool GetHelpURLHandler([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pstrAvailableHelpUrl, int iHelpURLBuffSize);
        private GetHelpURLHandler _PtrGetHelpURLHandler;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int GetRebrandingTypeHandler();
        private GetRebrandingTypeHandler _PtrGetRebrandingTypeHandler;

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        public const string Receiver = "Receiver";
        public const string CebUtilities = "Utilities";
        public const string BrandingLibrary = "ObrotroBrandingHelper.dll";
        public const string BrowserBrandingLibrary = "BrowserBrandingHelper.dll";

        /// <summary>
        /// Reads the InstallFolder value from HKLM under the browser or workspace install key, and
        /// falls back to HKCU when the HKLM key is absent or the value is empty. The result may be
        /// null when neither hive has the key. Any exception yields an empty string. Callers treat
        /// null and empty alike.
        /// </summary>
        private string GetInstallPath(bool isIndependentBrowser)
        {
            try
            {
                string installFolder = "";
                string regPath = isIndependentBrowser ? RegPathCebInstall : CWARegistryLocation;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (key != null)
                    {
                        installFolder = key.GetValue(CWALaunchLocation)?.ToString();
                    }
                    if (string.IsNullOrEmpty(installFolder))
                    {
                        using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(regPath))
                        {
                            if (userKey != null)
                            {
                                installFolder = userKey.GetValue(CWALaunchLocation)?.ToString();
                            }
                        }
                    }
                }
                return installFolder;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Private so that instances come only from GetBrandingHelper.
        /// </summary>
        private BrandingHelper()
        {
            _hObrotroBrandHelper = IntPtr.Zero;
        }

        /// <summary>
        /// Finds and loads the branding library, then binds its three exports. With an empty path
        /// it tries, in order: beside the running executable, under the registry install folder, in
        /// a Receiver or Utilities subfolder of the executable's folder, and in that subfolder of
        /// the parent folder. Each step runs only while the handle is still zero. Any exception
        /// leaves the result false.
        /// </summary>
        private bool IntializeBrandingLibrary(string path, bool isIndependentBrowser = false)
        {
            // A handle whose exports failed to bind does not count as initialized, so the next
            // call runs the whole search and LoadLibrary again.
            if (_hObrotroBrandHelper != IntPtr.Zero && _PtrGetBrandNameHandler != null && _PtrGetHelpURLHandler != null && _PtrGetRebrandingTypeHandler != null)
            {
                return true;
            }

            bool bRetVal = false;
            Process objProcess = Process.GetCurrentProcess();
            string processName = objProcess.ProcessName;
            // Names are compared without extension and case-insensitively. A match forces the
            // browser library even when the caller passed false.
            string[] browserExecutables = { "ObrotroEnterpriseBrowserApp", "CebBootstrapperHelper", "CebPrerequisiteInstaller", "CEBInstaller", "CEBUpdaterService", "CEBUpdater", "CEBDiagnosticTool" };
            string appPath = Path.GetDirectoryName(objProcess.MainModule.FileName);
            isIndependentBrowser = browserExecutables.Contains(processName, StringComparer.OrdinalIgnoreCase) || isIndependentBrowser;
            string brandingLibrary = isIndependentBrowser ? BrowserBrandingLibrary : BrandingLibrary;
            // Setting the default here makes BrandName's fallback match the variant being loaded,
            // even if every load attempt fails.
            _strBrandName = isIndependentBrowser ? DEFAULT_BROWSER_NAME : STR_DEFAULT_BRAND_NAME;
            try
            {
                string utilities = isIndependentBrowser ? CebUtilities : Receiver;
                // A caller-supplied folder is the only place tried. No registry or app-path search
                // happens in that case.
                if (path == "")
                {
                    // Get Installation Path Using Registry
                    string installPath = GetInstallPath(isIndependentBrowser);
                    // The registry path is used only when rooted. For example, "C:\X" for the
                    // workspace variant gives C:\X\Receiver\ObrotroBrandingHelper.dll. Empty or
                    // relative values are skipped.
                    string brandingdll = (string.IsNullOrEmpty(installPath) || !Path.IsPathRooted(installPath)) ? null : Path.Combine(installPath, utilities, brandingLibrary);
                    
                    if (!string.IsNullOrEmpty(appPath))
                    {
                        _hObrotroBrandHelper = LoadLibrary(Path.Combine(appPath, brandingLibrary));
                    }

                    if (_hObrotroBrandHelper == IntPtr.Zero && brandingdll != null)
                    {
                        _hObrotroBrandHelper = LoadLibrary(brandingdll);
                    }
                    if(_hObrotroBrandHelper == IntPtr.Zero)
                    {
                        _hObrotroBrandHelper = LoadLibrary(Path.Combine(appPath, utilities, brandingLibrary));
                    }
                    if(_hObrotroBrandHelper == IntPtr.Zero)
                    {
                        // For an executable in C:\A\B, this tries C:\A\Utilities or C:\A\Receiver,
                        // depending on the variant.
                        _hObrotroBrandHelper = LoadLibrary(Path.Combine(Path.GetDirectoryName(appPath), utilities, brandingLibrary));
                    }
                }
                else
                {
                    _hObrotroBrandHelper = LoadLibrary(Path.Combine(path, brandingLibrary));
                }
                if (_hObrotroBrandHelper != IntPtr.Zero)
                {
                    IntPtr PtrGetBrandName = GetProcAddress(_hObrotroBrandHelper, "GetBrandName");
                    IntPtr PtrGetHelpURL = GetProcAddress(_hObrotroBrandHelper, "GetHelpURL");
                    IntPtr PtrGetRebrandingType = GetProcAddress(_hObrotroBrandHelper, "GetRebrandingType");


                    // All three exports are required. If any is missing the delegates stay unbound
                    // and the method returns false, although the handle remains set.
                    if (PtrGetBrandName != IntPtr.Zero && PtrGetHelpURL != IntPtr.Zero && PtrGetRebrandingType != IntPtr.Zero)
                    {
                        _PtrGetBrandNameHandler = (GetBrandNameHandler)Marshal.GetDelegateForFunctionPointer(PtrGetBrandName, typeof(GetBrandNameHandler));
                        _PtrGetHelpURLHandler = (GetHelpURLHandler)Marshal.GetDelegateForFunctionPointer(PtrGetHelpURL, typeof(GetHelpURLHandler));
                        _PtrGetRebrandingTypeHandler = (GetRebrandingTypeHandler)Marshal.GetDelegateForFunctionPointer(PtrGetRebrandingType, typeof(GetRebrandingTypeHandler));
                        bRetVal = true;
                    }
                }
            }
            catch
            {
            }
            return bRetVal;
        }

       
        private static BrandingHelper _ClassInstance = null;
        /// <summary>
        /// Returns the shared instance, creating it on first use.
        /// </summary>
        public static BrandingHelper GetBrandingHelper()
        {
            if (_ClassInstance == null)
            {
                _ClassInstance = new BrandingHelper();
            }
            return _ClassInstance;
        }
        /// <summary>
        /// An empty path makes the library search its usual locations. After the first success,
        /// path and isIndependentBrowser have no effect.
        /// </summary>
        public bool Init(string path = "", bool isIndependentBrowser = false)
        {
            return IntializeBrandingLibrary(path, isIndependentBrowser);
        }


        /// <summary>
        /// Calls the native export with a 50-character buffer. An empty result, or any exception,
        /// yields the workspace default name, even for the browser variant. When no delegate is
        /// bound, it returns whatever _strBrandName already holds.
        /// </summary>
        public string GetBrandName(int BrandingModule = 0)
        {
            try
            {
                if (_PtrGetBrandNameHandler != null)
                {
                    StringBuilder strAvailableWorkspaceName = new StringBuilder("", 50);
                    // The builder's capacity (50) is passed as the buffer size, so the native side
                    // is told how much room it has.
                    _PtrGetBrandNameHandler.Invoke(strAvailableWorkspaceName, strAvailableWorkspaceName.Capacity, BrandingModule);
                    _strBrandName = strAvailableWorkspaceName.ToString();
                }
                if (string.IsNullOrEmpty(_strBrandName))
                {
                    _strBrandName = STR_DEFAULT_BRAND_NAME;
                }
            }
            catch
            {
                _strBrandName = STR_DEFAULT_BRAND_NAME;
            }
            return _strBrandName;
        }
        /// <summary>
        /// Returns whatever integer the library gives, without checking it against the three
        /// BrandingType constants. It returns BrandingType_None when unbound or when the call
        /// throws.
        /// </summary>
        public int GetRebrandingType()
        {
            int RebrandingType = BrandingType_None;
            try
            {
                if(_PtrGetRebrandingTypeHandler != null)
                {
                     RebrandingType = _PtrGetRebrandingTypeHandler.Invoke();
                }                
            }
            catch
            {
            }
            return RebrandingType;
        }
        /// <summary>
        /// Only a non-empty result is cached. An empty answer leaves the cache empty, so the next
        /// call asks the library again. The buffer holds 1040 characters.
        /// </summary>
        public string GetHelpURL()
        {
            try
            {
                if (!string.IsNullOrEmpty(_strHelpURL))
                {
                    return _strHelpURL;
                }
                if (_PtrGetHelpURLHandler != null)
                {
                    StringBuilder strAvailableHelpUrl = new StringBuilder("", 1040);
                    _PtrGetHelpURLHandler.Invoke(strAvailableHelpUrl, strAvailableHelpUrl.Capacity);
                    _strHelpURL = strAvailableHelpUrl.ToString();
                }
            }
            catch
            {
                _strHelpURL = "";
            }
            return _strHelpURL;
        }
        /// <summary>
        /// Runs Init on each access, which is cheap once it has succeeded.
        /// </summary>
        public static string BrandName
        {
            get {
                BrandingHelper objBrandingHelper = GetBrandingHelper();
                if (objBrandingHelper.Init())
                { 
                    return objBrandingHelper.GetBrandName(CWA_CoreComponent); 
                }
                // Reached when Init failed. It returns the default that the failed attempt set, or
                // a name from an earlier successful GetBrandName.
                return _strBrandName; ;
                
            }
        }
        /// <summary>
        /// Empty string when the library cannot be initialized.
        /// </summary>
        public static string HelpURL
        {
            get {
                BrandingHelper objBrandingHelper = GetBrandingHelper();
                if (objBrandingHelper.Init())
                {
                    return objBrandingHelper.GetHelpURL();
                }
                return "";

            }
        }
        public static int RebrandingType
        {
            get {

                BrandingHelper objBrandingHelper = GetBrandingHelper();
                if (objBrandingHelper.Init())
                {
                    return objBrandingHelper.GetRebrandingType();
                }
                return BrandingType_None;

            }
        }
        /// <summary>
        /// Returns the loaded module handle, or IntPtr.Zero when loading or binding failed.
        /// </summary>
        public static IntPtr GetBrandingDLLHandle(string path, bool isIndependentBrowser = false)
        {
            BrandingHelper objBrandingHelper = GetBrandingHelper();
            if (objBrandingHelper != null && objBrandingHelper.Init(path, isIndependentBrowser))
            { 
                return objBrandingHelper._hObrotroBrandHelper; 
            }
            return IntPtr.Zero;

        }
        /// <summary>
        /// Registry keys, read under HKLM and then HKCU, whose InstallFolder value gives the base
        /// for the registry search step.
        /// </summary>
        public const string CWARegistryLocation = "Software\\Obrotro\\Install\\ICA Client";
        public const string RegPathCebInstall = "Software\\Obrotro\\Install\\ObrotroEnterpriseBrowserV2";
        public const string CWALaunchLocation = "InstallFolder";
    }
}
