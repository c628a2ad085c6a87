/*
 * Keeps a per-user JSON file of GACS store metadata so that hybrid mode launch flows can recognise
 * those stores. WriteHybridGACSStoreInfo keys a GACSMeta by its config URL and replaces the file
 * with that single entry. GetGACSHybridStoresInfo reads the map back for IsHybridGACSStorePresent
 * and IsHybridGACSStore, and DeleteGACSHybridStoresFile removes it. Every path comes from
 * GetGACSHybridStoresFilePath, and failures are logged and turned into null, false or no action
 * instead of being thrown. The class also logs the resolved GACS environment and channel and
 * converts strings to and from a substituted Base64 form.
 */
using Dazzle;
using Dazzle.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MeldeTo.CLI;
using System.Security.Principal;
using CtxUtils.CLI;
using UtilityDotNet;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using LibGacsClientService.Net;

namespace AccountConfig
{
    public static class GACSHybridUtility
    {
        private const string ObrotroReceiverStorageFolder = @"Obrotro\Receiver\Storage";
        private const string HybridGACSStoresFileName = "cwa_hybrid_gacs.json";
        private const string Single = "single";

        /// <summary>
        /// Check if configured GACS hybrid store is present.
        /// </summary>
        public static bool IsHybridGACSStorePresent()
        {
            try
            {
                Dictionary<string,GACSMeta> gacsMetaDict = GetGACSHybridStoresInfo();
                if (gacsMetaDict != null)
                {
                    // The result is true only when the file parsed to a map with at least one URL
                    // key. A missing file, unparsable JSON or a file holding just null all end in
                    // false.
                    return gacsMetaDict.Keys.Any();
                }
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"Error occurred while checking presence of GACS hybrid store: {ex}.");
            }

            return false;
        }

