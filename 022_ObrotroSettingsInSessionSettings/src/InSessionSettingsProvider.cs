/*
 * Implements ISettingsProvider for one session by routing string keys to the getter and setter
 * methods spread across this class. The constructor reads the session ID, type and name from the
 * helper factory and initializes the CcmSdk. It then creates one Controller with USB, input and
 * webcam managers for that session, derives the per-feature session names and builds the desktop
 * settings objects. Every later call relies on this state. The supported keys appear in
 * GetSupportedSettingKeys, SupportsSetting and both dispatch switches, which must stay aligned.
 */
using System;
using System.Collections.Generic;
using Obrotro.CCM.ClientLibrary;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager;
using Obrotro.Settings.Common.Models.Constants;
using Obrotro.Settings.Common.Models.Enums;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Common.Models.System;
using Obrotro.Settings.Common.Services;
using Obrotro.Settings.Common.SettingsProvider;
using Obrotro.Settings.Library;

namespace Obrotro.Settings.InSessionSettingsProvider
{
    /// <summary>
    /// Provides access to in-session redirection capabilities from Windows Client Core Manager (CCM).
    /// </summary>
    public sealed partial class InSessionSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Holds the display mode and is built from the session ID.
        /// </summary>
        private readonly DesktopSettings _desktopSettings;
        /// <summary>
        /// Holds the artificial monitor layout and is built from _sessionName rather than the ID.
        /// </summary>
        private readonly PerDesktopSettings _perDesktopSettings;
        /// <summary>
        /// Not readonly so the finalizer can clear it. The setting methods reach it with ?. and
        /// treat null the same as a missing manager.
        /// </summary>
        private Controller? _controller;
        /// <summary>
        /// Session ID passed to every CcmSdk call and every manager lookup.
        /// </summary>
        private readonly uint _ccmSessionId;
        private readonly SessionType _sessionType;
        private readonly string _sessionName;
        /// <summary>
        /// Audio registry subkey name, set by InitializeSessionName from the client name reported
        /// by CcmSdk.
        /// </summary>
        private string _sessionName_Audio;
        /// <summary>
        /// Registry value name for the webcam choice and policy: _sessionName when not blank,
        /// otherwise the CcmSdk client name.
        /// </summary>
        private string _sessionName_Webcam;
        /// <summary>
        /// Optional host callbacks, used only by the USB redirect setter to request a delayed
        /// refresh of the device list.
        /// </summary>
        private readonly ISettingsProviderCallbacks? _callbacks;
        public const string RegKey_AudioSettings = @"SOFTWARE\Obrotro\Audio";
        public const string RegKeyName_DefaultAudioInput = "PreferredAudioRecordingDevice";
        public const string RegKeyName_DefaultAudioOutput = "PreferredAudioPlaybackDevice";
        public const string RegKeyName_NoiseSuppressionLevel = "NoiseSuppressionLevel";
        private const string RegKey_WebcamSettings = @"SOFTWARE\Obrotro\HDXRealTime";
        private const string RegKey_WebcamDevices = @"SOFTWARE\Obrotro\HDXRealTime\WebCams";
        private const string RegKey_WebcamPolicies = @"SOFTWARE\Obrotro\HDXRealTime\Policies";
        private const string RegKey_MultimediaPolicy = @"SOFTWARE\Obrotro\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Multimedia";
        private const string RegKeyName_EnableWebcamSelection = "enableClientWebcamSelection";
        private const string RegKeyName_SpeedScreenMMA = "SpeedScreenMMA";
        private const string RegKeyName_DisableBackgroundEffectFilter = "DisableBackgroundEffectFilter";
        private const string RegKeyName_EnforceBackgroundEffect = "EnforceBackgroundEffect";

