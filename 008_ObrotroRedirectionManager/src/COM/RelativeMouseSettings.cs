using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Field order is the native layout, and each bool marshals as a 4-byte Win32 BOOL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RelativeMouseSettings
    {
        [MarshalAs(UnmanagedType.Bool)]public bool RelativeMouseSupportedByHost;
        [MarshalAs(UnmanagedType.Bool)]public bool RelativeMouseSuppportedByFeature;
        [MarshalAs(UnmanagedType.Bool)]public bool RelativeMouseEnabledByUser;
        [MarshalAs(UnmanagedType.Bool)]public bool ConstrainToWindow;
        [MarshalAs(UnmanagedType.Bool)]public bool ScaleMouseInput;
    }
}
