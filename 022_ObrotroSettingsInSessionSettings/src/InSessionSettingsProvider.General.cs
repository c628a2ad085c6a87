/*
 * Serves two groups of settings through pairs of shared helpers. The three mouse input keys go to
 * helpers that read or write one field of the input manager's settings, picking the field with a
 * switch on the key. The three security permission keys go to helpers that read or write a CcmSdk
 * security option for the session. Those helpers translate between a packed integer and UI strings
 * whose wording depends on whether the key is the file permission. Every helper catches its own
 * exceptions and reports them as Failure with null Data.
 */
using System;
using Obrotro.CCM.ClientLibrary;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager;
using Obrotro.Settings.Common.Models.Constants;
using Obrotro.Settings.Common.Models.Enums;
using Obrotro.Settings.Common.Models.Responses;

namespace Obrotro.Settings.InSessionSettingsProvider
{
    public sealed partial class InSessionSettingsProvider
    {
        /// <summary>
        /// The mouse wrappers pass only their key, and that key picks the field inside the shared
        /// helpers. A new mouse key therefore needs a case in both helper switches.
        /// </summary>
        private SettingResponse GetInputRelativeMouse()
        {
            return GetRelativeMouseSetting(SettingKeys.InputUseRelativeMouse);
        }

        private SettingResponse SetInputRelativeMouse(object? value)
        {
            return SetRelativeMouseSetting(SettingKeys.InputUseRelativeMouse, value);
        }

        private SettingResponse GetInputConstraintMouse()
        {
            return GetRelativeMouseSetting(SettingKeys.InputConstrainMouse);
        }

        private SettingResponse SetInputConstraintMouse(object? value)
        {
            return SetRelativeMouseSetting(SettingKeys.InputConstrainMouse, value);
        }

        private SettingResponse GetInputMouseScaling()
        {
            return GetRelativeMouseSetting(SettingKeys.InputMouseScaling);
        }

        private SettingResponse SetInputMouseScaling(object? value)
        {
            return SetRelativeMouseSetting(SettingKeys.InputMouseScaling, value);
        }

        /// <summary>
        /// Each permission wrapper pairs a setting key with its CcmSdk option. The option picks
        /// what is read or written, while the key only changes the wording of the strings.
        /// </summary>
        private SettingResponse GetSecurityPermissionFiles()
        {
            return GetAccessSetting(SettingKeys.SecurityPermissionFiles, CCMSecurityOption.CCM_SECURITY_OPTION_FILES);
        }

        private SettingResponse SetSecurityPermissionFiles(object? value)
        {
            return SetAccessSetting(SettingKeys.SecurityPermissionFiles, CCMSecurityOption.CCM_SECURITY_OPTION_FILES, value);
        }

        private SettingResponse GetSecurityPermissionMicWebcam()
        {
            return GetAccessSetting(SettingKeys.SecurityPermissionMicWebcam, CCMSecurityOption.CCM_SECURITY_OPTION_MICWEBCAM);
        }

        private SettingResponse SetSecurityPermissionMicWebcam(object? value)
        {
            return SetAccessSetting(SettingKeys.SecurityPermissionMicWebcam, CCMSecurityOption.CCM_SECURITY_OPTION_MICWEBCAM, value);
        }

        private SettingResponse GetSecurityPermissionTwain()
        {
            return GetAccessSetting(SettingKeys.SecurityPermissionTwain, CCMSecurityOption.CCM_SECURITY_OPTION_TWAIN);
        }

        private SettingResponse SetSecurityPermissionTwain(object? value)
        {
            return SetAccessSetting(SettingKeys.SecurityPermissionTwain, CCMSecurityOption.CCM_SECURITY_OPTION_TWAIN, value);
        }