        /// <summary>
        /// Order matters here. _sessionName must be set before InitializeSessionName,
        /// CcmSdk.Initialize runs before the Controller is created, and the managers are added
        /// before any setting method looks them up. Exceptions from any step reach the caller.
        /// </summary>
        public InSessionSettingsProvider(ISettingsHelperServicesFactory serviceFactory)
        {
            ArgumentNullException.ThrowIfNull(serviceFactory);
            
            // Initialize member variables using the session info from the factory
            var sessionInfo = serviceFactory.GetSessionInfo();
            _callbacks = serviceFactory.GetSettingsProviderCallbacks();
            _ccmSessionId = sessionInfo.SessionId;
            _sessionType = sessionInfo.SessionType;
            _sessionName = sessionInfo.SessionName;

            // Initialize CCM SDK and window manager
            CcmSdk.Initialize();
            _controller = new Controller();
            // The second argument is true only for the SpeedScreenSessionTypeTransport session
            // type, and the window handle passed is zero.
            _controller.Initialize(IntPtr.Zero, _sessionType == SessionType.SpeedScreenSessionTypeTransport);

            // Create USB, Webcam and Input managers
            _controller.AddManager(_ccmSessionId, ManagerCategory.ManagerUSB);
            _controller.AddManager(_ccmSessionId, ManagerCategory.ManagerInput);
            _controller.AddManager(_ccmSessionId, ManagerCategory.ManagerWC);

            InitializeSessionName();

            // Initialize settings objects
            _desktopSettings = new DesktopSettings(_ccmSessionId);
            // Built from the session name, whereas DesktopSettings is built from the session ID.
            _perDesktopSettings = new PerDesktopSettings(_sessionName);

            // Set the window title in the hosting process
            CcmSdk.GetIcaProfileString(_ccmSessionId, CCMIcaProfileStringOption.CCM_ICA_PROFILE_WINDOW_TITLE, out var sWindowTitle);
            // A null title from the SDK is replaced with an empty string before the factory
            // receives it.
            sWindowTitle ??= string.Empty;
            serviceFactory.SetWindowTitle(sWindowTitle);
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected. It removes every manager from
        /// the controller, clears the field and releases the SDK.
        /// </summary>
        ~InSessionSettingsProvider()
        {
            _controller?.RemoveAll();
            _controller = null;
            CcmSdk.Release();
        }

        /// <summary>
        /// Retrieves the value of a setting identified by the specified key.
        /// </summary>
        /// <param name="key">The unique identifier of the setting to retrieve.</param>
        /// <returns>A response holding the value of the specified setting, or a failure response if the setting is not supported.</returns>
        public SettingResponse GetSetting(string key)
        {
            // Unknown keys return Failure instead of throwing. UsbDeviceRedirect is listed as
            // supported but answers Failure here, so it can only be written.
            SettingResponse retVal = key switch
            {
                SettingKeys.InputUseRelativeMouse => GetInputRelativeMouse(),
                SettingKeys.InputConstrainMouse => GetInputConstraintMouse(),
                SettingKeys.InputMouseScaling => GetInputMouseScaling(),
                SettingKeys.SecurityPermissionFiles => GetSecurityPermissionFiles(),
                SettingKeys.SecurityPermissionTwain => GetSecurityPermissionTwain(),
                SettingKeys.SecurityPermissionMicWebcam => GetSecurityPermissionMicWebcam(),
                SettingKeys.GraphicsArtificialMonitorLayout => GetGraphicsArtificialMonitorLayout(),
                SettingKeys.GraphicsDisplayMode => GetGraphicsDisplayMode(),
                SettingKeys.AudioInputDevice => GetAudioInputDevice(),
                SettingKeys.AudioOutputDevice => GetAudioOutputDevice(),
                SettingKeys.AudioNoiseSuppression => GetAudioNoiseSuppression(),
                SettingKeys.WebcamDevice => GetWebcamDevice(),
                SettingKeys.WebcamBackgroundBlur => GetWebcamBackgroundBlur(),
                SettingKeys.UsbConnectOnStartup => GetUsbConnectOnStartup(),
                SettingKeys.UsbConnectOnInsert => GetUsbConnectOnInsert(),
                SettingKeys.UsbDevicesList => GetUsbDevicesList(),
                SettingKeys.UsbDeviceRedirect => new SettingResponse
                {
                    Status = Status.Failure,
                    Message = $"Setting '{key}' not supported",
                    Data = null
                },
                _ => new SettingResponse
                {
                    Status = Status.Failure,
                    Message = $"Setting '{key}' not supported",
                    Data = null
                }
            };
            return retVal;
        }

        /// <summary>
        /// Returns the collection of all supported setting keys.
        /// </summary>
        /// <returns>An enumerable collection of setting keys.</returns>
        public IEnumerable<string> GetSupportedSettingKeys()
        {
            // Returns a new array of 17 keys on each call, the same keys for which SupportsSetting
            // returns true.
            return new[] {
                SettingKeys.InputUseRelativeMouse,
                SettingKeys.InputConstrainMouse, 
                SettingKeys.InputMouseScaling,
                SettingKeys.SecurityPermissionFiles,
                SettingKeys.SecurityPermissionTwain,
                SettingKeys.SecurityPermissionMicWebcam,
                SettingKeys.GraphicsArtificialMonitorLayout,
                SettingKeys.GraphicsDisplayMode,
                SettingKeys.AudioInputDevice,
                SettingKeys.AudioOutputDevice,
                SettingKeys.AudioNoiseSuppression,
                SettingKeys.WebcamDevice,
                SettingKeys.WebcamBackgroundBlur,
                SettingKeys.UsbConnectOnStartup,
                SettingKeys.UsbConnectOnInsert,
                SettingKeys.UsbDevicesList,
                SettingKeys.UsbDeviceRedirect
            };
        }

        /// <summary>
        /// Sets the value of a setting identified by the specified key.
        /// </summary>
        /// <param name="key">The unique identifier of the setting to update.</param>
        /// <param name="value">The new value to assign to the setting.</param>
        /// <returns>A <see cref="SettingResponse"/> that indicates whether the setting was updated or failed.</returns>
        public SettingResponse SetSetting(string key, object? value)
        {
            // Every supported key has a setter case, including UsbDevicesList, and unknown keys
            // return Failure.
            SettingResponse retVal = key switch
            {
                SettingKeys.InputUseRelativeMouse => SetInputRelativeMouse(value),
                SettingKeys.InputConstrainMouse => SetInputConstraintMouse(value),
                SettingKeys.InputMouseScaling => SetInputMouseScaling(value),
                SettingKeys.SecurityPermissionFiles => SetSecurityPermissionFiles(value),
                SettingKeys.SecurityPermissionTwain => SetSecurityPermissionTwain(value),
                SettingKeys.SecurityPermissionMicWebcam => SetSecurityPermissionMicWebcam(value),
                SettingKeys.GraphicsArtificialMonitorLayout => SetGraphicsArtificialMonitorLayout(value),
                SettingKeys.GraphicsDisplayMode => SetGraphicsDisplayMode(value),
                SettingKeys.AudioInputDevice => SetAudioInputDevice(value),
                SettingKeys.AudioOutputDevice => SetAudioOutputDevice(value),
                SettingKeys.AudioNoiseSuppression => SetAudioNoiseSuppression(value),
                SettingKeys.WebcamDevice => SetWebcamDevice(value),
                SettingKeys.WebcamBackgroundBlur => SetWebcamBackgroundBlur(value),
                SettingKeys.UsbConnectOnStartup => SetUsbConnectOnStartup(value),
                SettingKeys.UsbConnectOnInsert => SetUsbConnectOnInsert(value),
                SettingKeys.UsbDevicesList => SetUsbDevicesList(value),
                SettingKeys.UsbDeviceRedirect => SetUsbDeviceRedirect(value),
                _ => new SettingResponse
                {
                    Status = Status.Failure,
                    Message = $"Setting '{key}' not supported",
                    Data = null
                }
            };
            return retVal;
        }

        /// <summary>
        /// Determines whether the service supports a setting identified by the specified key.
        /// </summary>
        /// <param name="key">The unique identifier of the setting to check for support.</param>
        /// <returns><see langword="true"/> if the service supports the setting with the specified key; otherwise; <see langword="false"/>.</returns>
        public bool SupportsSetting(string key)
        {
            // True exactly for the 17 keys returned by GetSupportedSettingKeys, even where
            // GetSetting answers Failure.
            bool retVal = key switch
            {
                SettingKeys.InputUseRelativeMouse => true,
                SettingKeys.InputConstrainMouse => true,
                SettingKeys.InputMouseScaling => true,
                SettingKeys.SecurityPermissionFiles => true,
                SettingKeys.SecurityPermissionTwain => true,
                SettingKeys.SecurityPermissionMicWebcam => true,
                SettingKeys.GraphicsArtificialMonitorLayout => true,
                SettingKeys.GraphicsDisplayMode => true,
                SettingKeys.AudioInputDevice => true,
                SettingKeys.AudioOutputDevice => true,
                SettingKeys.AudioNoiseSuppression => true,
                SettingKeys.WebcamDevice => true,
                SettingKeys.WebcamBackgroundBlur => true,
                SettingKeys.UsbConnectOnStartup => true,
                SettingKeys.UsbConnectOnInsert => true,
                SettingKeys.UsbDevicesList => true,
                SettingKeys.UsbDeviceRedirect => true,
                _ => false
            };
            return retVal;
        }

    }
}
