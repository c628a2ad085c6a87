/*
 * Exposes USB redirection for one session as four settings: a JSON list of devices, a per-device
 * attach or release request, and two connect-automatically flags. Every method fetches the USB
 * manager registered for _ccmSessionId from the shared _controller and returns a SettingResponse.
 * On any Failure branch, Data is null and the message is traced as an error. The list getter turns
 * each manager device into a UsbDevice record through four static helpers, which derive its
 * connection state, redirect flag, allowance and disable reason from the same device fields. After
 * an attach or release, a background task asks the host callbacks to refresh the list.
 */
using Obrotro.CCM.ClientLibrary;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager;
using Obrotro.Settings.Common.Models.Constants;
using Obrotro.Settings.Common.Models.Enums;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Library;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obrotro.Settings.InSessionSettingsProvider
{
    public sealed partial class InSessionSettingsProvider
    {
        /// <summary>
        /// Builds the device list setting. Any exception from the manager or the serializer is
        /// caught below and becomes a Failure response with no data.
        /// </summary>
        private SettingResponse GetUsbDevicesList()
        {
            var roSetting = new SettingResponse();
            var contextKey = SettingKeys.UsbDevicesList;
            try
            {
                // The manager is looked up on every call rather than cached. A null _controller
                // and a manager of another type both give null here and stop with Failure.
                var usbManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerUSB) as UsbManager;
                if (usbManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "USB manager is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                // A fresh snapshot is taken on each call, so the JSON reflects the devices at this
                // moment. An empty snapshot still succeeds and serializes as an empty JSON array.
                var deviceList = usbManager.ListDevices();
                var deviceItems = new List<UsbDevice>();
                foreach (var device in deviceList)
                {
                    // The four helpers run for every device in this order. GetConnectionStatus
                    // also writes one trace line per device, so a long list produces that many
                    // trace lines.
                    deviceItems.Add(new UsbDevice
                    {
                        deviceId = device.DeviceId,
                        deviceName = device.DisplayName,
                        parentName = device.ParentDisplayName,
                        vendorId = device.VID,
                        productId = device.PID,
                        currentConnections = GetConnectionStatus(device),
                        redirectToSession = GetRedirectToSession(device),
                        IsRedirectionAllowed = GetIsRedirectionAllowed(device),
                        disableReason = GetDisableReason(device)
                    });
                }
                // The setting value is the JSON text rather than the list object, so callers
                // receive a plain string that they must parse themselves.
                var serializedItems = JsonConvert.SerializeObject(deviceItems);
                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully retrieved devices list: {serializedItems}";
                roSetting.Data = new SettingData
                {
                    SettingKey = contextKey,
                    SettingValue = serializedItems,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error retrieving setting '{contextKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }
            return roSetting;
        }

        /// <summary>
        /// Applies one attach or release request. The checks run in this order: manager present,
        /// value is a string, the string parses into UsbDeviceRedirectSet, deviceId is non-empty,
        /// and the ID matches a device currently listed. The first check that fails returns Failure
        /// with null Data.
        /// </summary>
        private SettingResponse SetUsbDeviceRedirect(object? value)
        {
            var roSetting = new SettingResponse();
            var contextKey = SettingKeys.UsbDeviceRedirect;

            try
            {
                var usbManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerUSB) as UsbManager;
                if (usbManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "USB manager is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                // Only a string is accepted, so an object the caller has already parsed is
                // rejected as an invalid type.
                if (value is not string serializedItem)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Invalid value type for setting '{contextKey}'.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                // Malformed JSON throws and is reported by the catch below, while JSON that
                // evaluates to null is caught by the next check. For example, an object with
                // deviceId X and redirectToSession true requests an attach of device X.
                var uds = JsonConvert.DeserializeObject<UsbDeviceRedirectSet>(serializedItem);
                if (uds == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Failed to deserialize value for setting '{contextKey}'.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                if (string.IsNullOrEmpty(uds.deviceId))
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Device ID is null or empty in the value for setting '{contextKey}'.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                // Attach or release 
                var deviceList = usbManager.ListDevices();
                // The ID is compared with ordinal string equality, so an ID that differs only in
                // letter case is reported as not found. A new listing is taken here, so a device
                // removed since the last list request fails with the not-found message.
                var device = Array.Find(deviceList, d => d.DeviceId == uds.deviceId);
                if (device == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Device with ID='{uds.deviceId}' was not found by the device manager.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                // true attaches the device to this session and false releases it. The success
                // message below only says the action was initiated, and the delayed refresh that
                // follows gives the device time to change state.
                if (uds.redirectToSession)
                {
                    usbManager.AttachDevice(device);
                }
                else
                {
                    usbManager.ReleaseDevice(device);
                }

                // Trigger a refresh of the devices setting after a short delay to give a chance to the device to actually be attached and reflecting that so in the UI
                if (_callbacks != null)
                {
                    // The task is discarded, so this method returns its response at once and any
                    // exception inside the task never reaches the caller.
                    _ = Task.Run(async () =>
                    {
                        TraceModule.TraceInformation("Waiting for 1.5 seconds before refreshing the devices list in the UI.");
                        // ConfigureAwait(false) lets the continuation run without the captured
                        // context. The refresh request is sent 1500 ms after the attach or release
                        // call.
                        await Task.Delay(delay: TimeSpan.FromMilliseconds(1500)).ConfigureAwait(continueOnCapturedContext: false);
                        TraceModule.TraceInformation("Refreshing the devices list in the UI.");
                        _callbacks?.RefreshSetting(SettingKeys.UsbDevicesList); // this will asynchronously trigger a refresh of the setting and update the UI accordingly.
                    });
                }


                // Success here means the request was handed to the manager, not that the device
                // state has already changed.
                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully initiated generic USB redirection action ({(uds.redirectToSession ? "Attach" : "Release")}) for device '{device.DisplayName}' with ID '{device.DeviceId}'.";
                // The echoed value is the original JSON string, and this data is marked Disabled
                // rather than Enabled.
                roSetting.Data = new SettingData {
                    SettingKey = contextKey,
                    SettingValue = value,
                    Enabled = EnabledState.Disabled,
                    Hidden = false
                };
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error setting value for setting '{contextKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }
            return roSetting;
        }

        /// <summary>
        /// Reads whether newly inserted devices connect automatically. The value is true only when
        /// NewDevices equals UsbInsertionAction.Connect, and the control is Disabled when the
        /// manager reports NewDevicesReadOnly.
        /// </summary>
        private SettingResponse GetUsbConnectOnInsert()
        {
            var roSetting = new SettingResponse();
            var contextKey = SettingKeys.UsbConnectOnInsert;
            try
            {
                var usbManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerUSB) as UsbManager;
                if (usbManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "USB manager is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                var usbSettings = usbManager.RetrieveSettings();
                var usbSettingsData = usbSettings.Get();
                // Any action other than Connect, including Disconnect, reads back as false.
                var enabled = usbSettingsData.NewDevices == UsbInsertionAction.Connect;
                var enabledState = usbSettingsData.NewDevicesReadOnly ? EnabledState.Disabled : EnabledState.Enabled;
                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully retrieved setting 'connect devices automatically when they are inserted': {enabled}";
                roSetting.Data = new SettingData
                {
                    SettingKey = contextKey,
                    SettingValue = enabled,
                    Enabled = enabledState,
                    Hidden = false
                };
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error retrieving setting '{contextKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }

            return roSetting;
        }

        /// <summary>
        /// Writes the insert behaviour as a read, modify, write sequence. The whole settings block
        /// is retrieved, one field is changed, and the same object is stored back, so the other USB
        /// fields keep their current values.
        /// </summary>
        private SettingResponse SetUsbConnectOnInsert(object? value)
        {
            var roSetting = new SettingResponse();
            var contextKey = SettingKeys.UsbConnectOnInsert;

            try
            {
                // The type check comes before the manager lookup, so a wrong type fails even when
                // no manager exists. The message names the type that was received, or null.
                if (value is not bool boolValue)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Invalid value type for setting '{contextKey}': expected boolean, got {value?.GetType().Name ?? "null"}.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                var usbManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerUSB) as UsbManager;
                if (usbManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "USB manager is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                var usbSettings = usbManager.RetrieveSettings();
                var usbSettingsData = usbSettings.Get();
                // true maps to Connect and false to Disconnect, so no other insertion action can
                // be written from here.
                usbSettingsData.NewDevices = boolValue ? UsbInsertionAction.Connect : UsbInsertionAction.Disconnect;
                usbSettings.Set(usbSettingsData);
                // The changed data is put back into the same settings object with Set before
                // StoreSettings receives that object.
                usbManager.StoreSettings(usbSettings);

                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully set setting 'connect devices automatically when they are inserted' to {boolValue}.";
                // A successful write returns no data, so a caller that wants to show the new value
                // must read the setting again.
                roSetting.Data = null;
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error setting value for setting '{contextKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }

            return roSetting;
        }

        /// <summary>
        /// Same mapping as the insert getter, but over ExistingDevices and ExistingDevicesReadOnly,
        /// the pair behind the session-start behaviour.
        /// </summary>
        private SettingResponse GetUsbConnectOnStartup()
        {
            var roSetting = new SettingResponse();
            var contextKey = SettingKeys.UsbConnectOnStartup;
            try
            {
                var usbManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerUSB) as UsbManager;
                if (usbManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "USB manager is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                var usbSettings = usbManager.RetrieveSettings();
                var usbSettingsData = usbSettings.Get();
                var enabled = usbSettingsData.ExistingDevices == UsbInsertionAction.Connect;
                var enabledState = usbSettingsData.ExistingDevicesReadOnly ? EnabledState.Disabled : EnabledState.Enabled;

                // Hidden is not set here, so it keeps its SettingData default.
                SettingData settings = new()
                {
                    SettingKey = SettingKeys.UsbConnectOnStartup,
                    SettingValue = enabled,
                    Enabled = enabledState
                };

                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully retrieved setting 'connect devices automatically when session starts up': {enabled}";
                roSetting.Data = settings;
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error retrieving setting '{SettingKeys.UsbConnectOnStartup}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }

            return roSetting;
        }

        /// <summary>
        /// Mirror of SetUsbConnectOnInsert for ExistingDevices, with the same order: type check,
        /// manager lookup, then read, modify and store.
        /// </summary>
        private SettingResponse SetUsbConnectOnStartup(object? value)
        {
            var roSetting = new SettingResponse();
            var contextKey = SettingKeys.UsbConnectOnStartup;

            try
            {
                if (value is not bool boolValue)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Invalid value type for setting '{contextKey}': expected boolean, got {value?.GetType().Name ?? "null"}.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                var usbManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerUSB) as UsbManager;
                if (usbManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "USB manager is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                var usbSettings = usbManager.RetrieveSettings();
                var usbSettingsData = usbSettings.Get();
                usbSettingsData.ExistingDevices = boolValue ? UsbInsertionAction.Connect : UsbInsertionAction.Disconnect;
                usbSettings.Set(usbSettingsData);
                usbManager.StoreSettings(usbSettings);

                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully set setting 'connect devices automatically when session starts up' to {boolValue}.";
                roSetting.Data = null;
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error setting value for setting '{contextKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }

            return roSetting;
        }

        /// <summary>
        /// Classifies a device into UI connection states. The result is usually one of localDevice,
        /// currentSession or otherSession. A split device on the optimized channel that sits in
        /// neither session gets both localDevice and currentSession. When no rule matches, the list
        /// is empty. Branches are tested in order and the first match wins.
        /// </summary>
        private static List<string> GetConnectionStatus(Obrotro.RedirectionManager.UsbDevice d)
        {
            List<string> connectStatus = [];

            // Worked cases: a generic device without a deny rule in the Accepted state matches the
            // first clause and yields localDevice. A generic device with a deny rule in
            // OtherSession also yields localDevice, because the second clause only excludes
            // CurrentSession.
            if ((d.GenericDevice && !d.DenyRule && (d.ConnectionStatus == UsbDeviceConnectionStatus.Accepted || d.ConnectionStatus == UsbDeviceConnectionStatus.Seized || d.ConnectionStatus == UsbDeviceConnectionStatus.Rejected)) ||
                (d.GenericDevice && d.DenyRule && d.ConnectionStatus != UsbDeviceConnectionStatus.CurrentSession) ||
                (!d.GenericDevice && !d.OptiVCEnabled && !d.DenyRule && (d.ConnectionStatus == UsbDeviceConnectionStatus.Accepted || d.ConnectionStatus == UsbDeviceConnectionStatus.Seized || d.ConnectionStatus == UsbDeviceConnectionStatus.Rejected)) ||
                (!d.GenericDevice && !d.OptiVCEnabled && d.DenyRule && d.ConnectionStatus != UsbDeviceConnectionStatus.CurrentSession))
            {
                // Generic (Full Device) Mode: accepted, seized, or rejected
                // or Composite (Split Device) Mode: not denied, not using optimized VC, and accepted, seized, or rejected NI state
                // Local State
                connectStatus.Add("localDevice");
            }
            else if ((d.GenericDevice && d.ConnectionStatus == UsbDeviceConnectionStatus.CurrentSession) ||
                (!d.GenericDevice && d.OptiVCEnabled && !d.DenyRule && d.ConnectionStatus == UsbDeviceConnectionStatus.CurrentSession) ||
                (!d.GenericDevice && d.OptiVCEnabled && d.DenyRule && d.GUsbMode && d.ConnectionStatus == UsbDeviceConnectionStatus.CurrentSession) ||
                (!d.GenericDevice && !d.OptiVCEnabled && d.ConnectionStatus == UsbDeviceConnectionStatus.CurrentSession))
            {
                // Current Session State
                // Generic (Full Device) Mode: current session
                // or Composite (Split Device) Mode: not using optimized VC and current session NI state
                // or Composite (Split Device) Mode: using optimized VC with current session state, where a DENY rule requires GUsbMode enabled
                connectStatus.Add("currentSession");
            }
            else if ((d.GenericDevice && !d.DenyRule && d.ConnectionStatus == UsbDeviceConnectionStatus.OtherSession) ||
                (!d.GenericDevice && d.OptiVCEnabled && d.ConnectionStatus == UsbDeviceConnectionStatus.OtherSession) ||
                (!d.GenericDevice && !d.OptiVCEnabled && !d.DenyRule && d.ConnectionStatus == UsbDeviceConnectionStatus.OtherSession))
            {
                // Other Session State
                // Generic (Full Device) Mode: other session
                // or Composite (Split Device) Mode: using optimized VC with state OtherSession
                // or Composite (Split Device) Mode: not using optimized VC, not denied, and other session NI state
                connectStatus.Add("otherSession");
            }
            else if (!d.GenericDevice && d.OptiVCEnabled && d.ConnectionStatus != UsbDeviceConnectionStatus.OtherSession && d.ConnectionStatus != UsbDeviceConnectionStatus.CurrentSession)
            {
                // Split between LocalState and CurrentSession
                connectStatus.Add("localDevice");
                // Reached only by a non-generic device with OptiVCEnabled whose state is neither
                // OtherSession nor CurrentSession, such as Accepted. The list then holds two
                // entries, with localDevice first.
                connectStatus.Add("currentSession");
            }
            else
            {
                // Example of falling through: a non-generic device with OptiVCEnabled, a deny
                // rule, GUsbMode off and the state CurrentSession matches no branch. Its list is
                // returned empty after this trace.
                TraceModule.TraceError($"Unexpected connection status for device '{d.DisplayName}' with ID '{d.DeviceId}'.");
            }


            // Entries are joined with a comma and a space, so an empty list logs an empty status.
            TraceModule.TraceInformation($"Device '{d.DisplayName}' with ID '{d.DeviceId}' has connection status: {string.Join(", ", connectStatus)}");
            return connectStatus;
        }

        /// <summary>
        /// True only when the device is held by this session. Every other state, including Accepted
        /// and Seized, reads as not redirected.
        /// </summary>
        private static bool GetRedirectToSession(Obrotro.RedirectionManager.UsbDevice d)
        {
            return d.ConnectionStatus == UsbDeviceConnectionStatus.CurrentSession;;
        }

        /// <summary>
        /// A deny rule or a device held by another session blocks redirection. Every other state
        /// allows it, including CurrentSession.
        /// </summary>
        private static bool GetIsRedirectionAllowed(Obrotro.RedirectionManager.UsbDevice device)
        {
            return !device.DenyRule && device.ConnectionStatus != UsbDeviceConnectionStatus.OtherSession;
        }

        /// <summary>
        /// Reasons are checked in priority order, so a denied device held by another session
        /// reports PolicyRestricted rather than DifferentSession. This returns None exactly when
        /// GetIsRedirectionAllowed returns true, and a reason otherwise.
        /// </summary>
        private static string GetDisableReason(Obrotro.RedirectionManager.UsbDevice device)
        {
            if (device.DenyRule)
            {
                return "PolicyRestricted";
            }
            else if (device.ConnectionStatus == UsbDeviceConnectionStatus.OtherSession)
            {
                return "DifferentSession";
            }

            return "None";
        }

    }
}
