using System;
using Obrotro.Diagnostics.Tracing;
using Obrotro.CDF.Interface;
using MeldeTo.CLI;
using LibGacsClientService.Net;
using Microsoft.Win32;

namespace Obrotro.Features
{
    /// <summary>
    /// Read-only check that reports whether a feature should be treated as enabled.
    /// Never writes any source of truth (registry, GACS, or code defaults).
    /// </summary>
    public static class FeatureCheck
    {
        /// <summary>
        /// Reports whether the backend-driven Settings re-skin UI should be used.
        /// </summary>
        public static bool IsNewSettingsUIEnabled() => IsEnabled(NewSettingsUI);

        /// <summary>
        /// Read-only hierarchy: feature flag gate -> precedence (GPO > GACS pref > code default).
        /// </summary>
        private static bool IsEnabled(Feature feature)
        {
            // Runtime kill-switch from the existing feature-flag DLL.
            if (!IsFeatureFlagEnabled(feature))
            {
                // The flag gate runs before any policy, so neither the registry nor GACS can turn
                // on a feature whose flag is off.
                return false;
            }

            // Administrative GPO wins, machine-wide first then per-user.
            if (TryGetDwordFromHklmThenHkcu(feature.GpoRegKey, feature.GpoValueName, out bool gpoValue))
            {
                return gpoValue;
            }

            // User/admin overridable GACS preference.
            if (TryGetGacsFlag(feature, out bool gacsValue))
            {
                return gacsValue;
            }

            // Code default when nothing is configured.
            return feature.DefaultWhenUnconfigured;
        }

        private static bool IsFeatureFlagEnabled(Feature feature)
        {
            try
            {
                return feature.FeatureFlag();
            }
            catch (Exception ex)
            {
                MyTraceModule.TraceError($"Exception while reading the {feature.Name} feature flag: {ex.Message}");
                // A flag that throws counts as off, which disables the feature whatever policy
                // says.
                return false;
            }
        }

        private static bool TryGetGacsFlag(Feature feature, out bool value)
        {
            value = false;
            try
            {
                GacsClientService.Init(null, "", true);

                GacsGetSettingResultCLI<bool> res = GacsClientService.SharedService().GetBoolSetting(feature.GacsCategory, feature.GacsSettingName, null);
                // A null or unsuccessful result counts as unconfigured, leaving the decision to
                // the code default.
                if (res?.IsSuccess == true)
                {
                    // If a successful result has no value, the throw here is caught and the code
                    // default applies.
                    value = res.SettingValue!.Value;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                MyTraceModule.TraceError($"Exception while reading GACS setting {feature.GacsCategory}\\{feature.GacsSettingName}: {ex.Message}");
                return false;
            }
        }

        private static bool TryGetDwordFromHklmThenHkcu(string subKey, string valueName, out bool value)
        {
            value = false;

            // HKLM before HKCU so machine GPO outranks user GPO.
            RegistryKey?[] hives = new RegistryKey?[] { Registry.LocalMachine, Registry.CurrentUser };
            foreach (RegistryKey? hive in hives)
            {
                try
                {
                    using RegistryKey? key = hive?.OpenSubKey(subKey);
                    object? raw = key?.GetValue(valueName);
                    if (raw == null)
                    {
                        // A missing key or value in HKLM falls through to HKCU. If both lack it,
                        // no policy is set.
                        continue;
                    }

                    // Decode with Convert.ToInt32 (never cast).
                    value = Convert.ToInt32(raw) != 0;
                    // Any nonzero value counts as enabled, e.g. 2 gives true and 0 gives false.
                    return true;
                }
                catch (Exception ex)
                {
                    // A read or conversion failure in one hive is logged, and the next hive is
                    // still tried.
                    MyTraceModule.TraceError($"Exception while reading {subKey}\\{valueName}: {ex.Message}");
                }
            }

            return false;
        }

        private static readonly Feature NewSettingsUI = new Feature
        {
            Name = "NewSettingsUI",
            FeatureFlag = () => Obrotro.FeatureFlagsWrapper.FeatureFlagHelper.isNewSettingsUIEnabled(),
            GpoRegKey = @"SOFTWARE\Policies\Obrotro\Settings",
            GpoValueName = "EnableNewSettingsUI",
            GacsCategory = "root",
            GacsSettingName = "enableNewSettingsUI",
            DefaultWhenUnconfigured = true,
        };

        private sealed class Feature
        {
            public string Name { get; set; } = string.Empty;
            /// <summary>
            /// Without its own delegate the flag reads false, so such a feature is never enabled.
            /// </summary>
            public Func<bool> FeatureFlag { get; set; } = () => false;
            public string GpoRegKey { get; set; } = string.Empty;
            public string GpoValueName { get; set; } = string.Empty;
            public string GacsCategory { get; set; } = string.Empty;
            public string GacsSettingName { get; set; } = string.Empty;
            public bool DefaultWhenUnconfigured { get; set; }
        }
    }
}
