/*
 * Talks to a USB virtual driver over a channel by sending small XML commands and parsing the XML
 * replies that arrive in ProcessData. Requests that expect an answer (ListDevices,
 * RetrieveSettings) take a lock, transmit, then wait on that lock's monitor for up to one minute;
 * ProcessData fills the shared field under the same lock and pulses it to wake the waiter. Device
 * replies are parsed by ParseItemList and ParseItem, which call each other to read nested
 * interface lists. The isActive flag, set by driver status messages, pipe state changes and Stop,
 * gates every outgoing command. GetDeviceMenuItems and AreDevicesAttached build on ListDevices, so
 * each of them performs a full driver round trip.
 */
namespace Obrotro.RedirectionManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using Obrotro.Diagnostics.Tracing;

    public sealed class UsbManager : RedirectionManagerBase
    {
        /// <summary>
        /// Latest device list from the driver. It is written by ProcessData and read by
        /// ListDevices, both while holding DeviceListLock.
        /// </summary>
        private UsbDevice[] DeviceListData;
        /// <summary>
        /// Holds the settings from the last driver reply. The same instance is also the lock and
        /// monitor for the settings request and reply handshake.
        /// </summary>
        private readonly UsbSettings SettingsData = new();
        /// <summary>
        /// Lock and monitor for the device list handshake between ListDevices and ProcessData.
        /// </summary>
        private readonly object DeviceListLock = new();

        /// <summary>
        /// Longest time ListDevices and RetrieveSettings block waiting for the driver's reply
        /// before falling back to an empty or default result.
        /// </summary>
        private static readonly TimeSpan s_responseTimeout = TimeSpan.FromMinutes(1);

        public UsbManager(uint sessionUniqueId, Win32WindowHandle parent, Controller controller) :
            base(sessionUniqueId, Constants.VC_CTXGUSB, true, controller)
        {
            // Disposing the guard when the constructor returns ends the entry/exit trace scope.
            using var traceGuard = T.EntryExit;
            this.Parent = parent;
        }

        /// <summary>
        /// Reads every sibling Item element into a UsbDevice and stores them, in document order, in
        /// a new array. If no Item is found, deviceListData is left as it was. If an Item fails to
        /// parse, reading stops and only the devices before it are kept. The method returns true in
        /// every case.
        /// </summary>
        private bool ParseItemList(ref XmlReader xReader, ref UsbDevice[] deviceListData)
        {
            if (xReader.ReadToFollowing("Item"))
            {
                var deviceList = new Queue<UsbDevice>();

                do
                {
                    var device = new UsbDevice();
                    // Each Item gets its own subtree reader, so ParseItem's forward searches
                    // cannot run past the end of that Item.
                    var xListReader = xReader.ReadSubtree();

                    if (!this.ParseItem(ref xListReader, ref device))
                    {
                        // A malformed Item ends the loop. The devices already queued are still
                        // copied into the array below.
                        break;
                    }

                    deviceList.Enqueue(device);
                }
                while (xReader.ReadToNextSibling("Item"));

                // Closing the reader lets the caller's reader, which created this one as a
                // subtree, move past the parsed element.
                xReader.Close();

                deviceListData = new UsbDevice[deviceList.Count];

                for (var i = 0; i < deviceListData.Length; i++)
                {
                    deviceListData[i] = deviceList.Dequeue();
                }
            }

            return true;
        }

        /// <summary>
        /// Searches forward for a fixed sequence of child elements, from DeviceName through
        /// Release, and returns false as soon as one of these eleven is missing. The elements must
        /// therefore appear in this order. ParentDisplayName is searched for next; if it is
        /// present, device is replaced with a fully populated object. The interface list is read
        /// after that.
        /// </summary>
        private bool ParseItem(ref XmlReader xReader, ref UsbDevice device)
        {
            if (xReader.ReadToFollowing("DeviceName"))
            {
                var deviceName = xReader.ReadString();

                if (xReader.ReadToFollowing("DeviceID"))
                {
                    var deviceId = xReader.ReadString();

                    if (xReader.ReadToFollowing("InterfaceNumber"))
                    {
                        var interfaceNumber = xReader.ReadString();

                        if (xReader.ReadToFollowing("Connection"))
                        {
                            var connection = xReader.ReadString();

                            if (xReader.ReadToFollowing("DeviceType"))
                            {
                                // Comparisons are exact and case-sensitive. For example,
                                // DeviceType "Generic" gives false.
                                var isGeneric = xReader.ReadString() == "generic";

                                if (xReader.ReadToFollowing("OptiEnabled"))
                                {
                                    var isOptimised = xReader.ReadString() == "true";

                                    if (xReader.ReadToFollowing("RedirectionMode"))
                                    {
                                        var isGenericMode = xReader.ReadString() == "true";

                                        if (xReader.ReadToFollowing("DenyRule"))
                                        {
                                            var isDenyRuleApplied = xReader.ReadString() == "true";

                                            if (xReader.ReadToFollowing("VID"))
                                            {
                                                var vid = xReader.ReadString();

                                                if (xReader.ReadToFollowing("PID"))
                                                {
                                                    var pid = xReader.ReadString();

                                                    if (xReader.ReadToFollowing("Release"))
                                                    {
                                                        var release = xReader.ReadString();

                                                        if (xReader.ReadToFollowing("ParentDisplayName"))
                                                        {
                                                            var parentDisplayName = xReader.ReadString();

                                                            device = new UsbDevice
                                                                {
                                                                    DisplayName = deviceName,
                                                                    DeviceId = deviceId,
                                                                    InterfaceNumber = interfaceNumber,
                                                                    ConnectionStatus = UsbDevice.FromString(connection),
                                                                    GenericDevice = isGeneric,
                                                                    OptiVCEnabled = isOptimised,
                                                                    GUsbMode = isGenericMode,
                                                                    DenyRule = isDenyRuleApplied,
                                                                    VID = vid,
                                                                    PID = pid,
                                                                };

                                                            // An empty ParentDisplayName element is stored as
                                                            // null rather than as an empty string.
                                                            if (string.IsNullOrEmpty(parentDisplayName))
                                                            {
                                                                device.ParentDisplayName = null;
                                                            }
                                                            else
                                                            {
                                                                device.ParentDisplayName = parentDisplayName;
                                                            }

                                                            device.Release = release;
                                                        }

                                                        // Interfaces are nested Item elements. ParseItemList
                                                        // is called on them recursively and fills the
                                                        // device's own interface array.
                                                        if (xReader.ReadToFollowing("USBInterfaceList"))
                                                        {
                                                            var xListReader = xReader.ReadSubtree();
                                                            this.ParseItemList(ref xListReader, ref device.DeviceInterfaceListData);
                                                        }
                                                        else
                                                        {
                                                            // With no USBInterfaceList element, the device gets
                                                            // an empty interface array.
                                                            device.DeviceInterfaceListData = Array.Empty<UsbDevice>();
                                                        }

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
        /// Dispatches on the name of the first node read from the UTF-8 payload. Driver status
        /// updates isActive, while list and settings replies update the shared fields and wake the
        /// thread waiting in ListDevices or RetrieveSettings.
        /// </summary>
        protected override void ProcessData(byte[] data)
        {
            using var traceGuard = T.EntryExit;
            using var ms = new MemoryStream(data);
            using var sr = new StreamReader(ms, Encoding.UTF8);
            using var xReader = XmlReader.Create(sr);

            if (xReader.Read())
            {
                T.Information("UsbManager::ProcessData : processing tag {0}", xReader.Name);

                switch (xReader.Name)
                {
                    case "USBDriverStatus":
                        // The second Read moves onto the element's text, so only an exact "Ready"
                        // marks the manager active. Any other text marks it inactive.
                        if (xReader.Read())
                        {
                            this.isActive = (xReader.Value == "Ready");

                            this.OnStatusActiveChanged();
                        }
                        break;

                    case "USBDeviceList":
                        // Taking the lock can succeed only while ListDevices is inside
                        // Monitor.Wait, because Wait releases the lock. A reply that arrives with
                        // no waiter still replaces DeviceListData, and its pulse does nothing.
                        lock (this.DeviceListLock)
                        {
                            try
                            {
                                var xListReader = xReader.ReadSubtree();
                                this.ParseItemList(ref xListReader, ref this.DeviceListData);
                            }
                            finally
                            {
                                // The pulse sits in finally so the waiting caller is woken even if
                                // parsing throws, rather than blocking for the full timeout.
                                Monitor.Pulse(this.DeviceListLock);
                            }
                        }
                        break;

                    case "USBRetrieveSettings":
                        lock (SettingsData)
                        {
                            try
                            {
                                // ReadToFollowing only moves forward, so NewDevices must come
                                // before ExistingDevices in the reply, or ExistingDevices will be
                                // missed.
                                if (xReader.ReadToFollowing("NewDevices"))
                                {
                                    var roAttr = xReader.GetAttribute("ReadOnly");

                                    // The read-only flag changes only when the attribute is
                                    // present. Otherwise the value from an earlier reply is kept.
                                    if (roAttr != null)
                                    {
                                        SettingsData.NewDevicesReadOnly = string.Equals(roAttr, "true", StringComparison.OrdinalIgnoreCase);
                                    }

                                    SettingsData.NewDevices = UsbSettings.FromString(xReader.ReadString());
                                }

                                if (xReader.ReadToFollowing("ExistingDevices"))
                                {
                                    var roAttr = xReader.GetAttribute("ReadOnly");

                                    if (roAttr != null)
                                    {
                                        SettingsData.ExistingDevicesReadOnly = string.Equals(roAttr, "true", StringComparison.OrdinalIgnoreCase);
                                    }

                                    SettingsData.ExistingDevices = UsbSettings.FromString(xReader.ReadString());
                                }
                            }
                            finally
                            {
                                Monitor.Pulse(SettingsData);
                            }
                        }
                        break;

                    default:
                        // The whole payload is logged, not just the tag, so an unexpected message
                        // can be inspected in the trace.
                        T.Error("UsbManager::ProcessData : unknown tag {0}", Encoding.UTF8.GetString(data));
                        break;
                }
            }
        }

        /// <summary>
        /// Sends only the sections the caller is allowed to change. For example, with
        /// NewDevicesReadOnly true and ExistingDevicesReadOnly false, the command is
        /// &lt;USBStoreSettings&gt;&lt;ExistingDevices&gt;…&lt;/ExistingDevices&gt;&lt;/USBStoreSettings&gt;.
        /// If both sections are read-only, nothing is sent. The return value reflects only
        /// isActive, so it is true even when nothing was sent.
        /// </summary>
        public bool StoreSettings(UsbSettings settings)
        {
            using var traceGuard = T.EntryExit;
            if (this.isActive)
            {
                if (!settings.ExistingDevicesReadOnly || !settings.NewDevicesReadOnly)
                {
                    var cmdString = new StringBuilder("<USBStoreSettings>");

                    if (!settings.NewDevicesReadOnly)
                    {
                        cmdString.Append("<NewDevices>");
                        cmdString.Append(UsbSettings.ToString(settings.NewDevices));
                        cmdString.Append("</NewDevices>");
                    }

                    if (!settings.ExistingDevicesReadOnly)
                    {
                        cmdString.Append("<ExistingDevices>");
                        cmdString.Append(UsbSettings.ToString(settings.ExistingDevices));
                        cmdString.Append("</ExistingDevices>");
                    }

                    cmdString.Append("</USBStoreSettings>");

                    this.TransmitData(cmdString.ToString());
                }
            }
            else
            {
                T.Information("UsbManager::StoreSettings : USB manager is not active");
            }

            return this.isActive;
        }

        /// <summary>
        /// Asks the driver for its settings and blocks until ProcessData fills SettingsData and
        /// pulses, or until the timeout. A new default UsbSettings is returned when the manager is
        /// inactive, the wait times out, or the wake came from PipeStateChange. On success the
        /// shared SettingsData instance itself is returned.
        /// </summary>
        public UsbSettings RetrieveSettings()
        {
            using var traceGuard = T.EntryExit;
            var settings = new UsbSettings();  // Default return value

            if (!this.isActive)
            {
                T.Error("USB manager is not active, returning default value.");
                return settings;
            }

            lock (SettingsData)
            {
                // The request is sent while holding the lock, so the reply cannot be processed
                // before Monitor.Wait releases the lock.
                this.TransmitData("<USBRetrieveSettings></USBRetrieveSettings>");

                if (!Monitor.Wait(SettingsData, s_responseTimeout))
                {
                    T.Error("Timed out waiting for a response from the USB virtual driver, returning default value.");
                    return settings;
                }

                // PipeStateChange also pulses this monitor, so waking up does not mean a reply
                // arrived. isActive tells the two cases apart.
                if (!this.isActive)
                {
                    T.Error("USB manager is not active after waking up from sleep, returning default value.");
                    return settings;
                }

                return SettingsData;
            }
        }

        /// <summary>
        /// Requests the device list and blocks until ProcessData stores it and pulses, or until the
        /// timeout. It returns the list sorted in place by name and then by device id, or an empty
        /// array on inactivity, timeout or an empty reply.
        /// </summary>
        public UsbDevice[] ListDevices()
        {
            using var traceGuard = T.EntryExit;

            if (!this.isActive)
            {
                T.Information("USB manager is not active.  Returning empty list.");
                return Array.Empty<UsbDevice>();
            }

            lock (DeviceListLock)
            {
                // The list is cleared before the request. A wake from PipeStateChange, or a reply
                // with no Item elements, then shows up as an empty list rather than the previous
                // one.
                DeviceListData = Array.Empty<UsbDevice>();

                T.Information("Requesting device list from the virtual driver.");
                this.TransmitData("<USBDeviceList></USBDeviceList>");

                // Wait releases DeviceListLock so ProcessData can take it, and takes it back
                // before returning.
                if (!Monitor.Wait(DeviceListLock, s_responseTimeout))
                {
                    T.Error("Timed out waiting for a device list response from the virtual driver.");
                    return Array.Empty<UsbDevice>();
                }

                var deviceArray = DeviceListData;

                if (deviceArray is null || deviceArray.Length == 0)
                {
                    T.Information("Virtual driver response contained 0 devices.");
                    return Array.Empty<UsbDevice>();
                }

                // The array is sorted in place. It is the same object held in DeviceListData, so
                // callers receive that shared array.
                Array.Sort(deviceArray,
                    (udd1, udd2) =>
                    {
                        // Sort by name, then by device id (in case of duplicated names).  This avoids an issue where
                        // multiple devices might change places between calls, leading to inconsistent UI behavior.
                        var ret = string.Compare(udd1.DisplayName, udd2.DisplayName, StringComparison.Ordinal);

                        if (ret == 0)
                        {
                            ret = string.Compare(udd1.DeviceId, udd2.DeviceId, StringComparison.Ordinal);
                        }

                        return ret;
                    });

                T.Information("Virtual driver response contained {0} devices.", deviceArray.Length);

                return deviceArray;
            }
        }

        /// <summary>
        /// Turns the device list into menu entries. Each call performs a full ListDevices round
        /// trip, so it can block for up to the response timeout.
        /// </summary>
        public List<DeviceMenuItem> GetDeviceMenuItems()
        {
            using var traceGuard = T.EntryExit;

            var itemList = new List<DeviceMenuItem>();
            var deviceList = this.ListDevices() ?? Array.Empty<UsbDevice>();

            foreach (var device in deviceList)
            {
                // Menu ids must be unsigned integers. For example, DeviceId "12" is used, while
                // "-1" or "abc" causes the device to be skipped.
                if (!uint.TryParse(device.DeviceId, out var id))
                {
                    T.Error("    Skipping device with invalid DeviceId: [Id: {0}, Name: {1}]", device.DeviceId, device.DisplayName);
                    continue;
                }

                // Reduces to: no deny rule, and the device is either generic or not optimised.
                // Such devices are checked when redirected to this session and enabled when local
                // or in this session. For example, a generic Local device appears unchecked but
                // enabled.
                if (
                        (device.DenyRule == false) &&  // generic device with no deny rule always shows in menu sub-item
                        (
                            (device.GenericDevice)
                            ||
                            (
                                (device.GenericDevice == false) &&
                                (device.OptiVCEnabled == false)
                            )
                        )
                    )
                {
                    DeviceMenuItem item = new()
                    {
                        Id = id,
                        Name = device.DisplayName,
                        IsChecked = (device.ConnectionStatus == UsbDeviceConnectionStatus.ThisSession),
                        IsEnabled = ((device.ConnectionStatus == UsbDeviceConnectionStatus.Local) ||
                            (device.ConnectionStatus == UsbDeviceConnectionStatus.ThisSession)),
                    };

                    itemList.Add(item);

                    T.Information("    Adding generic device: [Id: {0}, Name: {1}, Checked: {2}, Enabled: {3}]", item.Id, item.Name, item.IsChecked, item.IsEnabled);
                }
                else if ((device.GenericDevice == false) && (device.OptiVCEnabled == true))
                {
                    // Optimised non-generic devices are shown checked and disabled when not in
                    // generic USB mode, regardless of the deny rule. In generic mode they are
                    // shown only when redirected to this session with no deny rule. For example,
                    // GUsbMode true with status Local is skipped.
                    if ((device.GUsbMode == false) ||
                        ((device.GUsbMode == true) && (device.ConnectionStatus == UsbDeviceConnectionStatus.ThisSession)
                            && (device.DenyRule == false)))
                    {
                        DeviceMenuItem item = new()
                        {
                            Id = id,
                            Name = device.DisplayName,
                            IsChecked = true,
                            IsEnabled = false,
                        };

                        itemList.Add(item);

                        T.Information("    Adding optimized device: [Id: {0}, Name: {1}, Checked: {2}, Enabled: {3}]", item.Id, item.Name, item.IsChecked, item.IsEnabled);
                    }
                    else
                    {
                        T.Information("    Skipping device: [Id: {0}, Name: {1}, ConnectionStatus: {2}, Generic: {3}, Optimized: {4}, GUsbMode: {5}, DenyRule: {6}]",
                                        device.DeviceId, device.DisplayName, device.ConnectionStatus, device.GenericDevice,
                                        device.OptiVCEnabled, device.GUsbMode, device.DenyRule);
                    }
                }
                else
                {
                    T.Information("    Skipping device: [Id: {0}, Name: {1}, ConnectionStatus: {2}, Generic: {3}, Optimized: {4}, GUsbMode: {5}, DenyRule: {6}]",
                                    device.DeviceId, device.DisplayName, device.ConnectionStatus, device.GenericDevice,
                                    device.OptiVCEnabled, device.GUsbMode, device.DenyRule);
                }
            }

            T.Information("Found {0} devices to add to the menu list.", itemList.Count);

            return itemList;
        }

        /// <summary>
        /// Asks the driver to attach the device by id. Nothing is sent while inactive, and no reply
        /// is awaited.
        /// </summary>
        public void AttachDevice(UsbDevice device)
        {
            using var traceGuard = T.EntryExit;
            T.Information("DeviceId: {0}", device.DeviceId);

            if (this.isActive)
            {
                this.TransmitData($"<USBDeviceAttach><DeviceID>{device.DeviceId}</DeviceID></USBDeviceAttach>");
            }
            else
            {
                T.Information("UsbManager::AttachDevice : USB manager is not active");
            }
        }

        /// <summary>
        /// Asks the driver to release the device by id. Nothing is sent while inactive, and no
        /// reply is awaited.
        /// </summary>
        public void ReleaseDevice(UsbDevice device)
        {
            using var traceGuard = T.EntryExit;
            T.Information("DeviceId: {0}", device.DeviceId);

            if (this.isActive)
            {
                this.TransmitData($"<USBDeviceRelease><DeviceID>{device.DeviceId}</DeviceID></USBDeviceRelease>");
            }
            else
            {
                T.Information("UsbManager::ReleaseDevice : USB manager is not active");
            }
        }

        /// <summary>
        /// Returns true as soon as any listed device is redirected to this session. The check
        /// fetches a fresh list through ListDevices, so it can block for up to the response
        /// timeout.
        /// </summary>
        public bool AreDevicesAttached()
        {
            using var traceGuard = T.EntryExit;
            if (!this.isActive)
            {
                T.Information("USB manager is not active.  Returning false.");
                return false;
            }

            var deviceList = this.ListDevices() ?? Array.Empty<UsbDevice>();

            if (deviceList is null || deviceList.Length == 0)
            {
                T.Information("No devices were listed.  Returning false.");
                return false;
            }

            var devicesAttached = false;

            foreach (var device in deviceList)
            {
                // Ignore local (non-attached) devices.
                if (device.ConnectionStatus == UsbDeviceConnectionStatus.ThisSession)
                {
                    devicesAttached = true;
                    break;
                }
            }

            return devicesAttached;
        }

        /// <summary>
        /// Sends the redirection mode for one device: Generic true selects generic mode and false
        /// selects optimised mode. Nothing is sent while inactive.
        /// </summary>
        public void SetRedirectionMode(UsbDevice device, bool gUsb)
        {
            using var traceGuard = T.EntryExit;
            T.Information("DeviceId: {0}, {1}", device.DeviceId, gUsb ? "Generic" : "Optimized");

            if (this.isActive)
            {
                this.TransmitData($"<USBSetRedirectionMode><DeviceID>{device.DeviceId}</DeviceID><Generic>{ (gUsb ? "true" : "false")}</Generic></USBSetRedirectionMode>");
            }
            else
            {
                T.Information("UsbManager::SetRedirectionMode : USB manager is not active");
            }
        }

        /// <summary>
        /// Acts only on an active-to-inactive transition. After lowering isActive and raising the
        /// status event, it pulses both monitors so a ListDevices or RetrieveSettings call blocked
        /// in Wait returns early instead of waiting out the full timeout.
        /// </summary>
        protected override void PipeStateChange(bool newActiveState)
        {
            if ((this.isActive == true) && (newActiveState == false))
            {
                this.isActive = false;

                this.OnStatusActiveChanged();

                // Unblock any threads waiting for device lists or device settings before returning.
                lock (DeviceListLock)
                {
                    // Pulse must be called while holding the lock, so each monitor is locked
                    // briefly just to signal it.
                    Monitor.Pulse(DeviceListLock);
                }

                lock (SettingsData)
                {
                    Monitor.Pulse(SettingsData);
                }
            }
        }

        /// <summary>
        /// Marks the manager inactive and raises the status and stopped events before the base
        /// class stops. Unlike PipeStateChange, it does not pulse the waiting monitors.
        /// </summary>
        public override void Stop()
        {
            using var traceGuard = T.EntryExit;
            this.isActive = false;
            this.OnStatusActiveChanged();
            this.OnStopped();

            base.Stop();
        }

        /// <summary>
        /// Window handle supplied to the constructor. It can only be set from inside this class.
        /// </summary>
        public Win32WindowHandle Parent { get; private set; }
    }
}
