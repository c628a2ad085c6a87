/*
 * Reports which plugins from a GACS plugin list are installed, as a JSON array of name and version
 * pairs. GetInstalledGacsPluginInfo takes the list from FetchGacsPlugins and splits each detect
 * rule into tokens. By the first token, it looks up the version either through Windows Installer
 * by upgrade code or from a registry value. Plugins with a non-blank version are collected and
 * serialised. An empty string means no plugin list or a thrown exception; an empty JSON array
 * means nothing installed was found.
 */
using Dazzle;
using Dazzle.AppMonitor.Helper;
using Dazzle.AppMonitor.Model;
using Dazzle.AppMonitor.PluginInstall;
using Dazzle.Logger;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using UpdaterServiceUtility.Models;

namespace AccountConfig
{
    [SupportedOSPlatform("windows")]
    public static class InstalledGacsPluginInfo
    {
        /// <summary>
        /// UpgradeCode and RegKey are first-token keywords, matched ignoring case. VersionString is
        /// the Windows Installer product property read as the version.
        /// </summary>
        private const string UpgradeCodeText = "UpgradeCode";
        private const string RegKeyText = "RegKey";
        private const string VersionString = "VersionString";

        public static string GetInstalledGacsPluginInfo()
        {
            var installedPlugins = new List<PluginInfo>();
            var serializedPluginInfo = string.Empty;
            try
            {
                var gacsPlugins = FetchGacsPlugins();
                if (gacsPlugins == null)
                {
                    Tracer.DServices.Trace("GACS plugin settings not found.");
                    return serializedPluginInfo;
                }

                var tempInfo = string.Join(",", gacsPlugins.Select(au => au.PluginName + ":" + au.PluginSettings.DetectRule));
                Tracer.DServices.Trace("Plugin name and detect rule: " + tempInfo + ".");


                // Splitting on ':' and both quote characters, with empty entries removed, turns
                // UpgradeCode:'X' into [UpgradeCode, X]. It turns RegKey:'SOFTWARE\A':x:'Ver' into
                // [RegKey, SOFTWARE\A, x, Ver].
                char[] detectRuleDelimiters = { ':', '"', '\'' };
                foreach (var plugin in gacsPlugins)
                {
                    var detectRule = plugin.PluginSettings.DetectRule;
                    if (!string.IsNullOrWhiteSpace(detectRule))
                    {

                        var detectRuleInfoList = detectRule.Split(detectRuleDelimiters, StringSplitOptions.RemoveEmptyEntries).ToList();
                        // An UpgradeCode rule needs only the keyword and the code; any further
                        // tokens are ignored.
                        if (UpgradeCodeText.Equals(detectRuleInfoList[0], StringComparison.OrdinalIgnoreCase) && detectRuleInfoList.Count >= 2)
                        {
                            var pluginVersion = GetProductVersionUsingUpgradeCode(detectRuleInfoList[1]);
                            if (string.IsNullOrWhiteSpace(pluginVersion))
                            {
                                Tracer.DServices.Trace(plugin.PluginName + " is not installed.");
                            }
                            else
                            {
                                Tracer.DServices.Trace(plugin.PluginName + " (" + pluginVersion + ") is installed.");
                                installedPlugins.Add(new PluginInfo
                                {
                                    Name = plugin.PluginName,
                                    Version = pluginVersion
                                });
                            }
                        }

                        // A RegKey rule needs four tokens: token 1 is the subkey path and token 3
                        // is the value name. Token 2 is not read.
                        if (RegKeyText.Equals(detectRuleInfoList[0], StringComparison.OrdinalIgnoreCase) && detectRuleInfoList.Count >= 4)
                        {
                            var pluginVersion = GetProductVersionUsingRegKey(detectRuleInfoList);
                            if (string.IsNullOrWhiteSpace(pluginVersion))
                            {
                                Tracer.DServices.Trace(plugin.PluginName + " is not installed.");
                            }
                            else
                            {
                                Tracer.DServices.Trace(plugin.PluginName + " (" + pluginVersion + ") is installed.");
                                installedPlugins.Add(new PluginInfo
                                {
                                    Name = plugin.PluginName,
                                    Version = pluginVersion
                                });
                            }
                        }
                    }

                }

                // With no installed plugin found, this produces an empty JSON array rather than an
                // empty string.
                serializedPluginInfo = JsonConvert.SerializeObject(installedPlugins);
            }
            catch (Exception ex)
            {
                Tracer.Controller.Error($"Error occured while checking installed FTU plugins: {ex}");
            }
            Tracer.DServices.Trace("Serialized plugin info: " + serializedPluginInfo);
            return serializedPluginInfo;
        }

