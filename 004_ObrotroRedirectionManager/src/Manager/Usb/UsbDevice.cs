/*
 * Represents one USB device whose main attributes live in a UsbDeviceData value held in _data.
 * Most public properties read and write straight through to that value, and Get and Set hand out
 * or replace it as a whole. A few fields sit outside it on the object itself. A static helper
 * turns status text into a UsbDeviceConnectionStatus.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager.COM;

namespace Obrotro.RedirectionManager.Manager.Usb
{
    #region UsbDevice

    public class UsbDevice : IUsbDevice
    {
        #region Members

        /// <summary>
        /// Backing store shared by every property below; Set swaps it out in one step, so values
        /// written through the properties before a Set are lost.
        /// </summary>
        private UsbDeviceData _data;

        public string DeviceId { get { return _data.DeviceId; } set { _data.DeviceId = value; } }
        public string DisplayName { get { return _data.DisplayName; } set { _data.DisplayName = value; } }
        /// <summary>
        /// InterfaceNumber, DeviceInterfaceListData and IsExpanded live on the object rather than
        /// in _data, so Get and Set neither carry nor replace them.
        /// </summary>
        public string InterfaceNumber;
        public UsbDevice[] DeviceInterfaceListData;
        public bool IsExpanded;

        public UsbDeviceConnectionStatus ConnectionStatus { get { return _data.ConnectionStatus; } set { _data.ConnectionStatus = value; } }
        public bool Attach { get { return _data.Attach; } set { _data.Attach = value; } }
        public bool GenericDevice { get { return _data.GenericDevice; } set { _data.GenericDevice = value; } }
        public bool OptiVCEnabled { get { return _data.OptiVCEnabled; } set { _data.OptiVCEnabled = value; } }
        public bool DenyRule { get { return _data.DenyRule; } set { _data.DenyRule = value; } }
        public bool GUsbMode { get { return _data.GUsbMode; } set { _data.GUsbMode = value; } }
        public string VID { get { return _data.VID; } set { _data.VID = value; } }
        public string PID { get { return _data.PID; } set { _data.PID = value; } }
        public string Release { get { return _data.Release; } set { _data.Release = value; } }
        public string ParentDisplayName { get { return _data.ParentDisplayName; } set { _data.ParentDisplayName = value; } }


        #endregion

        /// <summary>
        /// Sets the flags to false and the status to Unknown; the string values such as DeviceId,
        /// VID and PID are not assigned here.
        /// </summary>
        public UsbDevice()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit())
            {
                _data.Attach = false;
                _data.ConnectionStatus = UsbDeviceConnectionStatus.Unknown;
                _data.GenericDevice = false;
                _data.OptiVCEnabled = false;
                _data.DenyRule = false;
                _data.GUsbMode = false;
                IsExpanded = false;
            }
        }

        public UsbDeviceData Get()
        {
            return _data;
        }

        public void Set(UsbDeviceData data)
        {
            _data = data;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other input, such as "local", "BUSY" or null,
        /// gives Unknown.
        /// </summary>
        public static UsbDeviceConnectionStatus FromString(string value)
        {
            if (value == "Local")
            {
                return UsbDeviceConnectionStatus.Local;
            }
            else if (value == "Busy")
            {
                {
                    return UsbDeviceConnectionStatus.Busy;
                }
            }
            else if (value == "ThisSession")
            {
                return UsbDeviceConnectionStatus.ThisSession;
            }
            else if (value == "OtherSession")
            {
                return UsbDeviceConnectionStatus.OtherSession;
            }
            else
            {
                return UsbDeviceConnectionStatus.Unknown;
            }
        }
    }

    #endregion
}
