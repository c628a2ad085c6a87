/*
 * Stores per-session audio preferences in the current user's registry and uses them for three UI
 * settings: the preferred playback device, the preferred recording device and a noise suppression
 * level. The device settings are sent as JSON dropdown data, built from native device enumeration
 * with a system-default entry first. Choosing that entry deletes the registry value instead of
 * writing it. All three settings use the subkey RegKey_AudioSettings plus _sessionName_Audio,
 * which InitializeSessionName fills during construction. Native enumeration follows a start,
 * get-name, end sequence.
 */
using Obrotro.CCM.ClientLibrary;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Settings.Common.Models.Constants;
using Obrotro.Settings.Common.Models.Enums;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Common.Services;
using Obrotro.Settings.Library;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace Obrotro.Settings.InSessionSettingsProvider
{
    public sealed partial class InSessionSettingsProvider
    {
        /// <summary>
        /// Builds the playback dropdown. The stored device is selected only if that name appears in
        /// the current enumeration; otherwise the system-default entry is selected. A stored device
        /// that is no longer present therefore shows as default, and the stored value is left
        /// unchanged.
        /// </summary>
        private SettingResponse GetAudioOutputDevice()
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.AudioOutputDevice;
            try
            {
                // Only null stops this getter, while the setters and the noise suppression getter
                // also reject an empty name.
                if (_sessionName_Audio == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error retrieving setting '{settingKey}': Session name is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                List<string> devices = EnumerateOutputAudioDevices();

                // The system-default entry always comes first and is flagged as needing
                // localization, while its value stays the fixed sentinel string that the setter
                // recognises.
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

                // The key is opened read-only. A missing key gives null, and the selection falls
                // back to default without creating anything.
                string fullRegistryPath = $@"{RegKey_AudioSettings}\{_sessionName_Audio}";
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(fullRegistryPath, writable: false);
                // A stored value that is not a string makes the cast throw InvalidCastException,
                // which becomes a Failure response.
                string currentValue = (string?)key?.GetValue(RegKeyName_DefaultAudioOutput) ?? systemDefault;
                // List.Contains uses default string equality, so the stored name must match an
                // enumerated device exactly, including letter case.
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
        /// Saves the preferred playback device. The checks run in order: the session name is
        /// non-empty, the subkey is created or opened for writing, and the value is a string.
        /// </summary>
        private SettingResponse SetAudioOutputDevice(object? value)
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.AudioOutputDevice;
            try
            {
                if (string.IsNullOrEmpty(_sessionName_Audio))
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Session name is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                string fullRegistryPath = $@"{RegKey_AudioSettings}\{_sessionName_Audio}";
                using RegistryKey? key = Registry.CurrentUser.CreateSubKey(fullRegistryPath, writable: true);
                if (key == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Failed to create or open registry key '{fullRegistryPath}'.";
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
                // An empty string and the sentinel both mean system default. Any other string is
                // stored as it is, without checking that such a device exists. The getter later
                // shows default if that device is absent.
                if (string.IsNullOrEmpty(str) || str == systemDefault)
                {
                    // Delete the value if it exists to indicate system default, but don't fail if it doesn't exist
                    key.DeleteValue(RegKeyName_DefaultAudioOutput, false);
                }
                else
                {
                    // Stored as a string value under the session subkey, which matches the string
                    // cast in the getter.
                    key.SetValue(RegKeyName_DefaultAudioOutput, str, RegistryValueKind.String);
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
        /// Same flow as the playback getter, but over recording devices and
        /// RegKeyName_DefaultAudioInput. This success path writes no trace line.
        /// </summary>
        private SettingResponse GetAudioInputDevice()
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.AudioInputDevice;
            try
            {
                if (_sessionName_Audio == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error retrieving setting '{settingKey}': Session name is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                List<string> devices = EnumerateInputAudioDevices();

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

                string fullRegistryPath = $@"{RegKey_AudioSettings}\{_sessionName_Audio}";
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(fullRegistryPath, writable: false);
                string currentValue = (string?)key?.GetValue(RegKeyName_DefaultAudioInput) ?? systemDefault;
                dropdownData.selectedOption = devices.Contains(currentValue) ? currentValue : systemDefault;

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
        /// Mirror of the playback setter for RegKeyName_DefaultAudioInput, with the same order of
        /// checks and the same rule of deleting the value for default.
        /// </summary>
        private SettingResponse SetAudioInputDevice(object? value)
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.AudioInputDevice;
            try
            {
                if (string.IsNullOrEmpty(_sessionName_Audio))
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Session name is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                string fullRegistryPath = $@"{RegKey_AudioSettings}\{_sessionName_Audio}";
                using RegistryKey? key = Registry.CurrentUser.CreateSubKey(fullRegistryPath, writable: true);
                if (key == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Failed to create or open registry key '{fullRegistryPath}'.";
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
                    key.DeleteValue(RegKeyName_DefaultAudioInput, false);
                }
                else
                {
                    key.SetValue(RegKeyName_DefaultAudioInput, str, RegistryValueKind.String);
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
        /// Reads the suppression level as an integer registry value and maps it to none, low or
        /// high. A missing key or value leaves the level Off, so the default reported is none.
        /// </summary>
        private SettingResponse GetAudioNoiseSuppression()
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.AudioNoiseSuppression;
            try
            {
                if (string.IsNullOrEmpty(_sessionName_Audio))
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error retrieving setting '{settingKey}': Session name is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                NoiseSuppressionLevel noiseSuppressionLevel = NoiseSuppressionLevel.Off;

                string fullRegistryPath = $@"{RegKey_AudioSettings}\{_sessionName_Audio}";
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(fullRegistryPath, writable: true);
                // The key was opened writable so that a malformed value can be deleted below.
                // Opening it does not create the key.
                if (key != null)
                {
                    object? regValue = key.GetValue(RegKeyName_NoiseSuppressionLevel);
                    if (regValue != null)
                    {
                        // The registry returns a DWORD as a boxed int, while a string or binary
                        // value fails this test.
                        if (regValue is not int)
                        {
                            // A value of the wrong type is removed and the level stays Off.
                            key.DeleteValue(RegKeyName_NoiseSuppressionLevel, false); // Delete invalid value to avoid future errors, but don't throw if it doesn't exist
                        }
                        else
                        {
                            // An int outside the three defined levels is cast without error and
                            // then throws in the switch below. It is therefore reported as Failure
                            // rather than deleted.
                            noiseSuppressionLevel = (NoiseSuppressionLevel)regValue;
                        }
                    }
                }

                string str = noiseSuppressionLevel switch
                {
                    NoiseSuppressionLevel.Off => "none",
                    NoiseSuppressionLevel.Low => "low",
                    NoiseSuppressionLevel.High => "high",
                    _ => throw new ArgumentException($"Invalid noise suppression level value in registry: {noiseSuppressionLevel}"),
                };

                roSetting.Status = Status.Success;
                roSetting.Message = $"Retrieved '{settingKey}' with a value: {str}.";
                roSetting.Data = new SettingData
                {
                    SettingKey = settingKey,
                    SettingValue = str,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };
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
        /// Checks the session name and that the value is a string, creates the subkey if needed,
        /// then maps none, low or high to the enum. Any other string throws and becomes Failure.
        /// </summary>
        private SettingResponse SetAudioNoiseSuppression(object? value)
        {
            var roSetting = new SettingResponse();
            var settingKey = SettingKeys.AudioNoiseSuppression;
            try
            {
                if (string.IsNullOrEmpty(_sessionName_Audio))
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Session name is not available.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                var str = value as string;
                if (str == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Value is not a string.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                string fullRegistryPath = $@"{RegKey_AudioSettings}\{_sessionName_Audio}";
                using RegistryKey? key = Registry.CurrentUser.CreateSubKey(fullRegistryPath, writable: true);
                if (key == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{settingKey}': Failed to create or open registry key '{fullRegistryPath}'.";
                    roSetting.Data = null;
                    return roSetting;
                }

                NoiseSuppressionLevel noiseSuppressionLevel = str switch
                {
                    "none" => NoiseSuppressionLevel.Off,
                    "low" => NoiseSuppressionLevel.Low,
                    "high" => NoiseSuppressionLevel.High,
                    _ => throw new ArgumentException($"Invalid noise suppression level value: {str}"),
                };
                // The level is stored as its integer value in a DWORD, which is the form the
                // getter's int check expects when reading it back.
                key.SetValue(RegKeyName_NoiseSuppressionLevel, (int)noiseSuppressionLevel, RegistryValueKind.DWord);

                roSetting.Status = Status.Success;
                roSetting.Message = $"Set '{settingKey}' to value: {noiseSuppressionLevel}.";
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
        /// Sets both per-feature session names. The audio name is always the client name reported
        /// by CcmSdk, or empty when that call throws or returns null. The webcam name prefers
        /// _sessionName when it is not blank and otherwise uses the CcmSdk name. The constructor
        /// calls this after _sessionName is assigned, and the choice below depends on that order.
        /// </summary>
        private void InitializeSessionName()
        {
            string sessionName = string.Empty;

            try
            {
                CcmSdk.GetIcaProfileString(_ccmSessionId, CCMIcaProfileStringOption.CCM_ICA_PROFILE_CLIENT_NAME_FROM_SERVER, out string retVal);
                if (retVal != null)
                {
                    sessionName = retVal;
                }
            }
            catch (Exception e)
            {
                // The error is traced and swallowed, so construction goes on with an empty client
                // name. The audio setters and the noise suppression getter then fail with a
                // session name error.
                TraceModule.TraceError("Exception: {0}", e.Message);
            }

            // Replace session name with the back up, when needed
            if (!string.IsNullOrWhiteSpace(_sessionName))
            {
                _sessionName_Audio = sessionName;
                _sessionName_Webcam = _sessionName;
            }
            else
            {
                _sessionName_Audio = sessionName;
                _sessionName_Webcam = sessionName;
            }
            
        }

        private static List<string> EnumerateInputAudioDevices()
        {
            return EnumerateAudioDevices(selectInputDevicesOnly: true);
        }

        private static List<string> EnumerateOutputAudioDevices()
        {
            return EnumerateAudioDevices(selectInputDevicesOnly: false);
        }
        
        /// <summary>
        /// Runs the native enumeration: Start returns the device count, GetName returns a native
        /// string pointer for one index, and End runs after the loop. A count of zero or less adds
        /// nothing and blank names are skipped. On an exception, the error is traced and the
        /// devices gathered so far are returned.
        /// </summary>
        private static List<string> EnumerateAudioDevices(bool selectInputDevicesOnly)
        {
            var devices = new List<string>();
            try
            {
                int numberOfDevices = NativeMethods.EnumerateAudioDevices_Start(selectInputDevicesOnly);
                if (numberOfDevices > 0)
                {
                    for (int i  = 0; i < numberOfDevices; i++)
                    {
                        nint deviceNamePtr = NativeMethods.EnumerateAudioDevices_GetName(i, selectInputDevicesOnly);
                        // PtrToStringAuto reads the pointer as a Unicode string on Windows. A zero
                        // pointer gives null, which the next check skips.
                        string? deviceName = System.Runtime.InteropServices.Marshal.PtrToStringAuto(deviceNamePtr);
                        if (string.IsNullOrWhiteSpace(deviceName))
                            continue;

                        devices.Add(deviceName);
                    }
                }
                NativeMethods.EnumerateAudioDevices_End();
            }
            catch (Exception ex)
            {
                TraceModule.TraceError("Exception while enumerating {0} audio devices: {1}", selectInputDevicesOnly ? "input" : "output", ex.Message);
            }
            return devices;
        }
    }
}
