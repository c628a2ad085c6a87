using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    [StructLayout(LayoutKind.Sequential)]
    public struct UsbSettingsData 
    {
        /// <summary>
        /// Each action pairs with the read-only flag that follows it.
        /// </summary>
        public UsbInsertionAction ExistingDevices;
        [MarshalAs(UnmanagedType.Bool)]public bool ExistingDevicesReadOnly;

        public UsbInsertionAction NewDevices;
        [MarshalAs(UnmanagedType.Bool)]public bool NewDevicesReadOnly;
    }
}
