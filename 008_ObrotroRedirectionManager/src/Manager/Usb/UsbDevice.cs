using System;
using Obrotro.RedirectionManager.Manager.Common;
using Obrotro.RedirectionManager.COM;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager.Manager.Usb
{
    /// <summary>
    /// OBROTRO Internal: This object does not support external programming.
    /// </summary>
    public class UsbDevice: IUsbDevice
    {
        /// <summary>
        /// Struct field: every property reads and writes this one copy, and Get hands out a copy of
        /// it.
        /// </summary>
        private UsbDeviceData _data;
        /// <summary>
        /// Not part of the data returned by Get, and Set leaves it unchanged.
        /// </summary>
        public string InterfaceNumber;
        /// <summary>
        /// Optional child entries; not part of the data returned by Get.
        /// </summary>
        public UsbDevice[] DeviceInterfaceListData;
        public bool IsExpanded;
        
        /// <summary>
        /// OBROTRO Internal: This object does not support external programming.
        /// </summary>
        public UsbDevice()
        {
            using(TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                _data.Attach = false;
                _data.ConnectionStatus = UsbDeviceConnectionStatus.Unknown;
                _data.GenericDevice = false;
                _data.OptiVCEnabled = false;
                _data.DenyRule = false;
                _data.GUsbMode = false;
                // A display flag kept apart from the data exchanged through Get and Set.
                IsExpanded = false;
            }
        }
        
        #region Property implementations

        /// <summary>
        /// Unique Device Id
        /// </summary>
        public string DeviceId
        {
            get { return _data.DeviceId; }
            set { _data.DeviceId = value; }
        }

        /// <summary>
        /// Device description
        /// </summary>
        public string DisplayName
        {
            get { return _data.DisplayName; }
            set { _data.DisplayName = value; }
        }

        /// <summary>
        /// Enum describing the connection state of the USB device.
        /// </summary>
        public UsbDeviceConnectionStatus ConnectionStatus
        {
            get { return _data.ConnectionStatus; }
            set { _data.ConnectionStatus = value; }
        }

        /// <summary>
        /// Should the device be attached to the session?
        /// </summary>
        public bool Attach
        {
            get { return _data.Attach; }
            set { _data.Attach = value; }
        }

        /// <summary>
        /// Is this the default generic rule for all USB devices
        /// </summary>
        public bool GenericDevice
        {
            get { return _data.GenericDevice; }
            set { _data.GenericDevice = value; }
        }

        /// <summary>
        /// Application like web camera require efficient communication channel, add these apps to OptiVC
        /// </summary>
        public bool OptiVCEnabled
        {
            get { return _data.OptiVCEnabled; }
            set { _data.OptiVCEnabled = value; }
        }

        /// <summary>
        /// Deny rule for USB device
        /// </summary>
        public bool DenyRule
        {
            get { return _data.DenyRule; }
            set { _data.DenyRule = value; }
        }

        /// <summary>
        /// GUSB mode allows all connected USB devices to USB Server Driver 
        /// </summary>
        public bool GUsbMode
        {
            get { return _data.GUsbMode; }
            set { _data.GUsbMode = value; }
        }

        /// <summary>
        /// Vendor ID
        /// </summary>
        public string VID
        {
            get { return _data.VID; }
            set { _data.VID = value; }
        }

        /// <summary>
        /// Product ID
        /// </summary>
        public string PID
        {
            get { return _data.PID; }
            set { _data.PID = value; }
        }

        /// <summary>
        /// Bus reset number
        /// </summary>
        public string Release
        {
            get { return _data.Release; }
            set { _data.Release = value; }
        }

        /// <summary>
        /// Parent's Display Name
        /// </summary>
        public string ParentDisplayName
        {
            get { return _data.ParentDisplayName; }
            set { _data.ParentDisplayName = value; }
        }
        #endregion

        /// <summary>
        /// OBROTRO Internal: This object does not support external programming.
        /// </summary>
        public UsbDeviceData Get() => _data;

        /// <summary>
        /// OBROTRO Internal: This object does not support external programming.
        /// </summary>
        public void Set(UsbDeviceData data)
        {
            // Replaces every data field, including the connection status the constructor set to
            // Unknown.
            _data = data;
        }

        // As these are internal objects, we do not expose them to clients through the associated interface.
        /// <summary>
        /// OBROTRO Internal: This object does not support external programming.
        /// </summary>
        public static UsbDeviceConnectionStatus FromString(string value)
        {
            // The match is exact and case-sensitive; any other text, including null, falls through
            // to Unknown.
            switch (value)
            {
                case "Local":
                    return UsbDeviceConnectionStatus.Local;
                case "Busy":
                    return UsbDeviceConnectionStatus.Busy;
                case "ThisSession":
                    return UsbDeviceConnectionStatus.ThisSession;
                case "OtherSession":
                    return UsbDeviceConnectionStatus.OtherSession;
            }

            return UsbDeviceConnectionStatus.Unknown;
        }
    }
}
