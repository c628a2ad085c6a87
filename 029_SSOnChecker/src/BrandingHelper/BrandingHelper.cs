using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using System.Text;

namespace BrandingHelper
{
    /// <summary>
    /// This class contains Branding helper functions.
    /// </summary>
    public sealed class BrandingHelper
    {
        #region "Member classes"
        /// <summary>
        /// CWA_CoreComponent is CWA Core Component Branding Module.
        /// </summary>
        public static int CWA_CoreComponent = 0;

        /// <summary>
        /// BrandingType_Muted specifies no branding operations.
        /// </summary>
        public static int BrandingType_Muted = 0;

        /// <summary>
        /// BrandingType_CoBranding specifies partners can rebrand components to there names, but user has a way to identify, rebranded product belongs to obrotro.
        /// </summary>
        public static int BrandingType_CoBranding = 1;

        /// <summary>
        /// BrandingType_None specifies partners can rebrand components to there names,no other identity of the rebranded product.
        /// </summary>
        public static int BrandingType_None = 2;

        #endregion

        #region "Delegate Functions"

        /// <summary>
        /// Native exports fill a caller-supplied wide-char buffer whose size is given in
        /// characters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool GetBrandNameHandler([Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pstrAvailableWorkspaceName, int iWorkspaceNameBuffSize, int iBrandingModule);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool GetHelpURLHandler([Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pstrAvailableHelpUrl, int iHelpURLBuffSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int GetRebrandingTypeHandler();
        #endregion "Delegate Functions"

        #region "BrandingHelper members"
        //BrandingHelper members
        public const string STR_DEFAULT_BRAND_NAME = "Obrotro Workspace";
        public const string DEFAULT_BROWSER_NAME = "Obrotro Enterprise Browser";
        public const string CWARegistryLocation = @"Software\Obrotro\Install\ICA Client";
        public const string RegPathCebInstall = @"Software\Obrotro\Install\ObrotroEnterpriseBrowserV2";
        public const string CWALaunchLocation = "InstallFolder";
        public const string Receiver = @"Receiver";
        public const string CebUtilities = @"Utilities";
        public const string BrandingLibrary = "ObrotroBrandingHelper.dll";
        public const string BrowserBrandingLibrary = "BrowserBrandingHelper.dll";
        /// <summary>
        /// Static so BrandName has a fallback value even when the library never loads.
        /// </summary>
        private static String _strBrandName = String.Empty;
        private static String _strHelpURL = String.Empty;
        public IntPtr _hObrotroBrandHelper;

        /// <summary>
        /// Delegate to host global strings.
        /// </summary>
        private GetBrandNameHandler _PtrGetBrandNameHandler;
        private GetHelpURLHandler _PtrGetHelpURLHandler;
        private GetRebrandingTypeHandler _PtrGetRebrandingTypeHandler;

        private static BrandingHelper _ClassInstance = null;
        #endregion

        #region "DLL Imports"

        /// <summary>
        /// Dynamic library load function
        /// </summary>
        /// <param name="lpFileName">DLL/EXE module path</param>
        /// <returns></returns>
        [DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] String lpFileName);