        /// <summary>
        /// Reads the option value for this session and splits it into two parts. The low two bits
        /// hold the access type. Bits 2 through 7 hold state flags, and only
        /// AccessSettingType.Disabled among them is consulted.
        /// </summary>
        private SettingResponse GetAccessSetting(string settingKey, CCMSecurityOption option)
        {
            var roSetting = new SettingResponse();
            try
            {
                CcmSdk.GetSecuritySettings(_ccmSessionId, option, out Int32 security);
                // Masking with 0x3 leaves only values 0 to 3. Any masked value that is not one of
                // the four named types throws ArgumentException in the switch and becomes a
                // Failure response.
                var type = (AccessSettingType)(security & 0x3);
                var state = (AccessSettingType)(security & 0xfc);
                // The file permission uses readOnly, readAndWrite and noAccess. Other keys show
                // both Read and ReadWrite as connectAutomatically and show None as dontConnect.
                // askMeEveryTime is shared by all keys.
                var retVal = type switch
                {
                    AccessSettingType.Prompt => "askMeEveryTime",
                    AccessSettingType.Read => settingKey == SettingKeys.SecurityPermissionFiles ? "readOnly" : "connectAutomatically",
                    AccessSettingType.ReadWrite => settingKey == SettingKeys.SecurityPermissionFiles ? "readAndWrite" : "connectAutomatically",
                    AccessSettingType.None => settingKey == SettingKeys.SecurityPermissionFiles ? "noAccess" : "dontConnect",
                    _ => throw new ArgumentException($"Invalid access setting type: {type}."),
                };
                // When the Disabled flag is set, the value is still reported but the control is
                // marked Disabled.
                var enabled = !state.HasFlag(AccessSettingType.Disabled);
                roSetting.Status = Status.Success;
                roSetting.Message = $"Retrieved '{settingKey}' with a value: {retVal}.  Setting is enabled: {enabled}.";
                roSetting.Data = new SettingData
                {
                    SettingKey = settingKey,
                    SettingValue = retVal,
                    Enabled = enabled ? EnabledState.Enabled : EnabledState.Disabled,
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
        /// Sets the access setting for the specified key.
        /// </summary>
        /// <param name="settingKey">The unique identifier of the setting to update.</param>
        /// <param name="value">The new value to assign to the setting.</param>
        /// <returns>A <see cref="SettingResponse"/> that indicates whether the setting was updated or failed.</returns>
        private SettingResponse SetAccessSetting(string settingKey, CCMSecurityOption option, object? value)
        {
            var roSetting = new SettingResponse();
            try
            {
                // Only strings are accepted. The option parameter, not the key, decides which
                // CcmSdk security option is written.
                if (value is not string stringValue)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Invalid value type for setting '{settingKey}'.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                // The mapping is many to one: connectAutomatically writes Read, so a later read
                // shows connectAutomatically for a non-file key and readOnly for the file key.
                // Strings from either wording are accepted for any key. Anything else throws and
                // is reported as Failure.
                AccessSettingType setting = stringValue switch
                {
                    "askMeEveryTime" => AccessSettingType.Prompt,
                    "readOnly" => AccessSettingType.Read,
                    "readAndWrite" => AccessSettingType.ReadWrite,
                    "noAccess" => AccessSettingType.None,
                    "connectAutomatically" => AccessSettingType.Read,
                    "dontConnect" => AccessSettingType.None,
                    _ => throw new ArgumentException($"Invalid value for setting '{settingKey}': {stringValue}."),
                };
                // The chosen enum value is written as the whole option integer for the session.
                CcmSdk.SetSecuritySettings(_ccmSessionId, option, (int)setting);
                // The original string is echoed back, and the control is reported as Enabled
                // without reading the Disabled flag again.
                var data = new SettingData
                {
                    SettingKey = settingKey,
                    SettingValue = value,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };
                roSetting.Status = Status.Success;
                roSetting.Message = $"Stored '{settingKey}' with a value: {setting}.";
                roSetting.Data = data;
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
        /// Reads one mouse flag. When the host or the feature lacks relative mouse support, the
        /// method still succeeds and returns false, marked Disabled and Hidden, whatever the key.
        /// </summary>
        private SettingResponse GetRelativeMouseSetting(string settingKey)
        {
            var roSetting = new SettingResponse();
            try
            {
                var inputManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerInput) as InputManager;
                if (inputManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Input manager not found for session {_ccmSessionId}.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                var relativeMouseSettings = inputManager.RetrieveSettings();
                var settingsData = relativeMouseSettings.Get();
                // Support is checked before the key, so an unknown key on an unsupported host
                // returns Success instead of reaching the ArgumentException below.
                if (!settingsData.RelativeMouseSupportedByHost || !settingsData.RelativeMouseSuppportedByFeature)
                {
                    roSetting.Status = Status.Success;
                    roSetting.Message = "Relative mouse is not supported.";
                    roSetting.Data = new SettingData
                    {
                        SettingKey = settingKey,
                        SettingValue = false,
                        Enabled = EnabledState.Disabled,
                        Hidden = true
                    };
                    TraceModule.TraceInformation(roSetting.Message);
                    return roSetting;
                }
                // An unknown key throws here and is caught as Failure. This success path writes no
                // trace line, unlike the unsupported path above it.
                var settingValue = settingKey switch
                {
                    SettingKeys.InputUseRelativeMouse => settingsData.RelativeMouseEnabledByUser,
                    SettingKeys.InputConstrainMouse => settingsData.ConstrainToWindow,
                    SettingKeys.InputMouseScaling => settingsData.ScaleMouseInput,
                    _ => throw new ArgumentException($"Unknown setting key: {settingKey}.")
                };
                roSetting.Status = Status.Success;
                roSetting.Message = $"Retrieved '{settingKey}' with a value: {settingValue}.";
                roSetting.Data = new SettingData
                {
                    SettingKey = settingKey,
                    SettingValue = settingValue,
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
        /// Writes one mouse flag. It reads the current settings data, changes only the field for
        /// the key, and stores the result, so the other two flags keep their values. The manager is
        /// checked before the value type.
        /// </summary>
        private SettingResponse SetRelativeMouseSetting(string settingKey, object? value)
        {
            var roSetting = new SettingResponse();
            try
            {
                var inputManager = _controller?.GetManager(_ccmSessionId, ManagerCategory.ManagerInput) as InputManager;
                if (inputManager == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Input manager not found for session {_ccmSessionId}.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                // Only a real bool is accepted, so a string such as true is rejected.
                if (value is not bool boolValue)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Invalid value type for setting '{settingKey}'. Expected a boolean value.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                var relativeMouseSettings = inputManager.RetrieveSettings();
                var settingsData = relativeMouseSettings.Get();
                // The support flags are not consulted here, so a write is attempted even when the
                // getter would report the control as hidden.
                switch (settingKey)
                {
                    case SettingKeys.InputUseRelativeMouse:
                        settingsData.RelativeMouseEnabledByUser = boolValue;
                        break;
                    case SettingKeys.InputConstrainMouse:
                        settingsData.ConstrainToWindow = boolValue;
                        break;
                    case SettingKeys.InputMouseScaling:
                        settingsData.ScaleMouseInput = boolValue;
                        break;
                    default:
                        throw new ArgumentException($"Unknown setting key: {settingKey}.");
                }
                // The changed data travels to StoreSettings in a new InputSettings object, not in
                // the object returned by RetrieveSettings.
                var inputSettings = new InputSettings();
                inputSettings.Set(settingsData);
                inputManager.StoreSettings(inputSettings);
                roSetting.Status = Status.Success;
                roSetting.Message = $"Stored '{settingKey}' with value: {boolValue}.";
                roSetting.Data = new SettingData{
                    SettingKey = settingKey,
                    SettingValue = boolValue,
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
    }
}