        /// <summary>
        /// Parses the plugin settings list from JSON text. A parse failure is logged and returns
        /// null, which GetInstalledGacsPluginInfo reports as plugin settings not found.
        /// </summary>
        private static List<AutoUpdatePluginSettings> FetchGacsPlugins()
        {
            var gacsPluginsJSON = "";
            try
            {
                var gacsPlugins = JsonConvert.DeserializeObject<List<AutoUpdatePluginSettings>>(gacsPluginsJSON);
                return gacsPlugins;
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while parsing json {ex}");
                return null;
            }

        }
        /// <summary>
        /// Returns an empty string for a blank code or when no related product is enumerated.
        /// Otherwise it takes the first related product code (index 0) from MsiEnumRelatedProducts,
        /// held in a buffer sized for one GUID string. MsiGetProductInfo then reads that product's
        /// VersionString into a 1024-character buffer.
        /// </summary>
        private static string GetProductVersionUsingUpgradeCode(string msiUpgradeCode)
        {
            var productVersion = string.Empty;
            if (string.IsNullOrWhiteSpace(msiUpgradeCode))
            {
                return productVersion;
            }

            try
            {
                var stringBuilder = new StringBuilder(WinApi.GUID_STRING_LENGTH);

                var bufferSize = 1024;
                var versionRetrieveBuff = new StringBuilder(bufferSize);

                if (WinApi.MsiEnumRelatedProducts(msiUpgradeCode, 0, 0, stringBuilder) == WinApi.ERROR_SUCCESS)
                {
                    WinApi.MsiGetProductInfo(stringBuilder.ToString(), VersionString, versionRetrieveBuff, ref bufferSize);
                    productVersion = versionRetrieveBuff.ToString();
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while getting product version using UpgradeCode ({msiUpgradeCode}): {ex}.");
            }
            return productVersion;
        }

        /// <summary>
        /// Reads value token 3 under subkey token 1 from HKLM, and tries HKCU only when HKLM gave
        /// nothing or a blank string. A non-string value makes the cast throw; the exception is
        /// logged and the returned version stays blank, so the caller reports the plugin as not
        /// installed.
        /// </summary>
        private static string GetProductVersionUsingRegKey(List<string> installDetectRuleInfo)
        {
            var pluginVersion = string.Empty;
            RegistryKey regKeyHKLM = null;
            try
            {
                if ((regKeyHKLM = Registry.LocalMachine.OpenSubKey(installDetectRuleInfo[1])) != null)
                {
                    pluginVersion = (string)regKeyHKLM.GetValue(installDetectRuleInfo[3]);
                }
                if (string.IsNullOrWhiteSpace(pluginVersion))
                {
                    if ((regKeyHKLM = Registry.CurrentUser.OpenSubKey(installDetectRuleInfo[1])) != null)
                    {
                        pluginVersion = (string)regKeyHKLM.GetValue(installDetectRuleInfo[3]);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while fetching product version using RegKey: {ex}.");
            }
            finally
            {
                regKeyHKLM?.Close();
            }
            return pluginVersion;
        }
    }
}
