/*
 * Wraps the two Windows Installer queries so they can be called on any platform; off Windows, each
 * returns the "no more items" code without loading msi.dll.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>Windows Installer queries. Where there is no msi.dll (not Windows) no product is found.</summary>
    public static class WinApi
    {
        /// <summary>
        /// Buffer size for a braced GUID string plus its terminating null, enough for a product
        /// code.
        /// </summary>
        public const int GUID_STRING_LENGTH = 39;
        public const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Returned off Windows, so an enumeration loop over product indexes stops at index 0.
        /// </summary>
        public const int ERROR_NO_MORE_ITEMS = 259;

        public static int MsiEnumRelatedProducts(string upgradeCode, int reserved, int index, StringBuilder productCode)
        {
            return IsWindows ? NativeMsiEnumRelatedProducts(upgradeCode, reserved, index, productCode) : ERROR_NO_MORE_ITEMS;
        }

        public static int MsiGetProductInfo(string product, string property, StringBuilder valueBuffer, ref int bufferLength)
        {
            // Off Windows this returns a code other than success, so callers see a failure;
            // bufferLength is left unchanged.
            return IsWindows ? NativeMsiGetProductInfo(product, property, valueBuffer, ref bufferLength) : ERROR_NO_MORE_ITEMS;
        }

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// The wide (W) entry points are bound, matching the Unicode marshalling of the strings.
        /// </summary>
        [DllImport("msi.dll", EntryPoint = "MsiEnumRelatedProductsW", CharSet = CharSet.Unicode)]
        private static extern int NativeMsiEnumRelatedProducts(string upgradeCode, int reserved, int index, StringBuilder productCode);

        [DllImport("msi.dll", EntryPoint = "MsiGetProductInfoW", CharSet = CharSet.Unicode)]
        private static extern int NativeMsiGetProductInfo(string product, string property, StringBuilder valueBuffer, ref int bufferLength);
    }
}
