/*
 * Bridges a USB redirection channel and its callers by exchanging small XML messages. Public
 * methods build request strings and hand them to TransmitData, while ProcessData reads each
 * incoming payload by its root element name and updates shared state. Device lists and settings
 * are requested synchronously: the caller holds a monitor, transmits, and waits until ProcessData,
 * PipeStateChange or Stop pulses that monitor. The isActive flag is set from driver status
 * messages and cleared on pipe loss or Stop. It gates most requests and tells woken waiters
 * whether a reply arrived. Insertion events are held in InsertDeviceListData until SendInsertList
 * answers them.
 */
namespace Obrotro.RedirectionManager.Manager.Usb {
	using System;
	using System.IO;
	using System.Xml;
	using System.Text;
	using System.Threading;
	using System.Collections.Generic;
	using Obrotro.RedirectionManager.Properties;
	using Obrotro.RedirectionManager.COM;
	using Obrotro.RedirectionManager.Manager.Common;
	using System.Windows.Forms;
	using System.Globalization;
	using Obrotro.Diagnostics.Tracing;

	/// <summary>
	/// UsbManager : implements the IUsbManager
	/// it does the protocol dependant(xml) wrappers of the exposed API
	/// and implements the default callbacks supported by the base class
	/// </summary>
	public sealed class UsbManager : RedirectionManagerBase, IUsbManager {
		/// <summary>
		/// Holds the settings from the latest USBRetrieveSettings reply. It is also the monitor
		/// object that RetrieveSettings waits on and that ProcessData, PipeStateChange and Stop
		/// pulse.
		/// </summary>
		private readonly UsbSettings SettingsData = new UsbSettings();
		/// <summary>
		/// Monitor object pairing ListDevices with the USBDeviceList reply; DeviceListData is
		/// written, and first read, while it is held.
		/// </summary>
		private readonly Object DeviceListLock = new Object();
		/// <summary>
		/// Registered insert-notification handler; while it is null, insertion lists are answered
		/// at once by SendInsertList.
		/// </summary>
		private IUsbInsertNotification uin;
		/// <summary>
		/// Last parsed device list. A reply with no Item elements leaves the previous array in
		/// place, because ParseItemList assigns only when it finds one.
		/// </summary>
		private UsbDevice[] DeviceListData;
		/// <summary>
		/// Pending insertion list: filled from a USBInsertionAction message or by SetInsertList,
		/// and set to null by SendInsertList.
		/// </summary>
		private UsbDevice[] InsertDeviceListData;

