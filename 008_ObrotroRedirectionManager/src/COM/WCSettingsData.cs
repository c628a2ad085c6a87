using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Strings marshal as LPWStr, unlike the BSTR fields in the other structs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WCSettingsData
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DefWebCamName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ServerName;
    }
}
