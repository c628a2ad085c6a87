/*
 * Produces the install metadata header value as plain UTF-8 Base64 of a JSON object, not the
 * substituted Base64 used by GACSHybridUtility. GetInstallMetadata gathers five install values
 * through ReadInstallRegistryValue, which looks in HKLM, then HKCU, then uses a default. The
 * architecture comes from GetNormalizedArch, which falls back to the process architecture.
 * Problems are reported through the optional onError callback instead of being thrown, so a caller
 * always receives a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace AccountConfig
{
    /// <summary>
    /// Builds the Base64-encoded install metadata header that is sent on GACS config fetch requests.
    /// The metadata values are read from the install registry keys.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class GacsInstallMetadataHeader
    {
        /// <summary>
        /// The same subkey path is opened under both HKLM and HKCU.
        /// </summary>
        private const string InstallRegistryPath          = @"SOFTWARE\Obrotro\Install";
        private const string ValueCwaInstallSource        = "CwaInstallSource";
        private const string ValueCwaPolicyAtInstall      = "CwaPolicyAtInstall";
        private const string ValueCwaVersionAtInstall     = "CwaVersionAtInstall";
        private const string ValuePreviousCwaVersion      = "PreviousCwaVersion";
        private const string ValueCwaAutoUpdateEnabled    = "CwaAutoUpdateEnabled";
        private const string ValueCwaPackageType          = "CwaPackageType";
        
        public static string GetInstallMetadata(Action<string> onTrace = null, Action<string> onError = null)
        {
            try
            {
                // rolloutBehavior is true when the value is missing or reads "true" in any case,
                // and false for any other text. For example, "False" or "0" give false.
                var isAutoUpdateEnabled = ReadInstallRegistryValue(ValueCwaAutoUpdateEnabled, "true", onError)
                                              .Equals("true", StringComparison.OrdinalIgnoreCase);
                var installSource        = ReadInstallRegistryValue(ValueCwaInstallSource,    "Manual", onError);
                var installPolicy        = ReadInstallRegistryValue(ValueCwaPolicyAtInstall,  "None",   onError);
                var currentVersion       = ReadInstallRegistryValue(ValueCwaVersionAtInstall, "None",   onError);
                var previousVersion      = ReadInstallRegistryValue(ValuePreviousCwaVersion,  "None",   onError);
                var arch                 = GetNormalizedArch(onError);

                // The anonymous type's members become JSON keys in this order: rolloutBehavior as
                // a JSON boolean, then installSource, installPolicy, currentVersion,
                // previousVersion and arch as strings.
                var json = JsonConvert.SerializeObject(new
                {
                    rolloutBehavior    = isAutoUpdateEnabled,
                    installSource,
                    installPolicy,
                    currentVersion,
                    previousVersion,
                    arch
                });

                onTrace?.Invoke("Install metadata header JSON (pre-encode): " + json);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            }
            catch (Exception ex)
            {
                // Registry errors are already absorbed by ReadInstallRegistryValue, so this catch
                // handles serialisation or encoding failures. In that case the caller gets an
                // empty string instead of a header.
                onError?.Invoke($"Error occurred while building install metadata header: {ex}.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the HKLM value if it is a non-blank string, else the HKCU value under the same
        /// path, else defaultValue. Values of a non-string kind, such as a DWORD, read as null
        /// through "as string" and count as missing. The HKCU lookup sits inside the HKLM using
        /// block, so it still runs when the HKLM key is absent. An exception skips any remaining
        /// lookup and returns defaultValue.
        /// </summary>
        private static string ReadInstallRegistryValue(string valueName, string defaultValue, Action<string> onError)
        {
            try
            {
                using (var hklm = Registry.LocalMachine.OpenSubKey(InstallRegistryPath))
                {
                    if (hklm != null)
                    {
                        var hklmValue = hklm.GetValue(valueName) as string;
                        if (!string.IsNullOrWhiteSpace(hklmValue))
                        {
                            return hklmValue;
                        }
                    }

                    using (var hkcu = Registry.CurrentUser.OpenSubKey(InstallRegistryPath))
                    {
                        if (hkcu != null)
                        {
                            var hkcuValue = hkcu.GetValue(valueName) as string;
                            if (!string.IsNullOrWhiteSpace(hkcuValue))
                            {
                                return hkcuValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                onError?.Invoke($"Error reading install registry value '{valueName}': {ex}.");
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the normalised architecture string by reading <c>CwaPackageType</c> from the
        /// Obrotro Install registry key (falling back to the process bitness when the key is absent).
        /// </summary>
        private static string GetNormalizedArch(Action<string> onError)
        {
            // A null default means an absent or non-string value leads to the process-architecture
            // fallback.
            var rawPackageType = ReadInstallRegistryValue(ValueCwaPackageType, null, onError);
            if (!string.IsNullOrWhiteSpace(rawPackageType))
            {
                // Example: "X64" or "ARM64" in the registry become "x64" and "arm64". Other text
                // is passed through lowercased without checking.
                return rawPackageType.ToLowerInvariant();
            }

            // Fallback: derive from process architecture
            var osArch = RuntimeInformation.ProcessArchitecture;
            if (osArch == Architecture.X64)   return "x64";
            if (osArch == Architecture.Arm64) return "arm64";
            // Every other process architecture, including 32-bit Arm, is reported as "x86".
            return "x86";
        }
    }
}