		public UsbManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent) : base(sessionUniqueId, callbacks, Constants.VC_CTXGUSB, parent, true) { using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) { } }

		/// <summary>
		/// Collects every Item element reachable from xReader into a new array in document order,
		/// each parsed by ParseItem. Parsing stops at the first Item that ParseItem rejects,
		/// keeping the devices before it. Closing xReader, a subtree reader at both call sites,
		/// returns its parent to the end of the subtree. If no Item exists, deviceListData is left
		/// untouched. The result is true in every path.
		/// </summary>
		private bool ParseItemList(ref XmlReader xReader, ref UsbDevice[] deviceListData) {
            if (xReader.ReadToFollowing("Item")) {
                Queue<UsbDevice> deviceList = new Queue<UsbDevice>();
                do {
                    UsbDevice device = new UsbDevice();
                    // Each Item gets its own subtree reader so ParseItem's forward searches cannot
                    // run past this Item into the next one. ParseItem closes it on success, which
                    // leaves xReader on the Item's end tag for ReadToNextSibling.
                    XmlReader reader = xReader.ReadSubtree();
                    if (!ParseItem(ref reader, ref device)) {
                        break;
                    }
                    deviceList.Enqueue(device);
                } while (xReader.ReadToNextSibling("Item"));
                xReader.Close();
                // Queue order equals document order, so the array keeps the order in which the
                // items arrived.
                deviceListData = new UsbDevice[deviceList.Count];
                for (int idx = 0; idx < deviceListData.Length; idx++) {
                    deviceListData[idx] = deviceList.Dequeue();
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one Item's fields with forward-only ReadToFollowing calls, so they must appear in
        /// exactly this order: DeviceName, DeviceID, InterfaceNumber, Connection, DeviceType,
        /// OptiEnabled, RedirectionMode, DenyRule, VID, PID, Release, ParentDisplayName. A missing
        /// or misplaced one makes it return false. On success device is replaced with a freshly
        /// built UsbDevice.
        /// </summary>
        private bool ParseItem(ref XmlReader xReader, ref UsbDevice device) {
            if (xReader.ReadToFollowing("DeviceName")) {
                string DisplayName = xReader.ReadString();
                if (xReader.ReadToFollowing("DeviceID")) {
                    string DeviceId = xReader.ReadString();
                    if (xReader.ReadToFollowing("InterfaceNumber")) {
                        string InterfaceNumber = xReader.ReadString();
                        if (xReader.ReadToFollowing("Connection")) {
                            string Connection = xReader.ReadString();
                            if (xReader.ReadToFollowing("DeviceType")) {
                                string DeviceType = xReader.ReadString();
                                if (xReader.ReadToFollowing("OptiEnabled")) {
                                    string OptiEnabled = xReader.ReadString();
                                    if (xReader.ReadToFollowing("RedirectionMode")) {
                                        string RedirectionMode = xReader.ReadString();
                                        if (xReader.ReadToFollowing("DenyRule")) {
                                            string DenyRule = xReader.ReadString();
                                            if (xReader.ReadToFollowing("VID")) {
                                                string VID = xReader.ReadString();
                                                if (xReader.ReadToFollowing("PID")) {
                                                    string PID = xReader.ReadString();
                                                    if (xReader.ReadToFollowing("Release")) {
                                                        string Release = xReader.ReadString();
                                                        if (xReader.ReadToFollowing("ParentDisplayName")) {
                                                            string ParentDisplayName = xReader.ReadString();
                                                            device = new UsbDevice();
                                                            device.DisplayName = DisplayName;
                                                            device.DeviceId = DeviceId;
                                                            device.InterfaceNumber = InterfaceNumber;
                                                            device.ConnectionStatus = UsbDevice.FromString(Connection);
                                                            // Flags are exact, case-sensitive matches.
                                                            // DeviceType "generic" gives GenericDevice true, and
                                                            // only the lowercase string "true" sets the other
                                                            // three, so "True" or "1" yields false.
                                                            device.GenericDevice = (DeviceType == "generic" ? true : false);
                                                            device.OptiVCEnabled = (OptiEnabled == "true" ? true : false);
                                                            device.GUsbMode = (RedirectionMode == "true" ? true : false);
                                                            device.DenyRule = (DenyRule == "true" ? true : false);
                                                            device.VID = VID;
                                                            device.PID = PID;
                                                            // An empty ParentDisplayName element is stored as
                                                            // null.
                                                            if (String.Compare(ParentDisplayName,"") == 0) {
                                                                device.ParentDisplayName = null;
                                                            } else {
                                                                device.ParentDisplayName = ParentDisplayName;
                                                            }
                                                            device.Release = Release;
                                                          
                                                        } else {
                                                            return false;
                                                        }
														// An optional USBInterfaceList after
														// ParentDisplayName holds nested Item elements,
														// which ParseItemList parses recursively into the
														// device's interface list; without it the list is an
														// empty array.
														if(xReader.ReadToFollowing("USBInterfaceList")) {
														    XmlReader reader = xReader.ReadSubtree();
                                                            ParseItemList(ref reader, ref device.DeviceInterfaceListData);

														} else {
														    device.DeviceInterfaceListData = new UsbDevice[0];
														}
                                                        // Closing this per-Item subtree reader moves the
                                                        // caller's reader to the Item's end tag.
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
		/// Dispatches on the name of the first node read, so a payload must begin directly with its
		/// root element; anything else reaches the default branch and is only traced.
		/// </summary>
		protected override void ProcessData(byte[] data) {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
		MemoryStream MS = new MemoryStream(data);
            XmlReader xReader = XmlReader.Create(MS);
            if (xReader.Read()) {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::ProcessData : processing tag {0}", xReader.Name);
                switch (xReader.Name) {
					case "USBDriverStatus":
                        // This Read steps onto the element's text; only the exact text "Ready"
                        // marks the channel active. OnStatusActiveChanged is raised for every
                        // status message, even when the value is unchanged.
                        if(xReader.Read())
                        {
                        isActive = (xReader.Value == "Ready");
                        OnStatusActiveChanged();
                        }
						break;
					case "USBInsertionAction":
						// Insertion messages are ignored while inactive.
						if (isActive) {
                        xReader.MoveToAttribute("SessionStart");
						{
                            Queue<UsbDevice> deviceList = new Queue<UsbDevice>();
                            // Only DeviceName and DeviceID are read from each Item. An Item
                            // lacking either, in that order, is skipped, so the new list may be
                            // shorter than the number of Item elements.
                            if (xReader.ReadToFollowing("Item")) {
                                do {
                                    XmlReader reader = xReader.ReadSubtree();
                                    try {
                                        if (reader.ReadToFollowing("DeviceName")) {
                                            string DisplayName = reader.ReadString();
                                            if (reader.ReadToFollowing("DeviceID")) {
                                                string DeviceId = reader.ReadString();
                                                UsbDevice device = new UsbDevice();
                                                device.DisplayName = DisplayName;
                                                device.DeviceId = DeviceId;
                                                deviceList.Enqueue(device);
                                            }
                                        }
                                        xReader.ReadEndElement();
                                    } finally {
                                        reader.Dispose();
                                    }
                                } while (xReader.ReadToFollowing("Item"));
                            }
                            // The previous pending list is replaced even when this message had no
                            // usable items.
                            InsertDeviceListData = new UsbDevice[deviceList.Count];
                            for (int i = 0; i < InsertDeviceListData.Length; i++) {
                                InsertDeviceListData[i] = deviceList.Dequeue();
                            }
                        }
                        // With devices pending, a registered handler is asked to show its
                        // notification. Without one, SendInsertList replies at once, using each
                        // device's Attach flag as it stands. An empty list sends no reply at all.
                        if (InsertDeviceListData.Length > 0) {
                            Callbacks.WaitForUIShowup(SessionId);
                            if (usbInsertNotification != null) {
                                usbInsertNotification.ShowInsertNotification();
                            } else {
                                SendInsertList();
                            }
                        }
						}
						break;
					case "USBDeviceList":
						// Parsing happens while DeviceListLock is held, and the Pulse wakes one
						// ListDevices caller blocked in Monitor.Wait; that caller can only resume
						// after Exit releases the lock.
						Monitor.Enter(DeviceListLock);
						{
                            XmlReader reader = xReader.ReadSubtree();
                            ParseItemList(ref reader, ref DeviceListData);
                            Monitor.Pulse(DeviceListLock);
                        }
                        Monitor.Exit(DeviceListLock);
                        break;
                    case "USBRetrieveSettings":
						// The two sections are read forward-only, so NewDevices must come before
						// ExistingDevices. A missing ReadOnly attribute keeps the previous flag,
						// and its value is compared case-insensitively, so "TRUE" also counts. The
						// Pulse wakes a RetrieveSettings caller.
						Monitor.Enter(SettingsData);
						if (xReader.ReadToFollowing("NewDevices")) {
							string tmp = xReader.GetAttribute("ReadOnly");
							if (tmp != null) {
								SettingsData.NewDevicesReadOnly = (tmp.ToLower() == "true");
							}
							SettingsData.NewDevices = UsbSettings.FromString(xReader.ReadString());
						}
						if (xReader.ReadToFollowing("ExistingDevices")) {
							string tmp = xReader.GetAttribute("ReadOnly");
							if (tmp != null) {
								SettingsData.ExistingDevicesReadOnly = (tmp.ToLower() == "true");
							}
							SettingsData.ExistingDevices = UsbSettings.FromString(xReader.ReadString());
						}
						Monitor.Pulse(SettingsData);
						Monitor.Exit(SettingsData);
						break;
					// An incoming USBDeviceAttach that carries an ErrorCode is treated as a failed
					// attach, and a Yes/No dialog is shown. On Yes, the DeviceID, which must
					// follow ErrorCode in the message, is resent with Force set to 1. The error
					// code value itself is discarded.
					case "USBDeviceAttach":
						if (xReader.ReadToFollowing("DeviceName")) {
							string DeviceName = xReader.ReadString();
							if (xReader.ReadToFollowing("ErrorCode")) {
								xReader.ReadString();
								if (ShowDialog(Parent, String.Format(Resources.UsbAttachFailure, DeviceName), String.Format(CultureInfo.CurrentUICulture, String.Format(Resources.UsbInUseWarningCaption, DeviceName)), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes) {
									if (xReader.ReadToFollowing("DeviceID")) {
										string DeviceId = xReader.ReadString();
										TransmitData("<USBDeviceAttach><DeviceID>" + DeviceId + "</DeviceID><Force>1</Force></USBDeviceAttach>");
									} else {
										TraceModule<MyTraceModuleInstaller>.TraceError("XMLError: Unable to read the DeviceID tag.");
									}
								}
							}
						}
						break;
					// A release reply with an ErrorCode is shown as an error popup containing the
					// device name and that code; nothing is resent.
					case "USBDeviceRelease":
						if (xReader.ReadToFollowing("DeviceName")) {
							string DeviceName = xReader.ReadString();
							if (xReader.ReadToFollowing("ErrorCode")) {
								string ErrorCode = xReader.ReadString();
								ShowPopup(Parent, String.Format(CultureInfo.CurrentUICulture, Resources.UsbReleaseFailure, DeviceName, ErrorCode), String.Format(CultureInfo.CurrentUICulture, Resources.UsbErrorCaption), MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
						break;
					default:
						// The whole payload, decoded as UTF-8, is traced to show the unrecognized
						// message.
						TraceModule<MyTraceModuleInstaller>.TraceError("UsbManager::ProcessData : unknown tag {0}", Encoding.UTF8.GetString(data));
						break;
                }
            }
            MS.Close();
        }
		}

		#region IUsbManager
		/// <summary>
		/// Sends only the sections not marked read-only. For example, NewDevicesReadOnly true and
		/// ExistingDevicesReadOnly false sends only the ExistingDevices section inside
		/// USBStoreSettings; with both read-only nothing is sent. The return value is isActive, so
		/// it is true in that case too. The cast requires a UsbSettings instance.
		/// </summary>
		public bool StoreSettings(IUsbSettings settings) {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            UsbSettings newSettings = (UsbSettings)settings;
            if (isActive) {
                if (!newSettings.ExistingDevicesReadOnly || !newSettings.NewDevicesReadOnly) {
                    StringBuilder toBeStored = new StringBuilder("<USBStoreSettings>");
                    if (!newSettings.NewDevicesReadOnly) {
                        toBeStored.Append("<NewDevices>");
                        toBeStored.Append(UsbSettings.ToString(newSettings.NewDevices));
                        toBeStored.Append("</NewDevices>");
                    }
                    if (!newSettings.ExistingDevicesReadOnly) {
                        toBeStored.Append("<ExistingDevices>");
                        toBeStored.Append(UsbSettings.ToString(newSettings.ExistingDevices));
                        toBeStored.Append("</ExistingDevices>");
                    }
                    toBeStored.Append("</USBStoreSettings>");
                    TransmitData(toBeStored.ToString());
                }
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::StoreSettings : USB manager is not active");
            }
            return isActive;
        }
		}

		/// <summary>
		/// Round trip for the settings. The request is transmitted while the SettingsData monitor
		/// is held, so the USBRetrieveSettings handler, which needs the same monitor, cannot pulse
		/// before Wait has released it. Wait has no timeout and returns on the reply's Pulse or on
		/// the Pulse from PipeStateChange or Stop.
		/// </summary>
		public IUsbSettings RetrieveSettings() {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            IUsbSettings settingsData = new UsbSettings();
            if (isActive) {
                Monitor.Enter(SettingsData);
                TransmitData("<USBRetrieveSettings></USBRetrieveSettings>");
                Monitor.Wait(SettingsData);
                // Rechecking isActive tells a real reply from a shutdown wakeup; on shutdown the
                // fresh default settings built above are returned.
                if (isActive) {
                    // The shared SettingsData instance itself is returned, so later
                    // USBRetrieveSettings replies change the object the caller holds.
                    settingsData = SettingsData;
                    Monitor.Exit(SettingsData);
                } else {
                    Monitor.Exit(SettingsData);
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::RetrieveSettings : USB manager is not active");
                }
            }
            return settingsData;
        }
		}
		/// <summary>
		/// Uses the same request-and-wait handshake as RetrieveSettings, on DeviceListLock with the
		/// USBDeviceList reply. Returns null when inactive or when woken by shutdown, and returns
		/// the array as received when it is null or empty.
		/// </summary>
		public IUsbDevice[] ListDevices() {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            UsbDevice[] retValue = null;
            if (isActive) {
                Monitor.Enter(DeviceListLock);
                TransmitData("<USBDeviceList></USBDeviceList>");
                Monitor.Wait(DeviceListLock);
                if (isActive) {
                    retValue = DeviceListData;
                    Monitor.Exit(DeviceListLock);
                    if (retValue != null && retValue.Length > 0) {
                        if (retValue.Length >= 2) {
                            // Sorts the shared DeviceListData array in place by DisplayName, then
                            // DeviceId, using string CompareTo. For example, ("Mouse","2"),
                            // ("Keyboard","9"), ("Mouse","1") becomes Keyboard/9, Mouse/1,
                            // Mouse/2.
                            Array.Sort<UsbDevice>(retValue, delegate (UsbDevice udd1, UsbDevice udd2) {
                                int retv = udd1.DisplayName.CompareTo(udd2.DisplayName);
                                return retv == 0 ? udd1.DeviceId.CompareTo(udd2.DeviceId) : retv;
                            });
                        }
                    } else {
                        TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::ListDevices : {0} devices");
                        return retValue;
                    }
                } else {
                    Monitor.Exit(DeviceListLock);
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::ListDevices : USB manager became inactive");
                }
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::ListDevices : USB manager is not active");
            }
            return retValue;
        }
		}
		/// <summary>
		/// Returns the pending insertion array itself; it is null before any insertion message and
		/// after SendInsertList has consumed it.
		/// </summary>
		public IUsbDevice[] GetInsertList() {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
    	    UsbDevice[] retValue = null;
            if (isActive) {
                retValue = InsertDeviceListData;
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::GetInsertList : USB manager is not active");
            }
            return retValue;
        }
		}
		public void SetInsertList(IUsbDevice[] devices) {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            // devices.Length is read before the activity check, so devices must not be null. The
            // pending list is replaced by a new array of the same elements, each of which must be
            // a UsbDevice; the Attach flags they carry decide what SendInsertList sends.
            TraceModule<MyTraceModuleInstaller>.TraceInformation("Number of devices: {0}", devices.Length);
            if (isActive) {
                int idx = 0;
                InsertDeviceListData = new UsbDevice[devices.Length];
                foreach (IUsbDevice usbDev in devices) {
                    InsertDeviceListData[idx++] = (UsbDevice)usbDev;
                }
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::SetInsertList : USB manager is not active");
            }
        }
		}
		/// <summary>
		/// Requests redirection of the device by its DeviceId. A failure comes back as a
		/// USBDeviceAttach message with an ErrorCode, which ProcessData handles with a forced-retry
		/// dialog.
		/// </summary>
		public void AttachDevice(IUsbDevice device) {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            TraceModule<MyTraceModuleInstaller>.TraceInformation("DeviceId: {0}", ((UsbDevice)device).DeviceId);
            if (isActive) {
                TransmitData("<USBDeviceAttach><DeviceID>" + ((UsbDevice)device).DeviceId + "</DeviceID></USBDeviceAttach>");
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::AttachDevice : USB manager is not active");
            }
        }
		}
		/// <summary>
		/// Requests release of the device by its DeviceId. A failure comes back as USBDeviceRelease
		/// with an ErrorCode and is shown as a popup.
		/// </summary>
		public void ReleaseDevice(IUsbDevice device) {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            TraceModule<MyTraceModuleInstaller>.TraceInformation("DeviceId: {0}", ((UsbDevice)device).DeviceId);
            if (isActive) {
                TransmitData("<USBDeviceRelease><DeviceID>" + ((UsbDevice)device).DeviceId + "</DeviceID></USBDeviceRelease>");
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::ReleaseDevice : USB manager is not active");
            }
        }
		}

		/// <summary>
		/// checks if the devices are attached
		/// </summary>
		/// <returns>true if devices are attached</returns>
		public bool AreDevicesAttached() {
        // Performs a full ListDevices round trip, so it blocks until the list reply or a shutdown
        // wakeup. It then reports true as soon as one device has ConnectionStatus ThisSession.
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            bool ret = false;
            if (isActive) {
                UsbDevice[] devices = (UsbDevice[])ListDevices();
                if (devices != null && devices.Length > 0) {
                    foreach (UsbDevice device in devices) {
                        if (device.ConnectionStatus == UsbDeviceConnectionStatus.ThisSession) {
                            ret = true;
                            break;
                        }
                    }
                } else {
                    // No Attached Devices in VM
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("DeviceMenu::AreDevicesAttached : No devices are attached");
                }
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::AreDevicesAttached : USB manager is not active");
            }
            return ret;
        }
		}

		public void SetRedirectionMode(IUsbDevice device, bool gUsb) {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            // gUsb true sends Generic "true"; false sends "false".
            TraceModule<MyTraceModuleInstaller>.TraceInformation("DeviceId: {0}, {1}", ((UsbDevice)device).DeviceId, gUsb ? "Generic" : "Optimized");
            if (isActive) {
                TransmitData("<USBSetRedirectionMode><DeviceID>" + ((UsbDevice)device).DeviceId + "</DeviceID><Generic>" + (gUsb ? "true" : "false") + "</Generic></USBSetRedirectionMode>");
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::SetRedirectionMode : USB manager is not active");
            }
        }
		}

        /// <summary>
        /// Answers a pending insertion with one attach or release element per device, chosen by its
        /// Attach flag. Devices A (Attach true) and B (false) give a USBInsertionAction holding a
        /// USBDeviceAttach for A followed by a USBDeviceRelease for B. The entries and the field
        /// are then set to null, so the list is sent once. This is not gated on isActive, and a
        /// null or empty list still sends an empty USBInsertionAction.
        /// </summary>
        public void SendInsertList() {
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            StringBuilder toBeSent = new StringBuilder("<USBInsertionAction>");
            if (InsertDeviceListData != null) {
                if (InsertDeviceListData.Length > 0) {
                    for (int i = 0; i < InsertDeviceListData.Length; i++) {
                        UsbDevice device = InsertDeviceListData[i];
                        toBeSent.Append((device.Attach ? "<USBDeviceAttach>" : "<USBDeviceRelease>"));
                        toBeSent.Append("<DeviceID>");
                        toBeSent.Append(device.DeviceId);
                        toBeSent.Append("</DeviceID>");
                        toBeSent.Append((device.Attach ? "</USBDeviceAttach>" : "</USBDeviceRelease>"));
                        InsertDeviceListData[i] = null;
                    }
                    InsertDeviceListData = null;
                }
            }
            toBeSent.Append("</USBInsertionAction>");
            TransmitData(toBeSent.ToString());
        }
        }
        #endregion

        /// <summary>
        /// Acts only on an active-to-inactive change. isActive is cleared before pulsing so that a
        /// woken ListDevices or RetrieveSettings caller sees it and returns without data. Pulse
        /// wakes one waiter per monitor. Reactivation comes only from a USBDriverStatus "Ready"
        /// message.
        /// </summary>
        protected override void PipeStateChange(bool newActiveState) {
			if (isActive && !newActiveState) {
				isActive = false;
				OnStatusActiveChanged();
				Monitor.Enter(DeviceListLock);
				Monitor.Pulse(DeviceListLock);
				Monitor.Exit(DeviceListLock);
				Monitor.Enter(SettingsData);
				Monitor.Pulse(SettingsData);
				Monitor.Exit(SettingsData);
			}
		}

		public override void Stop() {
        // Unlike PipeStateChange, this runs unconditionally and uses PulseAll. Every blocked
        // ListDevices or RetrieveSettings caller wakes, sees isActive false and returns; only then
        // are the events raised and the base stopped.
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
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

		public void RegisterUSBInsertNotification(IUsbInsertNotification iuin, nint ptrAppReceiverInstance) {
        // Replaces the registered handler and initializes it with the session id, this manager and
        // the pointer. Passing null clears it, so later insertions are answered directly by
        // SendInsertList.
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            uin = iuin;
            if (uin != null) {
                uin.Initialize(SessionId, this, ptrAppReceiverInstance);
            } else {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("UsbManager::RegisterUSBInsertNotification : Invalid IUsbInsertNotification");
            }
        }
		}

		/// <summary>
		/// Read by ProcessData to choose between showing a notification and replying at once.
		/// </summary>
		public IUsbInsertNotification usbInsertNotification {
			get {
				return uin;
			}
		}
		protected override void Dispose(bool disposing) {
        // On explicit disposal, the registered handler is disposed and cleared before the base
        // cleanup runs.
        using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) {
            TraceModule<MyTraceModuleInstaller>.TraceInformation("Disposing: {0}", disposing);
            if (disposing) {
                if (uin != null) {
                    uin.Dispose();
                    uin = null;
                }
            }
            base.Dispose(disposing);
        }
		}
	}
}