        /// <summary>
        /// Compares the provided config URL with the existing GACS configured store URLs.
        /// </summary>
        public static bool IsHybridGACSStore(string configUrl)
        {
            try
            {
                Dictionary<string, GACSMeta> gacsMetaDict = GetGACSHybridStoresInfo();
                if (gacsMetaDict != null)
                {
                    // The keys are copied with ToList, so the loop walks a fixed snapshot. Each
                    // key is compared inside its own try, so one malformed stored URL is logged
                    // and skipped without ending the search.
                    foreach (string gacsConfigUrl in gacsMetaDict.Keys.ToList())
                    {
                        try
                        {
                            String normalizedFileConfigUrl = new Uri(gacsConfigUrl).ToString();
                            // A null or invalid configUrl throws here on every pass. Each failure
                            // is logged, and the method then falls through to false.
                            String normalizedStoreConfigUrl = new Uri(configUrl).ToString();

                            // Both sides are passed through Uri, trailing slashes are trimmed and
                            // case is ignored. A stored URL ending in '/' therefore matches a
                            // config URL without it, as do URLs that differ only in letter case.
                            if (String.Equals(normalizedFileConfigUrl.TrimEnd('/'), normalizedStoreConfigUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Tracer.GACS.Error($"Error occurred while comparing GACS config URLs: {ex}.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"Error occurred while checking for GACS hybrid store: {ex}.");
            }

            return false;
        }

        /// <summary>
        /// Get Global App Configuration Service configured stores info saved for the Global App Configuration Service configured stores selected in non-hybrid mode
        /// for hybrid mode session launch flows.
        /// </summary>
        public static Dictionary<string, GACSMeta> GetGACSHybridStoresInfo()
        {
            try
            {
                string gacsStoresFilePath = GetGACSHybridStoresFilePath();

                // A missing file and a read or parse failure both return null, so callers cannot
                // tell the two apart.
                if (!File.Exists(gacsStoresFilePath))
                {
                    Tracer.GACS.Trace("File not found at path: " + gacsStoresFilePath + ".");
                    return null;
                }

                // The file holds a JSON object whose property names are config URLs and whose
                // values are GACSMeta objects in their short-key form.
                return JsonConvert.DeserializeObject<Dictionary<string, GACSMeta>>(File.ReadAllText(gacsStoresFilePath));
            }
            catch (Exception ex)
            {
                // The short message goes to the user activity log, and the full exception goes to
                // the error trace.
                Tracer.GACS.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityGACS} " +
                    $"Error occurred while retrieving Global App Configuration Service configured stores file for hybrid mode session launch flows: {ex.Message}.");
                Tracer.GACS.Error($"Error occurred while retrieving GACS hybrid stores info: {ex}.");
            }
            return null;
        }

        /// <summary>
        /// Chooses the URL that identifies a store: WorkspaceURL when it is non-empty, otherwise
        /// StoreFrontURL exactly as stored, which may itself be null or empty. A null argument
        /// gives an empty string. WriteHybridGACSStoreInfo uses the result as the file key and
        /// skips the write when the result is empty.
        /// </summary>
        public static string GetConfigURLFromGACSMetaData(GACSMeta gacsMedata)
        {
            if (gacsMedata == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(gacsMedata?.WorkspaceURL))
            {
                return gacsMedata?.StoreFrontURL;
            }

            return gacsMedata?.WorkspaceURL;
        }


        /// <summary>
        /// Writes GACS configured service records for the Global App Configuration Service configured stores selected in non-hybrid mode
        /// for the hybrid mode session launch flow.
        /// </summary>
        public static void WriteHybridGACSStoreInfo(GACSMeta gacsMetaData)
        {
            try
            {
                string configUrl = GetConfigURLFromGACSMetaData(gacsMetaData);
                if (string.IsNullOrEmpty(configUrl))
                {
                    Tracer.GACS.Error("Config url is empty, skipping writing to file.");
                    return;
                }
                
                // The file is replaced, not merged. After each write it holds only this one store,
                // so writing a second store drops the first.
                string json = JsonConvert.SerializeObject(new Dictionary<string, GACSMeta> { { configUrl, gacsMetaData } });

                if (string.IsNullOrWhiteSpace(json))
                {
                    Tracer.GACS.Error("Hybrid GACS metadata is null or empty, skipping writing to file.");
                    return;
                }

                string fileFullPath = GetGACSHybridStoresFilePath();
                if (string.IsNullOrWhiteSpace(fileFullPath))
                {
                    Tracer.GACS.Error("Hybrid GACS file path is null or empty, skipping writing to file.");
                    return;
                }

                string directory = Path.GetDirectoryName(fileFullPath);
                // The folder is created first because File.WriteAllText does not create missing
                // directories, and the first write on a new profile would otherwise fail.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(fileFullPath, json);
                Tracer.GACS.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityGACS +
                    " Successfully saved information in Global App Configuration Service configured stores file for the hybrid mode session launches.");
                Tracer.GACS.Trace($"Hybrid GACS store info successfully written to {fileFullPath} for configURL: {configUrl}.");
            }
            catch (Exception ex)
            {
                Tracer.GACS.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityGACS} " +
                    $"Error occurred while writing information in Global App Configuration Service configured stores file for hybrid mode session launches: {ex.Message}.");
                Tracer.GACS.Error($"Exception occurred while writing hybrid GACS store info: {ex}");
            }
        }

        /// <summary>
        /// Returns an empty string if building the path throws. Callers then treat the file as
        /// absent: File.Exists is false, and writes and deletes are skipped.
        /// </summary>
        private static string GetGACSHybridStoresFilePath()
        {
            String filePath = String.Empty;

            try
            {
                // Resolves to %LOCALAPPDATA%\Obrotro\Receiver\Storage\cwa_hybrid_gacs.json, so
                // the file is per user.
                filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    ObrotroReceiverStorageFolder, HybridGACSStoresFileName);
            }
            catch (Exception ex)
            {
                Tracer.GACS.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityGACS} " +
                    $"Error occurred while constructing Global App Configuration Service configured stores file path for hybrid mode session launches: {ex.Message}.");
                Tracer.GACS.Error($"Error occurred while getting hybrid GACS stores json file path: {ex}.");
            }
            
            Tracer.GACS.Trace("Hybrid GACS stores json file path: " + (filePath ?? String.Empty) + ".");
            return filePath;
        }

        public static void DeleteGACSHybridStoresFile()
        {
            try
            {
                string filePath = GetGACSHybridStoresFilePath();
                // Deleting a file that is not there is a quiet no-op, not an error.
                if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                    Tracer.GACS.Trace($"GACS hybrid stores json file ({filePath}) deleted successfully.");
                    Tracer.GACS.AOLogUserActivityInfo($"{Config.SupportabilityPrefix}{Config.SupportabilityGACS} " +
                        $"GACS hybrid stores json file ({filePath}) deleted successfully.");
                }
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error($"Error occurred while deleting GACS hybrid stores json file: {ex}.");
                Tracer.GACS.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityGACS} " +
                    $"Error occurred while deleting GACS hybrid stores json file: {ex}.");
            }
        }

        /// <summary>
        /// Resolves the environment through GacsConfigurationHelper without a logger delegate. It
        /// records the result in the GACS trace and through Log.LogInfoWithAOT, then returns it
        /// unchanged.
        /// </summary>
        public static GacsEnvironmentCLI GetGacsEnvironment()
        {
            var environment = GacsConfigurationHelper.ResolveGacsEnvironment((ICtxUtilsLoggerDelegateCLI)null);
            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS environment: {environment}");
            return environment;
        }

        public static GacsChannelCLI GetGacsChannel()
        {
            // Both the identity and the logger delegate are passed as null; the resolved channel
            // is logged and returned unchanged.
            var channel = GacsConfigurationHelper.ResolveGacsChannel((WindowsIdentity)null, (ICtxUtilsLoggerDelegateCLI)null);
            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"GACS channel: {channel}");
            return channel;
        }

        /// <summary>
        /// Undoes the substitutions made by ObrotroBase64Encode: '_' becomes '+', '!' becomes '/',
        /// '-' becomes '='. Input that is not valid Base64 after this throws FormatException to the
        /// caller.
        /// </summary>
        public static string ObrotroBase64Decode(string base64Encoded)
        {
            // base64Encoded must not be null, because Replace is called before decoding. Example:
            // "aGk-" becomes "aGk=" and decodes to "hi".
            byte[] data = Convert.FromBase64String(base64Encoded.Replace("_", "+").Replace("!", "/").Replace("-", "="));
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Produces standard Base64 of the UTF-8 bytes, then swaps '+' for '_', '/' for '!' and '='
        /// for '-'. Example: "hi" encodes to "aGk=" and is returned as "aGk-". The swap is
        /// reversible because standard Base64 never contains '_', '!' or '-'.
        /// </summary>
        public static string ObrotroBase64Encode(string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str)).Replace("+", "_").Replace("/", "!").Replace("=", "-");
        }
    }
}
