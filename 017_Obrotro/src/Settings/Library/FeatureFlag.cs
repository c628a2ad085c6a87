/*
 * Builds feature switches when FeatureFlags is first used and exposes each one's value as
 * IsEnabled. Production flags use a machine policy value first, then a user policy value, then a
 * supplied callback. If reading the registry throws, the callback decides. Development flags read
 * one per-user registry value and use a default when it is absent or reading fails.
 */
using System;
using Obrotro.Diagnostics.Tracing;
using Microsoft.Win32;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Flags used for behaviour switching, during dev, and GPO setting for production.
    /// </summary>
    public static class FeatureFlags
    {
        /// <summary>
        /// Static readonly, so each value is fixed when the class initializes; a policy change is
        /// only seen by a new process.
        /// </summary>
        public static readonly FeatureFlag.Production ConnectionStrengthIndicator = new("Toolbar", "Connection", FeatureFlagsWrapper.FeatureFlagHelper.isConnectionStrengthIndicatorEnabled);
        /// <summary>
        /// Enabled unless the user's development feature key holds a value under this name.
        /// </summary>
        public static readonly FeatureFlag.DevelopmentOnly ConnectionStrengthIndicatorNotification = new(true, "ConnectionStrengthIndicator_EnableNotifications");

        public static readonly FeatureFlag.Production InSessionReconnectEnabled = new("DesktopViewer", "InSessionReconnectEnabled", FeatureFlagsWrapper.FeatureFlagHelper.isInSessionReconnectEnabled);
    }

    public class FeatureFlag
    {
        public class Production
        {
            public bool IsEnabled { get; }

            /// <summary>
            /// The value is computed once and traced, so the log records each flag's outcome.
            /// </summary>
            public Production(string policyRegistryKey, string policyRegistryValue, Func<bool> featureFlagRetriever) {
                IsEnabled = IsFeatureFlagEnabled(policyRegistryKey, policyRegistryValue, featureFlagRetriever);
                TraceModule<MyTraceModuleInstaller>.AoTraceImportantInfo($"Feature flag {policyRegistryKey}/{policyRegistryValue} is set to {IsEnabled}");
            }

            private static bool IsFeatureFlagEnabled(string policyRegistryKey, string policyRegistryValue, Func<bool> featureFlagRetriever)
            {
                // Machine policy overrides user policy, and the callback is consulted only when
                // neither has a value. For example, machine unset and user false gives false
                // whatever the callback returns.
                try {
                    var adminGpo = ReadAdminGPOFromRegistry(policyRegistryKey, policyRegistryValue);
                    if (adminGpo != null) return (bool)adminGpo;

                    var userGpo = ReadUserGPOFromRegistry(policyRegistryKey, policyRegistryValue);
                    if (userGpo != null) return (bool)userGpo;

                    return featureFlagRetriever();
                } catch (Exception ex) {
                    // Any registry exception is traced and the callback's answer is used instead.
                    TraceModule<MyTraceModuleInstaller>.AoTraceImportantError($"Failed to fetch feature flag: {ex.Message}");
                    return featureFlagRetriever();
                }
            }

            private static bool? ReadAdminGPOFromRegistry(string policyRegistryKey, string policyRegistryValue)
            {
                // The key path is the same under both hives, so only the hive decides which policy
                // level is read.
                using (var subKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Policies\\Obrotro\\ICA Client\\" + policyRegistryKey))
                    return RegistryHelper.ReadBool(subKey, policyRegistryValue);
            }

            private static bool? ReadUserGPOFromRegistry(string policyRegistryKey, string policyRegistryValue)
            {
                using (var subKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Policies\\Obrotro\\ICA Client\\" + policyRegistryKey))
                    return RegistryHelper.ReadBool(subKey, policyRegistryValue);
            }
        }

        public class DevelopmentOnly
        {
            public bool IsEnabled { get; }

            public DevelopmentOnly(bool defaultValue, string registryValueName)
            {
                try
                {
                    // Opened read-only; when ReadBool yields no value, defaultValue is used.
                    using (var subKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Obrotro\\Receiver\\Feature", false))
                        IsEnabled = RegistryHelper.ReadBool(subKey, registryValueName) ?? defaultValue;
                }
                catch (Exception)
                {
                    TraceModule<MyTraceModuleInstaller>.AoTraceImportantError($"Failed to fetch feature flag: {registryValueName}, using defaultValue, {defaultValue}");
                    IsEnabled = defaultValue;
                }
            }
        }
    }
}
