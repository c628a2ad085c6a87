/*
 * Fetch and discovery intervals are stored in seconds and returned in milliseconds, with built-in
 * defaults when absent. Timestamps are written by SetCurrentTimeForGacs and read by
 * GetLastUpdatedTime in one fixed text format, where DateTime.MinValue means none recorded. The
 * selected store record id can be read, set with read-back verification and retries, or deleted.
 * Exceptions are logged and absorbed, so each method returns a default value or false instead of
 * throwing. GetInstallMetadataHeaderValue hands header building to GacsInstallMetadataHeader with
 * tracer callbacks.
 */
using Dazzle;
using Dazzle.AppMonitor.PluginInstall;
using Dazzle.Logger;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Globalization;
using System.Runtime.Versioning;
using UpdaterServiceUtility.Models;

namespace AccountConfig
{
    /// <summary>
    /// Reads and writes GACS timing and store-selection values under SOFTWARE\Obrotro\Dazzle.
    /// Intervals come from HKLM, while timestamps and the selected store come from HKCU.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class GacsRegistryUtility
    {
        public const string DazzleRegistryPath = @"SOFTWARE\Obrotro\Dazzle";
        public const string GacsSettingsFetchIntervalInSecondsValue = "GacsSettingsFetchIntervalInSeconds";
        /// <summary>
        /// The default fetch interval is 30 * 60 * 1000 = 1,800,000 ms, which is 30 minutes.
        /// </summary>
        public const double GacsSettingsFetchIntervalInMS = 30 * 60 * 1000;
        public const string GacsDiscoveryRefreshIntervalInSecondsValue = "GacsDiscoveryRefreshIntervalInSeconds";
        /// <summary>
        /// The default discovery refresh interval is 24 * 60 * 60 * 1000 = 86,400,000 ms, which is
        /// one day.
        /// </summary>
        public const double GacsDiscoveryRefreshIntervalInMS = 24 * 60 * 60 * 1000;
        /// <summary>
        /// These are HKCU value names for timestamps, passed to GetLastUpdatedTime,
        /// SetCurrentTimeForGacs and DeleteLastUpdatedTimeForGacs.
        /// </summary>
        public const string LastGacsSettingsFetchTime = "LastGacsSettingsFetchTime";
        public const string LastGacsDiscoveryRefreshTime = "LastGacsDiscoveryRefreshTime";
        public const string GACSConfiguredStoreSRID = "GACSConfiguredStoreSRID";
        /// <summary>
        /// The format has second precision and no time zone. Writer and reader both apply it with
        /// the invariant culture, so the stored text parses back exactly.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// The HKLM value is converted to text and multiplied by 1000: a DWORD 900 becomes "900",
        /// then 900,000 ms. The default survives a missing key, a missing value or a parse
        /// exception, because the variable is assigned only after double.Parse succeeds. A value of
        /// 0 or below is returned as is.
        /// </summary>
        public static double GetGacsSettingsFetchIntervalInMS()
        {
            double gacsTimeIntervalInMs = GacsSettingsFetchIntervalInMS;
            try
            {
                using (var registryKey = Registry.LocalMachine.OpenSubKey(DazzleRegistryPath))
                {
                    if (registryKey != null)
                    {
                        var timeIntervalInSeconds = registryKey.GetValue(GacsSettingsFetchIntervalInSecondsValue);
                        registryKey.Close();

                        if (timeIntervalInSeconds != null)
                        {
                            gacsTimeIntervalInMs = double.Parse(timeIntervalInSeconds.ToString()) * 1000;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while reading GACS settings fetch interval from registry: {ex}.");
            }

            Tracer.DServices.Trace($"Timer interval for fetching GACS settings: {gacsTimeIntervalInMs / 1000} seconds.");
            return gacsTimeIntervalInMs;
        }
        /// <summary>
        /// Follows the same steps as GetGacsSettingsFetchIntervalInMS, but reads the discovery
        /// value and uses the one-day default. A registry value of 3600 gives 3,600,000 ms.
        /// </summary>
        public static double GetGacsDiscoveryRefreshIntervalInMS()
        {
            double gacsTimeIntervalInMs = GacsDiscoveryRefreshIntervalInMS;
            try
            {
                using (var registryKey = Registry.LocalMachine.OpenSubKey(DazzleRegistryPath))
                {
                    if (registryKey != null)
                    {
                        var timeIntervalInSeconds = registryKey.GetValue(GacsDiscoveryRefreshIntervalInSecondsValue);
                        registryKey.Close();

                        if (timeIntervalInSeconds != null)
                        {
                            gacsTimeIntervalInMs = double.Parse(timeIntervalInSeconds.ToString()) * 1000;
                        }
                    }
                }
            } catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while reading GACS discovery refresh interval from registry: {ex}.");
            }

            Tracer.DServices.Trace($"Timer interval for GACS discovery refresh: {gacsTimeIntervalInMs / 1000} seconds.");
            return gacsTimeIntervalInMs;
        }

        /// <summary>
        /// Returns DateTime.MinValue when the HKCU key or value is absent or blank, is not a string
        /// (the cast throws) or does not match DateTimeFormat. The parsed result has
        /// DateTimeKind.Unspecified and holds the local time written by SetCurrentTimeForGacs.
        /// </summary>
        public static DateTime GetLastUpdatedTime(string valueName)
        {
            var lastUpdatedTime = DateTime.MinValue;
            try
            {
                using (var registryKey = Registry.CurrentUser.OpenSubKey(DazzleRegistryPath))
                {
                    if (registryKey != null)
                    {
                        var dateTime = (string)registryKey.GetValue(valueName);
                        registryKey.Close();

                        if (!string.IsNullOrWhiteSpace(dateTime))
                        {
                            lastUpdatedTime = DateTime.ParseExact(dateTime, DateTimeFormat, CultureInfo.InvariantCulture);
                            Tracer.DServices.Trace($"{valueName} ({DateTimeFormat}): {dateTime}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while checking {valueName}: {ex}.");
            }
            return lastUpdatedTime;
        }

        /// <summary>
        /// Returns an empty string when the key is missing or reading fails. If the key exists
        /// without the value, it returns null, because GetValue gives null and the cast keeps it.
        /// </summary>
        public static string GetGACSConfiguredStoreSRID()
        {
            var gacsConfiguredStoreSRID = string.Empty;
            try
            {
                using (var registryKey = Registry.CurrentUser.OpenSubKey(DazzleRegistryPath))
                {
                    if (registryKey != null)
                    {
                        gacsConfiguredStoreSRID = (string)registryKey.GetValue(GACSConfiguredStoreSRID);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while reading GACSConfiguredStore value: {ex}");
            }
            Tracer.DServices.Trace("Value of GACS Configured Store - " + gacsConfiguredStoreSRID);

            return gacsConfiguredStoreSRID;
        }

        /// <summary>
        /// Makes up to three attempts with no delay between them. Each attempt opens or creates the
        /// HKCU key for writing, writes the id as a string, reads it back, and returns true only if
        /// the read-back equals storeSRID ignoring case. A null key, a mismatch or an exception
        /// moves on to the next attempt. After the third, a critical error is logged and false
        /// returned; a null storeSRID makes SetValue throw every time, so it ends in false.
        /// </summary>
        public static bool SetGACSConfiguredStoreSRID(string storeSRID)
        {
            const int maxRetries = 3;

            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    Tracer.GACS.Trace($"Set gacs configured service record id: {storeSRID} (attempt {attempt}/{maxRetries}).");
                    using (var registryKey = Registry.CurrentUser.CreateSubKey(DazzleRegistryPath, true))
                    {
                        if (registryKey is null)
                        {
                            Tracer.DServices.Error($"Failed to open/create registry key {DazzleRegistryPath} while setting GACSConfiguredStore (attempt {attempt}/{maxRetries}).");
                        }
                        else
                        {
                            registryKey.SetValue(GACSConfiguredStoreSRID, storeSRID, RegistryValueKind.String);

                            string verifyValue = registryKey.GetValue(GACSConfiguredStoreSRID) as string;
                            if (string.Equals(verifyValue, storeSRID, StringComparison.OrdinalIgnoreCase))
                            {
                                Tracer.DServices.Trace("Value of GACSConfiguredStore set and verified as " + storeSRID + ".");
                                return true;
                            }

                            Tracer.DServices.Error($"GACSConfiguredStore read-back mismatch (expected '{storeSRID}', got '{verifyValue}') on attempt {attempt}/{maxRetries}.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.DServices.Error($"Error occurred while setting the GACSConfiguredStore value (attempt {attempt}/{maxRetries}): {ex}");
                }
            }

            Tracer.GACS.AOLogCriticalError("Failed to reliably set GACSConfiguredStoreSRID to '{0}' after {1} attempts.", storeSRID, maxRetries);
            return false;
        }

        public static void DeleteGACSConfiguredStoreSRID()
        {
            try
            {
                using (var registryKey = Registry.CurrentUser.CreateSubKey(DazzleRegistryPath, true))
                {
                    // The value-name check comes first because DeleteValue with only a name throws
                    // when the value does not exist. CreateSubKey above creates the key if it is
                    // missing.
                    if (registryKey != null && registryKey.GetValueNames().Contains(GACSConfiguredStoreSRID))
                    {
                        registryKey.DeleteValue(GACSConfiguredStoreSRID);
                        registryKey.Close();
                        Tracer.DServices.Trace("GACSConfiguredStoreSRID deleted successfully.");
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while deleting {GACSConfiguredStoreSRID}: {ex}.");
            }
        }

        /// <summary>
        /// Writes DateTime.Now as local time in DateTimeFormat, which drops milliseconds.
        /// GetLastUpdatedTime parses it back.
        /// </summary>
        public static void SetCurrentTimeForGacs(string valueName)
        {
            try
            {
                using (var registryKey = Registry.CurrentUser.CreateSubKey(DazzleRegistryPath, true))
                {
                    if (registryKey != null)
                    {
                        var currentDateTime = DateTime.Now.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
                        registryKey.SetValue(valueName, currentDateTime, RegistryValueKind.String);
                        registryKey.Close();

                        Tracer.DServices.Trace(valueName + " update to " + currentDateTime + ".");
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while setting {valueName}: {ex}.");
            }
        }

        /// <summary>
        /// Builds the Base64 install metadata header for a tenant-initiated config fetch.
        /// Reads the install metadata from HKLM/HKCU Obrotro Install registry key, normalises
        /// the CPU architecture, and returns a Base64-encoded JSON string.
        /// </summary>
        public static string GetInstallMetadataHeaderValue()
        {
            // The trace callback receives the full JSON before encoding, and both callbacks go to
            // the GACS tracer.
            return GacsInstallMetadataHeader.GetInstallMetadata(
                msg => Tracer.GACS.Trace(msg),
                msg => Tracer.GACS.Error(msg));
        }

        /// <summary>
        /// Removing a timestamp makes the next GetLastUpdatedTime for that name return
        /// DateTime.MinValue. Nothing happens when the value is already absent.
        /// </summary>
        public static void DeleteLastUpdatedTimeForGacs(string valueName)
        {
            try
            {
                using (var registryKey = Registry.CurrentUser.CreateSubKey(DazzleRegistryPath, true))
                {
                    if (registryKey != null && registryKey.GetValueNames().Contains(valueName))
                    {
                        registryKey.DeleteValue(valueName);
                        registryKey.Close();
                        Tracer.DServices.Trace(valueName + " deleted successfully.");
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while deleting {valueName}: {ex}.");
            }
        }
    }
}
