/*
 * Applies branding from a native library to WinForms and WPF windows: it sets the caption to the
 * brand name, sends large and small icons with WM_SETICON and can set a pin property on the
 * window. Init borrows the module handle that BrandingHelper loads and binds the GetImage and
 * UpdatePinProperty exports of that same library into delegates. All state lives in one lazily
 * created instance, so the static ApplyBranding overloads call Init on it each time, and after the
 * first success Init returns at once.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace BrandingHelperUI
{
    //This class contains all Branding related UI helper functions.
    public sealed class BrandingHelperUI
    {
        #region "Imports"

        /// <summary>
        /// Maps the native GetImage export, which takes an image type and a size in pixels and
        /// returns an icon handle that GetImage wraps with Icon.FromHandle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate IntPtr GetImageHandler(int imageType, int cx, int cy);

        /// <summary>
        /// Used only to send WM_SETICON, with the icon handle as lParam and the icon size flag as
        /// wParam.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);

        /// <summary>
        /// Maps the native UpdatePinProperty export; the string is marshalled as UTF-16 per
        /// CharSet.Unicode and the int result goes back unchanged to callers of UpdatePinProperty.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int UpdatePinPropertyHandler(IntPtr hWnd, string strAppUserModelID);
        #endregion "Delegate Functions"

        #region "BrandingUIHelper members"
        /// <summary>
        /// Handle returned by BrandingHelper.GetBrandingDLLHandle, so both classes bind exports
        /// from the same loaded library; it stays zero until a load succeeds.
        /// </summary>
        private IntPtr _hObrotroBrandHelper;

        private GetImageHandler _PtrGetImageHandler;

        private UpdatePinPropertyHandler _PtrUpdatePinProperty;
        #endregion

        #region "Branding client type"
        public static int CWA_CoreBrandingIcon = 0;
        #endregion

        #region "Private Helper functions"
        private BrandingHelperUI()
        {
            _hObrotroBrandHelper = IntPtr.Zero;
        }

        /// <summary>
        /// Function to load Branding UI library.
        /// </summary>
        /// <param name="path">Process install path</param>
        /// <param name="isIndependentBrowser">"Is browser or cwa"</param>
        private bool IntializeBrandingUILibrary(string path, bool isIndependentBrowser = false)
        {
            // Once the image delegate is bound, later calls return true without looking at path or
            // isIndependentBrowser, so the first successful load decides which library is used.
            if (_hObrotroBrandHelper != IntPtr.Zero && _PtrGetImageHandler != null)
                return true;

            bool blnRetVal = false;
            try
            {
                // GetBrandingDLLHandle returns zero unless BrandingHelper also finds its own
                // GetBrandName, GetHelpURL and GetRebrandingType exports, so a library lacking
                // those fails here too.
                _hObrotroBrandHelper = BrandingHelper.BrandingHelper.GetBrandingDLLHandle(path, isIndependentBrowser);
                if (_hObrotroBrandHelper != IntPtr.Zero)
                {
                    IntPtr FuncPtr = BrandingHelper.BrandingHelper.GetProcAddress(_hObrotroBrandHelper, "GetImage");
                    IntPtr FuncUpdatePinProperty = BrandingHelper.BrandingHelper.GetProcAddress(_hObrotroBrandHelper, "UpdatePinProperty");
                    // Both exports are required; if either is missing no delegate is set and false
                    // is returned, but the handle is kept and the next Init looks the exports up
                    // again.
                    if (FuncPtr != IntPtr.Zero && FuncUpdatePinProperty != IntPtr.Zero)
                    {
                        _PtrGetImageHandler = (GetImageHandler)Marshal.GetDelegateForFunctionPointer(FuncPtr, typeof(GetImageHandler));
                        _PtrUpdatePinProperty = (UpdatePinPropertyHandler)Marshal.GetDelegateForFunctionPointer(FuncUpdatePinProperty, typeof(UpdatePinPropertyHandler));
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
        /// Created on the first GetBrandingHelperUI call and reused afterwards, so delegates bound
        /// by one Init serve every later caller.
        /// </summary>
        private static BrandingHelperUI _ClassInstance;

        /// <summary>
        /// Function to get singleton instance of this class.
        /// </summary>
        /// <returns></returns>        
        public static BrandingHelperUI GetBrandingHelperUI()
        {
            if (_ClassInstance == null)
            {
                _ClassInstance = new BrandingHelperUI();
            }
            return _ClassInstance;
        }

        /// <summary>
        /// Function to load UI Branding library.
        /// </summary>
        /// <param name="path">Process install path, default value empty</param>
        /// <param name="isIndependentBrowser">Boolean flag to verify browser or workspace client</param>
        /// <returns></returns>
        public bool Init(String path = "", bool isIndependentBrowser = false)
        {
            return IntializeBrandingUILibrary(path, isIndependentBrowser);
        }

        /// <summary>
        /// This function fetch image from brading library.
        /// </summary>
        /// <param name="imageType">Image Type.</param>
        /// <param name="cx">Width</param>
        /// <param name="cy">Height</param>
        /// <returns></returns>
        public Icon GetImage(int imageType, int cx = 0, int cy = 0)
        {
            Icon Image = null;
            // Null is returned only when Init has not bound the delegate; zero sizes are passed to
            // the library as given.
            if (_PtrGetImageHandler != null)
            {
                Image = Icon.FromHandle(_PtrGetImageHandler(imageType, cx, cy));
            }
            return Image;
        }

        /// <summary>
        /// This function updates the pin property of a window through the branding library.
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="strAppUserModelID">Application user model id</param>
        /// <returns>Result of the branding library, -1 if not loaded</returns>
        public int UpdatePinProperty(IntPtr hWnd, String strAppUserModelID)
        {
            // -1 marks that the library was not bound; any other value comes from the native
            // export.
            int Result = -1;
            if (_PtrUpdatePinProperty != null)
            {
                Result = _PtrUpdatePinProperty(hWnd, strAppUserModelID);
            }
            return Result;
        }

        #endregion

        #region "Static Helper functions"

        /// <summary>
        /// Goes through BrandingHelper.BrandName, which runs that class's Init with
        /// isIndependentBrowser false and returns its stored name if loading fails.
        /// </summary>
        public static String BrandName => BrandingHelper.BrandingHelper.BrandName;
        private const UInt32 WM_SETICON = 0x0080;
        /// <summary>
        /// WM_SETICON's wParam picks which icon is replaced: ICON_SMALL for the caption icon,
        /// ICON_BIG for the larger one used when switching windows.
        /// </summary>
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;
        /// <summary>
        /// This function update title and icon of winform object.
        /// </summary>
        public static void ApplyBranding(Form DialogObj, bool bUpdateBrandName = true, bool bUpdatePinProerty = false)
        {
            try
            {
                if (DialogObj != null)
                {
                    BrandingHelperUI oUIInstance = GetBrandingHelperUI();

                    // An empty path lets BrandingHelper search its usual folders; it still
                    // switches to the browser library when the process name is one of its listed
                    // browser processes.
                    if (oUIInstance.Init(isIndependentBrowser: false))
                    {
                        if (bUpdateBrandName)
                            DialogObj.Text = BrandingHelper.BrandingHelper.BrandName;

                        Icon LargeIcon = oUIInstance.GetImage(CWA_CoreBrandingIcon, 128, 128);
                        Icon SmallIcon = oUIInstance.GetImage(CWA_CoreBrandingIcon, 16, 16);

                        // Icons are sent only as a pair, so a missing size leaves the form's
                        // existing icons in place.
                        if (LargeIcon != null && SmallIcon != null)
                        {
                            SendMessage(DialogObj.Handle, WM_SETICON, ICON_BIG, LargeIcon.Handle);
                            SendMessage(DialogObj.Handle, WM_SETICON, ICON_SMALL, SmallIcon.Handle);
                        }

                        if (bUpdatePinProerty)
                        {
                            // The current process name is passed to the library as the application
                            // user model ID.
                            oUIInstance.UpdatePinProperty(DialogObj.Handle, System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This function update title and icon of wpf window object.
        /// </summary>
        public static void ApplyBranding(Window WindowObj, bool bUpdateText = true, bool bUpdatePinProerty = false)
        {
            try
            {
                if (WindowObj != null)
                {
                    BrandingHelperUI oUIInstance = GetBrandingHelperUI();

                    if (oUIInstance.Init(isIndependentBrowser: false))
                    {
                        if (bUpdateText)
                            WindowObj.Title = BrandingHelper.BrandingHelper.BrandName;

                        // WPF windows get a 32-pixel small icon where the WinForms overload asks
                        // for 16; both use 128 for the large one.
                        Icon SmallIcon = oUIInstance.GetImage(CWA_CoreBrandingIcon, 32, 32);
                        Icon LargeIcon = oUIInstance.GetImage(CWA_CoreBrandingIcon, 128, 128);
                        // EnsureHandle creates the native window if it does not exist yet, so
                        // icons can be set before the window is shown.
                        IntPtr hWnd = new WindowInteropHelper(WindowObj).EnsureHandle();
                        if (hWnd != IntPtr.Zero)
                        {
                            SendMessage(hWnd, WM_SETICON, ICON_SMALL, SmallIcon.Handle);
                            SendMessage(hWnd, WM_SETICON, ICON_BIG, LargeIcon.Handle);
                            if (bUpdatePinProerty)
                            {
                                oUIInstance.UpdatePinProperty(hWnd, System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

    }
}
