/*
 * Applies branding icons and the brand name to Windows Forms and WPF windows, using image and
 * taskbar-pin exports from the native library that BrandingHelper loads. A lazily created single
 * instance gets the module handle from BrandingHelper.GetBrandingDLLHandle and binds GetImage and
 * UpdatePinProperty delegates. Init must succeed before GetImage or UpdatePinProperty do anything.
 * Each ApplyBranding overload calls Init, optionally sets the caption from
 * BrandingHelper.BrandName, sends WM_SETICON for small and big icons, and can pass the process
 * name as the app user model ID. Exceptions are swallowed, so a failing step leaves the later
 * steps undone.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace BrandingHelperUI
{
    public sealed class BrandingHelperUI
    {
        /// <summary>
        /// Image type passed to the native GetImage. As an unassigned static int it is 0 by
        /// default.
        /// </summary>
        public static int CWA_CoreBrandingIcon;
        /// <summary>
        /// WM_SETICON takes ICON_SMALL (0) or ICON_BIG (1) in wParam and the icon handle in lParam.
        /// </summary>
        private const uint WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        /// <summary>
        /// Borrowed from BrandingHelper. This class never calls LoadLibrary itself.
        /// </summary>
        private IntPtr _hObrotroBrandHelper;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate IntPtr GetImageHandler(int imageType, int cx, int cy);
        private GetImageHandler _PtrGetImageHandler;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int UpdatePinPropertyHandler(IntPtr hWnd, string strAppUserModelID);
        private UpdatePinPropertyHandler _PtrUpdatePinProperty;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);


        private static BrandingHelperUI _ClassInstance;

        private BrandingHelperUI()
        {
            _hObrotroBrandHelper = IntPtr.Zero;
        }
        /// <summary>
        /// The early return checks only the handle and the image delegate, but binding needs both
        /// exports to be present.
        /// </summary>
        private bool IntializeBrandingUILibrary(string path, bool isIndependentBrowser = false)
        {
             if (_hObrotroBrandHelper != IntPtr.Zero && _PtrGetImageHandler != null)
            {
                return true;
            }
            bool bRetVal = false;           
            try
            {
                // Both arguments are forwarded. Once BrandingHelper is initialized it ignores them
                // and returns its existing handle.
                _hObrotroBrandHelper = BrandingHelper.BrandingHelper.GetBrandingDLLHandle(path, isIndependentBrowser);
                if (_hObrotroBrandHelper != IntPtr.Zero)
                {
                    IntPtr PtrGetImageHandler = BrandingHelper.BrandingHelper.GetProcAddress(_hObrotroBrandHelper, "GetImage");
                    IntPtr PtrUpdatePinProperty = BrandingHelper.BrandingHelper.GetProcAddress(_hObrotroBrandHelper, "UpdatePinProperty");
                    if (PtrGetImageHandler != IntPtr.Zero && PtrUpdatePinProperty != IntPtr.Zero)
                    {
                        _PtrGetImageHandler = (GetImageHandler)Marshal.GetDelegateForFunctionPointer(PtrGetImageHandler, typeof(GetImageHandler));
                        _PtrUpdatePinProperty = (UpdatePinPropertyHandler)Marshal.GetDelegateForFunctionPointer(PtrUpdatePinProperty, typeof(UpdatePinPropertyHandler));
                        bRetVal = true;
                    }
                }

            }
            catch
            {
            }
            return bRetVal;
        }
        public static BrandingHelperUI GetBrandingHelperUI()
        {
            if (_ClassInstance == null)
            {
                _ClassInstance = new BrandingHelperUI();
            }
            return _ClassInstance;
        }

        public bool Init(string path = "", bool isIndependentBrowser = false)
        {
            return IntializeBrandingUILibrary(path, isIndependentBrowser);
        }
        /// <summary>
        /// Wraps the native handle in an Icon. Returns null when the image export is not bound.
        /// </summary>
        public Icon GetImage(int imageType, int cx = 0, int cy = 0)
        {
            Icon iconRetVal = null;
            if (_PtrGetImageHandler != null)
            {
                iconRetVal = System.Drawing.Icon.FromHandle(_PtrGetImageHandler.Invoke(imageType, cx, cy));
            }

            return iconRetVal;
        }
        /// <summary>
        /// Returns -1 when the export is not bound.
        /// </summary>
        public int UpdatePinProperty(IntPtr hWnd, string strAppUserModelID)
        {
            int iRetVal = -1;
            if (_PtrUpdatePinProperty != null)
            {
                iRetVal = _PtrUpdatePinProperty.Invoke(hWnd, strAppUserModelID);
            }
            return iRetVal;
        }
        /// <summary>
        /// Forms overload. The caption is set before icons are requested. The 128 and 16 pixel
        /// icons are sent only when both are non-null. The pin update runs independently of the
        /// icon result.
        /// </summary>
        public static void ApplyBranding(System.Windows.Forms.Form DialogObj, bool bUpdateBrandName = true, bool bUpdatePinProerty = false)
        {
            try
            {
                if (DialogObj != null)
                {

                    BrandingHelperUI objHelperUI = GetBrandingHelperUI();
                    if (objHelperUI.Init())
                    {
                        if (bUpdateBrandName)
                        { DialogObj.Text = BrandingHelper.BrandingHelper.BrandName; }

                        Icon icon_Big = objHelperUI.GetImage(CWA_CoreBrandingIcon, 128, 128);
                        Icon icon_Small = objHelperUI.GetImage(CWA_CoreBrandingIcon, 16, 16);

                        if (icon_Big != null && icon_Small != null)
                        {

                            SendMessage(DialogObj.Handle, WM_SETICON, ICON_BIG, icon_Big.Handle);
                            SendMessage(DialogObj.Handle, WM_SETICON, ICON_SMALL, icon_Small.Handle);
                        }
                        if (bUpdatePinProerty)
                        {
                            // The process name, without extension, serves as the app user model
                            // ID.
                            objHelperUI.UpdatePinProperty(DialogObj.Handle, Process.GetCurrentProcess().ProcessName);
                        }
                    }


                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Forwards to BrandingHelper, which runs its own Init on each access.
        /// </summary>
        public static string BrandName
        {
            get
            {
                return BrandingHelper.BrandingHelper.BrandName;
            }
    
        }
        /// <summary>
        /// WPF overload, using 32 and 128 pixel icons.
        /// </summary>
        public static void ApplyBranding(System.Windows.Window WindowObj, bool bUpdateText = true, bool bUpdatePinProerty = false)
        {
            try
            {
                if (WindowObj != null)
                {

                    BrandingHelperUI objHelperUI = GetBrandingHelperUI();
                    if (objHelperUI.Init())
                    {
                        if (bUpdateText)
                        { WindowObj.Title = BrandingHelper.BrandingHelper.BrandName; }

                        Icon icon_Small = objHelperUI.GetImage(CWA_CoreBrandingIcon, 32, 32);
                        Icon icon_Big = objHelperUI.GetImage(CWA_CoreBrandingIcon, 128, 128);

                        // EnsureHandle creates the native window if it does not exist yet, so
                        // branding can be applied before the window is shown.
                        IntPtr hwnd = (new WindowInteropHelper(WindowObj)).EnsureHandle();
                        if (hwnd != IntPtr.Zero)
                        {
                            SendMessage(hwnd, WM_SETICON, ICON_SMALL, icon_Small.Handle);
                            SendMessage(hwnd, WM_SETICON, ICON_BIG, icon_Big.Handle);
                            if (bUpdatePinProerty)
                            {
                                objHelperUI.UpdatePinProperty(hwnd, Process.GetCurrentProcess().ProcessName);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }        
    }
}