        /// <summary>
        /// Import function to fetch function pointers from library.
        /// </summary>
        /// <param name="hModule">Library Instance</param>
        /// <param name="procName">Function Name</param>
        /// <returns>Function pointer</returns>
        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);
        #endregion

        #region "Private helper functions"

        /// <summary>
        /// Reads InstallFolder from HKLM first, then from HKCU for per-user installs. Returns an
        /// empty string on any error.
        /// </summary>
        private string GetInstallPath(bool isIndependentBrowser)
        {
            try
            {
                string strInstallLocation = "";
                string RegPath = isIndependentBrowser ? BrandingHelper.RegPathCebInstall : BrandingHelper.CWARegistryLocation;
                using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(RegPath))
                {
                    if (Key != null)
                    {
                        // A missing value yields null, which IsNullOrEmpty treats the same as
                        // empty.
                        strInstallLocation = Key.GetValue(BrandingHelper.CWALaunchLocation)?.ToString();
                    }
                    if (String.IsNullOrEmpty(strInstallLocation))
                    {
                        //Try Seamless Install
                        using (RegistryKey CurrentUserKey = Registry.CurrentUser.OpenSubKey(RegPath))
                        {
                            if (CurrentUserKey != null)
                            {
                                strInstallLocation = CurrentUserKey.GetValue(BrandingHelper.CWALaunchLocation)?.ToString();
                            }
                        }

                    }
                    return strInstallLocation;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Constructor for BrandingHelper class.
        /// </summary>
        private BrandingHelper()
        {
            _hObrotroBrandHelper = IntPtr.Zero;
        }

        /// <summary>
        /// Loads branding library and function pointers.
        /// </summary>
        /// <param name="path">CWA install path</param>
        /// <param name="isIndependentBrowser">Brwoser branding dll if true</param>
        private bool IntializeBrandingLibrary(String path,Boolean isIndependentBrowser = false)
        {
            // All three exports must be resolved for the cached load to count. Otherwise loading
            // is retried on every call.
            if (_hObrotroBrandHelper != IntPtr.Zero &&  _PtrGetBrandNameHandler != null && _PtrGetHelpURLHandler != null && _PtrGetRebrandingTypeHandler != null)
                return true;

            bool blnRetVal = false;
            Process currentPrs = Process.GetCurrentProcess();
            string mainProcessName = currentPrs.ProcessName;
            // Processes with these names always use the browser library, whatever the caller
            // passed.
            string[] processes = { "ObrotroEnterpriseBrowserApp", "CebBootstrapperHelper", "CebPrerequisiteInstaller", "CEBInstaller", "CEBUpdaterService", "CEBUpdater", "CEBDiagnosticTool" };
            // MainModule can throw, for example on access denial. That happens outside the try, so
            // the exception reaches the caller.
            string mainProcessPath = Path.GetDirectoryName(currentPrs.MainModule.FileName);
            isIndependentBrowser = (processes.Contains(mainProcessName, StringComparer.OrdinalIgnoreCase) || isIndependentBrowser);
            String strBrandLibraryName = isIndependentBrowser ? BrandingHelper.BrowserBrandingLibrary : BrandingHelper.BrandingLibrary;
            // Resets the fallback name on every init attempt, so it matches the library type
            // chosen.
            BrandingHelper._strBrandName = isIndependentBrowser ? DEFAULT_BROWSER_NAME : STR_DEFAULT_BRAND_NAME;
            try
            {
                string dllFolder = isIndependentBrowser ? CebUtilities : Receiver;
                // Only an empty path triggers the search. Any other path is tried once with no
                // fallbacks.
                if (path == "")
                {
                    string strInstallPath = GetInstallPath(isIndependentBrowser);

                    // Without a registry install path, the executable's folder is used as
                    // the second candidate.
                    string strFinalInstallPath =
                        String.IsNullOrEmpty(strInstallPath) ?
                        Path.Combine(mainProcessPath, strBrandLibraryName) :
                        Path.Combine(strInstallPath, dllFolder, strBrandLibraryName);

                    // Search order: the executable's folder, then the install directory or the
                    // executable's folder, then the subfolder beside the executable, then the
                    // same subfolder one level up. The first successful load wins.
                    if (!String.IsNullOrEmpty(mainProcessPath))
                    {
                        _hObrotroBrandHelper = LoadLibrary(Path.Combine(mainProcessPath, strBrandLibraryName));
                    }

                    if (_hObrotroBrandHelper == IntPtr.Zero)
                    {
                        _hObrotroBrandHelper = LoadLibrary(strFinalInstallPath);
                    }

                    if (_hObrotroBrandHelper == IntPtr.Zero)
                    {
                        _hObrotroBrandHelper = LoadLibrary(Path.Combine(mainProcessPath, dllFolder, strBrandLibraryName));
                    }

                    if (_hObrotroBrandHelper == IntPtr.Zero)
                    {
                        // Path.GetDirectoryName returns null at a drive root, and Path.Combine
                        // then throws. The catch turns that into false.
                        _hObrotroBrandHelper = LoadLibrary(Path.Combine(Path.GetDirectoryName(mainProcessPath), dllFolder, strBrandLibraryName));
                    }
                }
                else
                {
                    _hObrotroBrandHelper = LoadLibrary(Path.Combine(path, strBrandLibraryName));
                }
                if (_hObrotroBrandHelper != IntPtr.Zero)
                {
                    IntPtr FuncBrandNamePtr = GetProcAddress(_hObrotroBrandHelper, "GetBrandName");
                    IntPtr FuncHelpUrlPtr = GetProcAddress(_hObrotroBrandHelper, "GetHelpURL");
                    IntPtr FuncRebrandTypePtr = GetProcAddress(_hObrotroBrandHelper, "GetRebrandingType");
                    // All three exports are required. A library missing any of them leaves the
                    // delegates null, though the handle stays set.
                    if (FuncBrandNamePtr != IntPtr.Zero && FuncHelpUrlPtr != IntPtr.Zero && FuncRebrandTypePtr != IntPtr.Zero)
                    {
                        _PtrGetBrandNameHandler = (GetBrandNameHandler)Marshal.GetDelegateForFunctionPointer(FuncBrandNamePtr, typeof(GetBrandNameHandler));
                        _PtrGetHelpURLHandler = (GetHelpURLHandler)Marshal.GetDelegateForFunctionPointer(FuncHelpUrlPtr, typeof(GetHelpURLHandler));
                        _PtrGetRebrandingTypeHandler = (GetRebrandingTypeHandler)Marshal.GetDelegateForFunctionPointer(FuncRebrandTypePtr, typeof(GetRebrandingTypeHandler));
                        blnRetVal = true;
                    }
                }
            }
            catch
            {
            }

            return blnRetVal;
        }
        #endregion

        #region "Overloaded public interfaces"


        /// <summary>
        /// Function to get singleton instance of this class.
        /// </summary>
        /// <returns></returns>
        public static BrandingHelper GetBrandingHelper()
        {
            if (_ClassInstance == null)
            {
                _ClassInstance = new BrandingHelper();
            }
            return _ClassInstance;
        }

        /// <summary>
        /// Function to initialize branding library.
        /// </summary>
        /// <param name="path">Process install path, default value empty</param>
        /// <param name="isIndependentBrowser">Boolean flag to verify browser or workspace client</param>
        public bool Init(String path = "", bool isIndependentBrowser = false)
        {
            bool result = IntializeBrandingLibrary(path,isIndependentBrowser);
            return result;
        }

        /// <summary>
        /// Function returns brand name for given brandingtype
        /// </summary>
        /// <param name="BrandingModule">Branding Component,default is CWA_CoreComponent</param>
        /// <returns>Brand Name</returns>
        public string GetBrandName(int BrandingModule = 0)
        {
            try
            {
                if (_PtrGetBrandNameHandler != null)
                {
                    StringBuilder StrAvailableWorkspaceName = new StringBuilder("", 50);
                    _PtrGetBrandNameHandler(StrAvailableWorkspaceName, StrAvailableWorkspaceName.Capacity, BrandingModule);
                    _strBrandName = StrAvailableWorkspaceName.ToString();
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
        /// Function returns current rebranding type
        /// </summary>
        /// <returns></returns>
        public int GetRebrandingType()
        {
            int Value = BrandingType_None;

            try
            {
                if (_PtrGetRebrandingTypeHandler != null)
                {
                    Value = _PtrGetRebrandingTypeHandler();
                }
            }
            catch
            {
            }

            return Value;
        }

        /// <summary>
        /// Function returns help url
        /// </summary>
        /// <returns></returns>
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
                    // Buffer capacity is 1040 chars, passed as the size to the native call.
                    StringBuilder strAvailableHelpUrl = new StringBuilder("", 1040);
                    _PtrGetHelpURLHandler(strAvailableHelpUrl, strAvailableHelpUrl.Capacity);
                    _strHelpURL = strAvailableHelpUrl.ToString();
                }
            }
            catch
            {
                _strHelpURL = "";
            }

            return _strHelpURL;
        }
        #endregion

        #region "Properties"

        /// <summary>
        /// Static property to get brand name.
        /// </summary>
        public static String BrandName
        {
            get
            {
                BrandingHelper oHelper = BrandingHelper.GetBrandingHelper();
                if (oHelper.Init(isIndependentBrowser: false))
                {
                    return oHelper.GetBrandName(CWA_CoreComponent);
                }
                return _strBrandName;
            }
        }

        /// <summary>
        /// Static property to get help url.
        /// </summary>
        public static String HelpURL
        {
            get
            {
                BrandingHelper oHelper = BrandingHelper.GetBrandingHelper();
                if (oHelper.Init(isIndependentBrowser: false))
                {
                    return oHelper.GetHelpURL();
                }
                return "";
            }
        }

        /// <summary>
        /// Static property to get rebranding type.
        /// </summary>
        public static int RebrandingType
        {
            get
            {
                BrandingHelper oHelper = BrandingHelper.GetBrandingHelper();
                if (oHelper.Init(isIndependentBrowser: false))
                {
                    return (oHelper.GetRebrandingType());
                }
                return BrandingType_None;
            }
        }
        #endregion

        #region "Public"

        /// <summary>
        /// Get handle of branding dll for the path.
        /// </summary>
        /// <param name="path">Process install path.</param>
        /// /// <param name="isIndependentBrowser">Is browser.</param>
        /// <returns>Handle of branding dll</returns>
        public static IntPtr GetBrandingDLLHandle(String path,  bool isIndependentBrowser = false)
        {
            BrandingHelper oHelper = BrandingHelper.GetBrandingHelper();
            
            if (oHelper != null && oHelper.Init(path,isIndependentBrowser))
                return oHelper._hObrotroBrandHelper;
            return IntPtr.Zero;
        }

        #endregion
    }
}
