/*
 * Handles two webcam settings. Background blur is read from and written to the session's webcam
 * manager. The preferred camera is stored in the current user's registry, under a value named
 * after _sessionName_Webcam. Registry policy controls both: BackgroundEffectsEnabled decides
 * whether blur can be edited, and WebcamSelectionEnabled decides whether camera selection is
 * offered at all. Camera choices come from native enumeration with the virtual source camera
 * removed, and are returned as JSON dropdown data with a system-default entry first.
 */
using Obrotro.CCM.ClientLibrary;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager;
using Obrotro.Settings.Common.Models.Constants;
using Obrotro.Settings.Common.Models.Enums;
using Obrotro.Settings.Common.Models.Responses;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Obrotro.Settings.InSessionSettingsProvider
{
    public sealed partial class InSessionSettingsProvider
    {
        /// <summary>
        /// The value is the manager's current blur flag, and the registry locks only set the
        /// Enabled state, so a locked control still shows its real value.
        /// </summary>
        private SettingResponse GetWebcamBackgroundBlur()
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.WebcamBackgroundBlur;

            try
            {
                // The operating system check comes first, so a 32-bit system returns Success with
                // a hidden null value even when no webcam manager exists.
                if (!Environment.Is64BitOperatingSystem)
                {
                    roSetting.Status = Status.Success;
                    roSetting.Message = "Webcam background blur setting is not supported on 32-bit operating systems.";
                    roSetting.Data = new SettingData
                    {
                        SettingKey = settingKey,
                        SettingValue = null,
                        Hidden = true
                    };
                    TraceModule.TraceInformation(roSetting.Message);
                    return roSetting;
                }

                var webcamManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerWC) as WCManager;
                if (webcamManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Webcam manager not found for session {_ccmSessionId}.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                bool backgroundBlurPolicyState = webcamManager.GetBEffectEnable();

                bool enabled = BackgroundEffectsEnabled();

                roSetting.Status = Status.Success;
                roSetting.Message = $"Webcam background blur setting retrieved successfully: {backgroundBlurPolicyState}";
                roSetting.Data = new SettingData
                {
                    SettingKey = settingKey,
                    SettingValue = backgroundBlurPolicyState,
                    Enabled = enabled 
                                ? EnabledState.Enabled
                                : EnabledState.Disabled,
                    Hidden = false
                };
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error retrieving setting '{settingKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }

            return roSetting;
        }

        /// <summary>
        /// The checks run in order: 64-bit operating system, webcam manager present, value is a
        /// bool, editing not locked. Only then is the flag passed to the manager.
        /// </summary>
        private SettingResponse SetWebcamBackgroundBlur(object? value)
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.WebcamBackgroundBlur;

            try
            {
                // On 32-bit systems the setter also reports Success with hidden data, even though
                // nothing is written.
                if (!Environment.Is64BitOperatingSystem)
                {
                    roSetting.Status = Status.Success;
                    roSetting.Message = "Webcam background blur setting is not supported on 32-bit operating systems.";
                    roSetting.Data = new SettingData
                    {
                        SettingKey = settingKey,
                        SettingValue = null,
                        Hidden = true
                    };
                    TraceModule.TraceInformation(roSetting.Message);
                    return roSetting;
                }

                var webcamManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerWC) as WCManager;
                if (webcamManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Webcam manager not found for session {_ccmSessionId}.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                if (value is not bool boolValue)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Invalid value for setting '{settingKey}': {value}";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                // The same registry locks that the getter applies prevent the value from being changed.
                if (!BackgroundEffectsEnabled())
                {
                    // A locked control is reported as Failure but traced as information rather
                    // than as an error.
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "Webcam background blur setting is disabled.";
                    roSetting.Data = null;
                    TraceModule.TraceInformation(roSetting.Message);
                    return roSetting;
                }

                webcamManager.SetBEffectEnable(boolValue);

                roSetting.Status = Status.Success;
                roSetting.Message = $"Webcam background blur setting updated successfully to value: { boolValue }";
                roSetting.Data = new SettingData
                {
                    SettingKey = settingKey,
                    SettingValue = value,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };

                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error setting '{settingKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }

            return roSetting;
        }

        /// <summary>
        /// Whether the background effect control can be edited: the per-user disable flag or the
        /// machine enforce flag locks it.
        /// </summary>
        private bool BackgroundEffectsEnabled()
        {
            // Check if background effect methods are enabled
            bool enabled = true;

            // Check if DisableBackgroundEffectFilter is set to condition the enable state
            string rootKey               = @"HKEY_CURRENT_USER\SOFTWARE\Obrotro\HDXRealTime";
            // Registry.GetValue returns the default 0 when the value is missing and null when the
            // key is missing, and the ?? turns null into 0 as well. A value stored as a string
            // makes the int cast throw, which the calling getter or setter reports as Failure.
            var    disableEffectsInSession = (int)(Registry.GetValue(rootKey, RegKeyName_DisableBackgroundEffectFilter, 0) ?? 0);

            // Check if EnforceBackgroundEffect is set to condition the enable state
            rootKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\HDXRealTime";
            var enableEffectsByPolicy = (int)(Registry.GetValue(rootKey, RegKeyName_EnforceBackgroundEffect, 0) ?? 0);
            // Either flag alone locks the control. For example, DisableBackgroundEffectFilter 0
            // with EnforceBackgroundEffect 1 gives false.
            if ((disableEffectsInSession != 0) || (enableEffectsByPolicy != 0))
                enabled = false;
            return enabled;
        }

        /// <summary>
        /// Offers the camera dropdown only while selection is enabled. When selection is disabled,
        /// this returns Failure traced as information rather than a hidden setting.
        /// </summary>
        private SettingResponse GetWebcamDevice()
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.WebcamDevice;
            try
            {
                if (string.IsNullOrEmpty(_sessionName_Webcam))
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error retrieving setting '{settingKey}': Session name is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                if (WebcamSelectionEnabled() == false)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "Webcam selection is disabled.";
                    roSetting.Data = null;
                    TraceModule.TraceInformation(roSetting.Message);
                    return roSetting;
                }

                List<string> devices = EnumerateWebcamDevices();

                string systemDefault = "obrotro-system-default";
                var dropdownData = new DropdownOptions
                {
                    availableOptions =
                    [
                        new DropdownOptionItem {value = systemDefault, label = systemDefault, requireLocalization = true }
                    ]
                };

                foreach (var device in devices)
                {
                    dropdownData.availableOptions.Add(new DropdownOptionItem
                    {
                        value = device,
                        label = device,
                    });
                }

                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegKey_WebcamDevices);
                // The choice is a value named after the session under RegKey_WebcamDevices, so
                // each session keeps its own camera. A missing key or value gives the sentinel,
                // and the default entry is selected.
                string currentValue = (string?)key?.GetValue(_sessionName_Webcam, systemDefault) ?? systemDefault;
                // A stored camera that is no longer enumerated, or the filtered source camera,
                // falls back to the default option.
                dropdownData.selectedOption = (devices.Contains(currentValue)) ? currentValue : systemDefault;
                
                var dropdownDataString = JsonConvert.SerializeObject(dropdownData);

                roSetting.Status = Status.Success;
                roSetting.Message = $"Retrieved '{settingKey}' with a value: {dropdownDataString}.";
                roSetting.Data = new SettingData
                {
                    SettingKey = settingKey,
                    SettingValue = dropdownDataString,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error retrieving setting '{settingKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }
            return roSetting;
        }

        /// <summary>
        /// Checks the session name and the selection gate, opens or creates RegKey_WebcamDevices,
        /// then checks the value type before writing or deleting the per-session value.
        /// </summary>
        private SettingResponse SetWebcamDevice(object? value)
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.WebcamDevice;
            try
            {
                if (string.IsNullOrEmpty(_sessionName_Webcam))
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Session name is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                if (WebcamSelectionEnabled() == false)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "Webcam selection is disabled.";
                    roSetting.Data = null;
                    TraceModule.TraceInformation(roSetting.Message);
                    return roSetting;
                }

                using RegistryKey? key = Registry.CurrentUser.CreateSubKey(RegKey_WebcamDevices);
                if (key == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Failed to create or open registry key '{RegKey_WebcamDevices}'.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                var str = value as string;
                if (str == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Invalid value type for setting '{settingKey}'.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                const string systemDefault = "obrotro-system-default";
                if (string.IsNullOrEmpty(str) || str == systemDefault)
                {
                    // Delete the value if it exists to indicate system default, but don't fail if it doesn't exist
                    key.DeleteValue(_sessionName_Webcam, false);
                }
                else
                {
                    // SetValue without a kind stores a string as a string value, which matches the
                    // string cast in the getter.
                    key.SetValue(_sessionName_Webcam, str);
                }

                roSetting.Status = Status.Success;
                roSetting.Message = $"Set '{settingKey}' to value: '{str}'.";
                roSetting.Data = new SettingData
                {
                    SettingKey = settingKey,
                    SettingValue = value,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error setting '{settingKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }
            return roSetting;
        }

        /// <summary>
        /// Starts from the user setting RegKeyName_EnableWebcamSelection, which defaults to 1.
        /// Selection is turned off if the machine or user multimedia policy equals false, or if the
        /// per-session value under RegKey_WebcamPolicies is 0. Each check can only turn selection
        /// off, so one off signal is enough.
        /// </summary>
        private bool WebcamSelectionEnabled()
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegKey_WebcamSettings);
            // A value that is not a DWORD makes the cast throw, and the calling method's catch
            // reports Failure.
            int enabled = (int)(key?.GetValue(RegKeyName_EnableWebcamSelection, 1) ?? 1);

            // Check machine registry first for MMA policy
            string rootKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Multimedia";
            // Only the exact lower-case string false counts. A missing value or key reads as true,
            // and a value that is not a string makes the cast throw.
            string mmaPolicy = (string?)(
                    Registry.GetValue(rootKey, RegKeyName_SpeedScreenMMA, "true")) ??
                    "true";

            // If not disabled there, check the user registry as well
            if (mmaPolicy == "false")
            {
                enabled = 0;
            }
            else
            {
                // The user policy is read only when the machine policy has not already turned
                // selection off.
                rootKey = @"HKEY_CURRENT_USER\SOFTWARE\Obrotro\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Multimedia";
                mmaPolicy = (string?)(
                        Registry.GetValue(rootKey, RegKeyName_SpeedScreenMMA, "true")) ??
                        "true";
                if (mmaPolicy == "false")
                {
                    enabled = 0;
                }
            }

            using RegistryKey? policykey = Registry.CurrentUser.OpenSubKey(RegKey_WebcamPolicies);
            // The per-session policy is a value named after _sessionName_Webcam and defaults to 1
            // when missing.
            int webcamPolicyEnabled = (int)(policykey?.GetValue(_sessionName_Webcam, 1) ?? 1);
            if (webcamPolicyEnabled == 0)
            {
                enabled = 0;
            }

            return (enabled != 0);
        }

        /// <summary>
        /// Enumerates cameras through the native start, get-name, end sequence. Empty names and the
        /// virtual source camera are skipped. On an exception, the error is traced and the partial
        /// list is returned.
        /// </summary>
        private static List<string> EnumerateWebcamDevices()
        {
            var devices = new List<string>();
            try
            {
                int numberOfDevices = NativeMethods.EnumerateWebCams_Start();
                for (int i = 0; i < numberOfDevices; i++)
                {
                    nint deviceNamePtr = NativeMethods.EnumerateWebCams_GetName(i);
                    string? deviceName = System.Runtime.InteropServices.Marshal.PtrToStringAuto(deviceNamePtr);
                    if (string.IsNullOrEmpty(deviceName))
                        continue;
                    if (deviceName.Equals("Obrotro HDX Web Camera", StringComparison.Ordinal)) // hide source device from the list so user doesn't accidentally select it
                        continue;
                    devices.Add(deviceName);
                }
                NativeMethods.EnumerateWebCams_End();
            }
            catch (Exception ex)
            {
                TraceModule.TraceError("Exception while enumerating webcam devices: " + ex.Message);
            }
            return devices;
        }
    }
}
