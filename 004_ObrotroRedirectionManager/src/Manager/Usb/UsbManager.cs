/*
 * Connects a USB redirection channel to the user interface. Requests go out as small XML strings
 * through TransmitData, and replies come back in ProcessData, which picks a branch by the root
 * tag. ListDevices and RetrieveSettings are blocking round trips: each takes a monitor, sends a
 * request and waits until ProcessData fills DeviceListData or SettingsData and pulses that same
 * monitor. Most public operations do nothing while isActive is false. isActive is set from the
 * driver status reply and cleared by PipeStateChange or Stop, which also pulse the monitors so
 * blocked callers return. Insertion events fill InsertDeviceListData, which a registered
 * notification object shows or SendInsertList sends straight back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Security;
using System.Security.Permissions;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Common;

namespace Obrotro.RedirectionManager.Manager.Usb
{
    public sealed class UsbManager : RedirectionManagerBase, IUsbManager
    {
        /// <summary>
        /// Holds the device list from the latest USBDeviceList reply. ProcessData writes it under
        /// DeviceListLock, and ListDevices reads it under the same lock after waking.
        /// </summary>
        UsbDevice[] DeviceListData;
        /// <summary>
        /// Serves as both the settings store and the monitor for the RetrieveSettings handshake. It
        /// is readonly, so every waiter and pulser locks the same object.
        /// </summary>
        readonly UsbSettings SettingsData = new UsbSettings();
        /// <summary>
        /// A separate lock object for the device-list handshake, because DeviceListData is replaced
        /// by a new array on every reply and could not serve as a stable monitor.
        /// </summary>
        readonly object DeviceListLock = new object();

        /// <summary>
        /// Holds the devices from the last insertion event, or those passed to SetInsertList.
        /// SendInsertList consumes it and sets it to null. No lock guards it.
        /// </summary>
        UsbDevice[] InsertDeviceListData;

        /// <summary>
        /// Holds the registered insertion notification. While it is null, insertion lists are sent
        /// back at once by SendInsertList, with no UI.
        /// </summary>
        IUsbInsertNotification uin = null;
        
        /// <summary>
        /// Passes the session id, callbacks, channel constant, parent window and flag to the base
        /// class unchanged. The body only traces entry and exit.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public UsbManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent)
            : base(sessionUniqueId, callbacks, Constants.VC_CTXGUSB, parent, true)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
            }
        }

        /// <summary>
        /// Reads every "Item" element into deviceListData and keeps their order. If no Item is
        /// found, deviceListData becomes an empty list. Parsing stops at the first Item
        /// that ParseItem rejects, and the items accepted before it are kept. The result is always
        /// true.
        /// </summary>
        bool ParseItemList(ref XmlReader xReader, ref UsbDevice[] deviceListData)
        {
            // ReadToFollowing skips any nodes before the first Item, so a wrapping root element
            // such as USBDeviceList or USBInterfaceList is passed over.
            if (xReader.ReadToFollowing("Item"))
            {
                Queue<UsbDevice> deviceQueue = new Queue<UsbDevice>();
                do
                {
                    UsbDevice device = new UsbDevice();
                    // Each Item gets its own subtree reader, so the forward searches in ParseItem
                    // stop at the end of that Item instead of running into the next one.
                    XmlReader xrItem = xReader.ReadSubtree();
                    if (!ParseItem(ref xrItem, ref device))
                        break;
                    deviceQueue.Enqueue(device);
                }
                while (xReader.ReadToNextSibling("Item"));
                // Closes the reader the caller passed in. When that is a subtree reader, closing
                // it moves its parent reader to the end of the subtree.
                xReader.Close();
                // Copies the queue into an array in arrival order, e.g. Items A, B, C give [A, B,
                // C].
                deviceListData = new UsbDevice[deviceQueue.Count];
                for (int count = 0; count < deviceListData.Length; count++)
                {
                    deviceListData[count] = deviceQueue.Dequeue();
                }
            }
            else
            {
                // No Item yields a zero-length array rather than null, so callers can read Length
                // without a null check.
                deviceListData = new UsbDevice[0];
            }
            return true;
        }

        /// <summary>
        /// Reads one Item's fields in a fixed order. Each ReadToFollowing only moves forward, so a
        /// field placed before the previous one in the XML is not found. If any of the eleven
        /// elements from DeviceName through Release is missing, it returns false, which makes
        /// ParseItemList stop.
        /// </summary>
        bool ParseItem(ref XmlReader xReader, ref UsbDevice device)
        {
            if (xReader.ReadToFollowing("DeviceName"))
            {
                string displayName = xReader.ReadString();
                if (xReader.ReadToFollowing("DeviceID"))
                {
                    string deviceId = xReader.ReadString();
                    if (xReader.ReadToFollowing("InterfaceNumber"))
                    {
                        string interfaceNumber = xReader.ReadString();
                        if (xReader.ReadToFollowing("Connection"))
                        {
                            string connectionStatus = xReader.ReadString();
                            if (xReader.ReadToFollowing("DeviceType"))
                            {
                                string deviceType = xReader.ReadString();
                                if (xReader.ReadToFollowing("OptiEnabled"))
                                {
                                    string optiVCEnabled = xReader.ReadString();
                                    if (xReader.ReadToFollowing("RedirectionMode"))
                                    {
                                        string gUsbMode = xReader.ReadString();
                                        if (xReader.ReadToFollowing("DenyRule"))
                                        {
                                            string denyRule = xReader.ReadString();
                                            if (xReader.ReadToFollowing("VID"))
                                            {
                                                string vid = xReader.ReadString();
                                                if (xReader.ReadToFollowing("PID"))
                                                {
                                                    string pid = xReader.ReadString();
                                                    if (xReader.ReadToFollowing("Release"))
                                                    {
                                                        string release = xReader.ReadString();
                                                        if (xReader.ReadToFollowing("ParentDisplayName"))
                                                        {
                                                            string parentDisplayName = xReader.ReadString();
                                                            // Replaces the caller's device object with a fresh
                                                            // one, so only the values set below reach the list.
                                                            device = new UsbDevice();
                                                            device.DisplayName = displayName;
                                                            device.DeviceId = deviceId;
                                                            device.InterfaceNumber = interfaceNumber;
                                                            // The connection text is converted by
                                                            // UsbDevice.FromString. The flags below use exact,
                                                            // case-sensitive matches, so "Generic" or "True"
                                                            // read as false.
                                                            device.ConnectionStatus = UsbDevice.FromString(connectionStatus);
                                                            device.GenericDevice = deviceType == "generic";
                                                            device.OptiVCEnabled = optiVCEnabled == "true";
                                                            device.GUsbMode = gUsbMode == "true";
                                                            device.DenyRule = denyRule == "true";
                                                            device.VID = vid;
                                                            device.PID = pid;
                                                            // An empty ParentDisplayName is stored as null, so a
                                                            // device with no parent has null there rather than
                                                            // an empty string.
                                                            if (String.Compare(parentDisplayName, String.Empty) == 0)
                                                            {
                                                                device.ParentDisplayName = null;
                                                            }
                                                            else
                                                            {
                                                                device.ParentDisplayName = parentDisplayName;
                                                            }
                                                            device.Release = release;
                                                        }
                                                        // This search runs even when ParentDisplayName was
                                                        // not found. In that case the fields above keep the
                                                        // defaults of the object the caller passed, the
                                                        // interface list is still read, and true is
                                                        // returned.
                                                        if (xReader.ReadToFollowing("USBInterfaceList"))
                                                        {
                                                            XmlReader xrItem = xReader.ReadSubtree();
                                                            // The interface list uses the same Item layout, so
                                                            // it is parsed recursively into nested UsbDevice
                                                            // entries. If the list is absent, an empty array is
                                                            // stored instead of null.
                                                            ParseItemList(ref xrItem, ref device.DeviceInterfaceListData);
                                                        }
                                                        else
                                                        {
                                                            device.DeviceInterfaceListData = new UsbDevice[0];
                                                        }
                                                        // Closing this Item's subtree reader returns the
                                                        // parent reader to the end of the Item, ready for
                                                        // ReadToNextSibling.
                                                        xReader.Close();
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles one complete reply message. The name of the first node read chooses the branch,
        /// and each branch then reads forward from the root element.
        /// </summary>
        protected override void ProcessData(Byte[] data)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                MemoryStream ms = new MemoryStream(data);
                XmlReader reader = XmlReader.Create(ms);
                // The tag is taken from the first node read, so the root element must come first.
                // If another node, such as an XML declaration, comes first, its name selects the
                // default branch.
                if (reader.Read())
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::ProcessData : processing tag {0}"
                                                                             , (Object)reader.Name);
                    switch (reader.Name)
                    {
                        case "USBDriverStatus":
                        {
                            if (reader.Read())
                            {
                                // The second Read moves onto the text inside the element. Only the
                                // exact text "Ready" makes the manager active, e.g.
                                // <USBDriverStatus>Ready</USBDriverStatus> gives true and any
                                // other text gives false. The status-changed event is raised in
                                // both cases.
                                isActive = reader.Value == "Ready";
                                OnStatusActiveChanged();
                            }
                            break;
                        }

                        case "USBInsertionAction":
                        {
                            // Insertion events are ignored while inactive, and
                            // InsertDeviceListData keeps its previous value.
                            if (isActive)
                            {
                                if (reader.MoveToAttribute("SessionStart"))
                                {
                                    bool sessionStart = reader.Value == "true";
                                }
                                Queue<UsbDevice> deviceQueue = new Queue<UsbDevice>();
                                if (reader.ReadToFollowing("Item"))
                                {
                                    do
                                    {
                                        using (XmlReader xrItem = reader.ReadSubtree())
                                        {
                                            // An Item that lacks DeviceName, or DeviceID after it,
                                            // is skipped, and the remaining Items are still read.
                                            // Attach is not set here, so each entry keeps its
                                            // default.
                                            if (xrItem.ReadToFollowing("DeviceName"))
                                            {
                                                string displayName = xrItem.ReadString();
                                                if (xrItem.ReadToFollowing("DeviceID"))
                                                {
                                                    string deviceId = xrItem.ReadString();
                                                    UsbDevice device = new UsbDevice();
                                                    device.DisplayName = displayName;
                                                    device.DeviceId = deviceId;
                                                    deviceQueue.Enqueue(device);
                                                }
                                            }
                                            reader.ReadEndElement();
                                        }
                                    }
                                    while (reader.ReadToFollowing("Item"));
                                }
                                // The insertion list is replaced on every event, becoming an empty
                                // array when no Item qualified.
                                InsertDeviceListData = new UsbDevice[deviceQueue.Count];
                                for (int count = 0; count < InsertDeviceListData.Length; count++)
                                {
                                    InsertDeviceListData[count] = deviceQueue.Dequeue();
                                }

                                // With no qualifying devices, neither the UI callback nor any
                                // reply is triggered.
                                if (InsertDeviceListData.Length > 0)
                                {
                                    //Prepare for possible popup showup
                                    Callbacks.WaitForUIShowup.Invoke(base.SessionId);

                                    //Send notification to UI
                                    if (this.usbInsertNotification != null)
                                    {
                                        this.usbInsertNotification.ShowInsertNotification();
                                    }
                                    else
                                    {
                                        SendInsertList();
                                    }
                                }

                            }
                            break;
                        }

                        case "USBDeviceList":
                        {
                            // The lock is held while parsing so ListDevices cannot read a
                            // half-replaced field. Pulse wakes one waiter, which resumes only
                            // after Exit releases the lock.
                            Monitor.Enter(DeviceListLock);
                            try
                            {
                            XmlReader xrItem = reader.ReadSubtree();
                            ParseItemList(ref xrItem, ref DeviceListData);
                            Monitor.Pulse(DeviceListLock);
                            }
                            finally
                            {
                                Monitor.Exit(DeviceListLock);
                            }
                            break;
                        }

                        case "USBRetrieveSettings":
                        {
                            // This is the same handshake as the device list, for RetrieveSettings.
                            // The waiter resumes only after Exit.
                            Monitor.Enter(SettingsData);
                            try
                            {
                            if (reader.ReadToFollowing("NewDevices"))
                            {
                                // The ReadOnly attribute is optional. When it is absent, the flag
                                // keeps its previous value. ToLower lets "True" and "TRUE" count
                                // as true.
                                string readOnly = reader.GetAttribute("ReadOnly");
                                if (readOnly != null)
                                {
                                    SettingsData.NewDevicesReadOnly = readOnly.ToLower() == "true";
                                }
                                SettingsData.NewDevices = UsbSettings.FromString(reader.ReadString());
                            }
                            // ExistingDevices must follow NewDevices, since the reader only moves
                            // forward. Either element may be missing, which leaves that setting
                            // unchanged.
                            if (reader.ReadToFollowing("ExistingDevices"))
                            {
                                string readOnly = reader.GetAttribute("ReadOnly");
                                if (readOnly != null)
                                {
                                    SettingsData.ExistingDevicesReadOnly = readOnly.ToLower() == "true";
                                }
                                SettingsData.ExistingDevices = UsbSettings.FromString(reader.ReadString());
                            }
                            Monitor.Pulse(SettingsData);
                            }
                            finally
                            {
                                Monitor.Exit(SettingsData);
                            }
                            break;
                        }

                        case "USBDeviceAttach":
                        {
                            // This reply reports a failed attach. The user is asked whether to
                            // retry, and a Yes sends the attach again with Force set.
                            if (reader.ReadToFollowing("DeviceName"))
                            {
                                string displayName = reader.ReadString();
                                if (reader.ReadToFollowing("ErrorCode"))
                                {
                                    string error_code = reader.ReadString();
                                    if (ShowDialog(Parent, String.Format(Properties.Resources.UsbAttachFailure, displayName), String.Format(CultureInfo.CurrentUICulture, String.Format(Properties.Resources.UsbInUseWarningCaption, displayName)), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        // DeviceID must come after ErrorCode in the reply because
                                        // of forward-only reading. If it is missing, only an error
                                        // is traced and nothing is sent.
                                        if (reader.ReadToFollowing("DeviceID"))
                                        {
                                            string deviceId = reader.ReadString();
                                            TransmitData("<USBDeviceAttach><DeviceID>" + SecurityElement.Escape(deviceId) + "</DeviceID><Force>1</Force></USBDeviceAttach>");
                                        }
                                        else
                                        {
                                            TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "XMLError: Unable to read the DeviceID tag.");
                                        }
                                    }
                                }
                            }
                            break;
                        }

                        case "USBDeviceRelease":
                        {
                            // A failed release only shows an error popup with the device name and
                            // error code. There is no retry.
                            if (reader.ReadToFollowing("DeviceName"))
                            {
                                string displayName = reader.ReadString();
                                if (reader.ReadToFollowing("ErrorCode"))
                                {
                                    string error_code = reader.ReadString();
                                    ShowPopup(Parent, String.Format(CultureInfo.CurrentUICulture, Properties.Resources.UsbReleaseFailure, displayName, error_code), String.Format(CultureInfo.CurrentUICulture, Properties.Resources.UsbErrorCaption), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                }
                            }
                            break;
                        }

                        default:
                        {
                            // Traces the whole message, decoded as UTF-8, so the unexpected
                            // payload can be seen in the log.
                            TraceModule<MyTraceModuleInstaller>.TraceError(new TC(), "UsbManager::ProcessData : unknown tag {0}"
                                , (Object)Encoding.UTF8.GetString(data));
                            break;
                        }
                    }
                }
                ms.Close();
            }
        }

        #region Interface Functions to be implemented by Manager

        /// <summary>
        /// The cast requires the argument to be a UsbSettings instance. Only the sections not
        /// marked read-only are sent. For example, with NewDevicesReadOnly true and
        /// ExistingDevicesReadOnly false, only an ExistingDevices element goes out. If both are
        /// read-only, nothing is sent. The result is just isActive, not whether the driver accepted
        /// the settings.
        /// </summary>
        public bool StoreSettings(IUsbSettings settings)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                UsbSettings usbSettings = (UsbSettings)settings;
                if (isActive)
                {
                    if (!usbSettings.ExistingDevicesReadOnly || !usbSettings.NewDevicesReadOnly)
                    {
                        StringBuilder builder = new StringBuilder("<USBStoreSettings>");
                        if (!usbSettings.NewDevicesReadOnly)
                        {
                            builder.Append("<NewDevices>");
                            builder.Append(UsbSettings.ToString(usbSettings.NewDevices));
                            builder.Append("</NewDevices>");
                        }
                        if (!usbSettings.ExistingDevicesReadOnly)
                        {
                            builder.Append("<ExistingDevices>");
                            builder.Append(UsbSettings.ToString(usbSettings.ExistingDevices));
                            builder.Append("</ExistingDevices>");
                        }
                        builder.Append("</USBStoreSettings>");
                        TransmitData(builder.ToString());
                    }
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::StoreSettings : USB manager is not active");
                }
                return isActive;
            }
        }

        /// <summary>
        /// Returns a new default UsbSettings when inactive at the start or woken by deactivation.
        /// Otherwise it returns SettingsData as filled by the USBRetrieveSettings reply.
        /// </summary>
        public IUsbSettings RetrieveSettings()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                IUsbSettings outSettings = new UsbSettings();
                if (isActive)
                {
                    // The lock is taken before TransmitData, so the reply handler, which needs the
                    // same lock, cannot pulse before Wait starts. Wait releases the lock while
                    // blocked and takes it back on waking.
                    Monitor.Enter(SettingsData);
                    TransmitData("<USBRetrieveSettings></USBRetrieveSettings>");
                    Monitor.Wait(SettingsData);
                    // This second check tells a real reply from a wake-up caused by
                    // PipeStateChange or Stop, both of which clear isActive before pulsing.
                    if (isActive)
                    {
                        outSettings = SettingsData;
                        Monitor.Exit(SettingsData);
                    }
                    else
                    {
                        Monitor.Exit(SettingsData);
                        TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::RetrieveSettings : USB manager is not active");
                    }
                }
                return outSettings;
            }
        }

        /// <summary>
        /// Uses the same handshake as RetrieveSettings on DeviceListLock. Returns null when
        /// inactive at the start or after a deactivation wake-up. A null or empty reply list is
        /// returned unsorted.
        /// </summary>
        public IUsbDevice[] ListDevices()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                UsbDevice[] usbDeviceList = null;
                if (isActive)
                {
                    Monitor.Enter(DeviceListLock);
                    TransmitData("<USBDeviceList></USBDeviceList>");
                    Monitor.Wait(DeviceListLock);
                    if (isActive)
                    {
                        usbDeviceList = DeviceListData;
                        Monitor.Exit(DeviceListLock);
                        if (usbDeviceList == null || usbDeviceList.Length == 0)
                        {
                            TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::ListDevices : {0} devices");
                            return usbDeviceList;
                        }
                        else if (usbDeviceList.Length >= 2)
                        {
                            // Sorts the array in place by DisplayName, then DeviceId. For example,
                            // (Cam,2), (Cam,1), (Audio,9) become (Audio,9), (Cam,1), (Cam,2). The
                            // array sorted is the one still held in DeviceListData, and this runs
                            // after the lock was released.
                            Array.Sort<UsbDevice>(usbDeviceList, delegate (UsbDevice udd1, UsbDevice udd2) {
                                int comparison = udd1.DisplayName.CompareTo(udd2.DisplayName);
                                if (comparison == 0)
                                {
                                    comparison = udd1.DeviceId.CompareTo(udd2.DeviceId);
                                }
                                return comparison;
                            });
                        }
                    }
                    else
                    {
                        Monitor.Exit(DeviceListLock);
                        TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::ListDevices : USB manager became inactive");
                    }
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::ListDevices : USB manager is not active");
                }
                return (IUsbDevice[])usbDeviceList;
            }
        }

        /// <summary>
        /// Returns the current insertion array itself. It is null before any event and after
        /// SendInsertList has consumed it.
        /// </summary>
        public IUsbDevice[] GetInsertList()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                UsbDevice[] usbDeviceList = null;
                if (isActive)
                {
                    usbDeviceList = InsertDeviceListData;
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::GetInsertList : USB manager is not active");
                }
                return (IUsbDevice[])usbDeviceList;
            }
        }

        /// <summary>
        /// devices must not be null, since its Length is traced before the active check. Each
        /// element is cast to UsbDevice, so any other IUsbDevice implementation throws. A new array
        /// is built, so later changes to the caller's array are not seen here.
        /// </summary>
        public void SetInsertList(IUsbDevice[] devices)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Number of devices: {0}", devices.Length);

                if(isActive)
                {
                    int i = 0;
                    InsertDeviceListData = new UsbDevice[devices.Length];
                    foreach (IUsbDevice device in devices)
                    {
                        InsertDeviceListData[i++] = (UsbDevice)device;
                    }
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::SetInsertList : USB manager is not active");
                }
            }
        }

        public void AttachDevice(IUsbDevice device)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "DeviceId: {0}", ((UsbDevice)device).DeviceId);

                if (isActive)
                {
                    // SecurityElement.Escape turns XML special characters in the id into entities,
                    // e.g. a&b becomes a&amp;b, so the id cannot break the message structure.
                    TransmitData("<USBDeviceAttach><DeviceID>" + SecurityElement.Escape(((UsbDevice)device).DeviceId) + "</DeviceID></USBDeviceAttach>");
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::AttachDevice : USB manager is not active");
                }
            }
        }

        public void ReleaseDevice(IUsbDevice device)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "DeviceId: {0}", ((UsbDevice)device).DeviceId);

                if (isActive)
                {
                    TransmitData("<USBDeviceRelease><DeviceID>" + SecurityElement.Escape(((UsbDevice)device).DeviceId) + "</DeviceID></USBDeviceRelease>");
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::ReleaseDevice : USB manager is not active");
                }
            }
        }

        /// <summary>
        /// Calls ListDevices, so it blocks for a full round trip. It returns true as soon as one
        /// device reports the ThisSession connection status.
        /// </summary>
        public bool AreDevicesAttached()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                bool isAttached = false;

                if (isActive)
                {
                    UsbDevice[] usbDeviceList = (UsbDevice[])ListDevices();
                    if (usbDeviceList != null && usbDeviceList.Length != 0)
                    {
                        foreach (UsbDevice usbDevice in usbDeviceList)
                        {
                            if (usbDevice.ConnectionStatus == UsbDeviceConnectionStatus.ThisSession)
                            {
                                isAttached = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "DeviceMenu::AreDevicesAttached : No devices are attached");
                    }
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::AreDevicesAttached : USB manager is not active");
                }
                return isAttached;
            }
        }

        #endregion

        public void SetRedirectionMode(IUsbDevice device, Boolean gUsb)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "DeviceId: {0}, {1}", ((UsbDevice)device).DeviceId, gUsb ? "Generic" : "Optimized");

                if (isActive)
                {
                    // gUsb true sends <Generic>true</Generic>, false sends false. The device id is
                    // escaped as in AttachDevice.
                    TransmitData("<USBSetRedirectionMode><DeviceID>" + SecurityElement.Escape(((UsbDevice)device).DeviceId) + "</DeviceID>" + "<Generic>" + (gUsb ? "true" : "false") + "</Generic></USBSetRedirectionMode>");
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::SetRedirectionMode : USB manager is not active");
                }
            }
        }
        /// <summary>
        /// Sends the insertion decisions whether or not the manager is active. With a null or empty
        /// list, the message is just an empty USBInsertionAction element. For example, A with
        /// Attach true and B with Attach false give USBDeviceAttach for A followed by
        /// USBDeviceRelease for B, each holding a DeviceID.
        /// </summary>
        public void SendInsertList()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                StringBuilder builder = new StringBuilder("<USBInsertionAction>");
                if (InsertDeviceListData != null && InsertDeviceListData.Length != 0)
                {
                    for (int i = 0; i < InsertDeviceListData.Length; i++)
                    {
                        UsbDevice context = InsertDeviceListData[i];
                        builder.Append(context.Attach ? "<USBDeviceAttach>" : "<USBDeviceRelease>");       // open action tag
                        builder.Append("<DeviceID>");      // open Device ID tag
                        builder.Append(SecurityElement.Escape(context.DeviceId));
                        builder.Append("</DeviceID>");     // close Device ID tag
                        builder.Append(context.Attach ? "</USBDeviceAttach>" : "</USBDeviceRelease>");      // close action tag
                        // Entries are cleared as they are sent and the field is set to null, so
                        // the list is sent only once and GetInsertList returns null until the next
                        // insertion event.
                        InsertDeviceListData[i] = null;
                    }
                    InsertDeviceListData = null;
                }
                builder.Append("</USBInsertionAction>");
                TransmitData(builder.ToString());
            }
        }

        /// <summary>
        /// Acts only on a change from active to inactive. A pipe becoming active does not set
        /// isActive; that happens only through the USBDriverStatus reply.
        /// </summary>
        protected override void PipeStateChange(bool newActiveState)
        {
            if (isActive && !newActiveState)
            {
                isActive = false;
                OnStatusActiveChanged();
                // Monitor.Pulse requires the lock to be held, so each pulse sits inside Enter and
                // Exit. Pulse wakes one waiter per monitor, and that waiter sees isActive false
                // and returns without data.
                Monitor.Enter(DeviceListLock);
                Monitor.Pulse(DeviceListLock);
                Monitor.Exit(DeviceListLock);
                Monitor.Enter(SettingsData);
                Monitor.Pulse(SettingsData);
                Monitor.Exit(SettingsData);
            }
        }

        /// <summary>
        /// Marks the manager inactive, wakes any thread waiting in ListDevices or RetrieveSettings
        /// and raises both events before the base class stops the channel.
        /// </summary>
        public override void Stop()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                // isActive is cleared before pulsing so that every waiter woken by PulseAll fails
                // its recheck and returns without data.
                isActive = false;
                Monitor.Enter(DeviceListLock);
                Monitor.PulseAll(DeviceListLock);
                Monitor.Exit(DeviceListLock);
                Monitor.Enter(SettingsData);
                Monitor.PulseAll(SettingsData);
                Monitor.Exit(SettingsData);
                OnStatusActiveChanged();
                OnStopped();
                base.Stop();
            }
        }

        /// <summary>
        /// Passing null clears the registration, so later insertion events go back through
        /// SendInsertList. A non-null object is given the session id, this manager and the receiver
        /// pointer.
        /// </summary>
        public void RegisterUSBInsertNotification(IUsbInsertNotification iuin, IntPtr ptrAppReceiverInstance)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                uin = iuin;
                if (uin != null)
                {
                    uin.Initialize(base.SessionId, this, ptrAppReceiverInstance);
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "UsbManager::RegisterUSBInsertNotification : Invalid IUsbInsertNotification");
                }
            }
        }

        /// <summary>
        /// ProcessData reads this to choose between showing the insertion UI and sending the list
        /// back at once.
        /// </summary>
        public IUsbInsertNotification usbInsertNotification
        {
            get { return uin; }
        }

        /// <summary>
        /// The registered notification is disposed and released only on an explicit Dispose
        /// (disposing true). The base class is called in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(), "Disposing: {0}", disposing);

                if (disposing)
                {
                    // Dispose managed resources

                    if( uin != null){
                        uin.Dispose();
                        uin = null;
                    }
                    
                } 

                // Call base dispose
                base.Dispose(disposing);
            }
        }
    }
}
