using System;
using System.Runtime.InteropServices;

namespace SSOnChecker
{
    /// <summary>
    /// The URL security zone manager's COM interface (urlmon), up to the one method called; the vtable order is fixed.
    /// </summary>
    [ComImport]
    [Guid("79eac9ee-baf9-11ce-8c82-00aa004ba90b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInternetSecurityManager
    {
        void SetSecuritySite(IntPtr pSite);

        void GetSecuritySite(out IntPtr ppSite);

        void MapUrlToZone([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, out int pdwZone, int dwFlags);
    }
}
