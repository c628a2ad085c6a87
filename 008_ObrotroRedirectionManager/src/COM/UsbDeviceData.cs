using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Sequential layout makes declaration order the native layout, so moving or inserting a field
    /// shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct UsbDeviceData 
    {
       [MarshalAs(UnmanagedType.BStr)]public string DeviceId;
       [MarshalAs(UnmanagedType.BStr)]public string DisplayName;
       public UsbDeviceConnectionStatus ConnectionStatus;
       [MarshalAs(UnmanagedType.Bool)]public bool Attach;
       [MarshalAs(UnmanagedType.Bool)]public bool GenericDevice;
       [MarshalAs(UnmanagedType.Bool)]public bool OptiVCEnabled;
       [MarshalAs(UnmanagedType.BStr)]public string ParentDisplayName;
       [MarshalAs(UnmanagedType.Bool)]public bool DenyRule;
       //GUsb support
       [MarshalAs(UnmanagedType.Bool)]public bool GUsbMode;
       /// <summary>
       /// VID, PID and Release are strings here, not numbers.
       /// </summary>
       [MarshalAs(UnmanagedType.BStr)]public string VID;
       [MarshalAs(UnmanagedType.BStr)]public string PID;
       [MarshalAs(UnmanagedType.BStr)]public string Release;
    }
}
