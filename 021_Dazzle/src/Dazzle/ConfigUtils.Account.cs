using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using CWAConfigManager;
using Dazzle.Logger;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Dazzle
{
    /// <summary>
    /// Settings helpers of the account and sign-in modules: the AuthManager registry, and the
    /// shared configuration (settings fetched from the configuration service and applied to the
    /// program's user settings, Software\Obrotro\Dazzle under HKCU; machine values still win).
    /// </summary>
    public static partial class ConfigUtils
    {
        public enum AuthManRegistryPrecedence
        {
            AdminOverUser,
            UserOverAdmin,
            OnlyAdmin,
            OnlyUser
        }

        public enum BrandingType
        {
            Default,
            Custom
        }

        public const string AuthManagerRegistryKey = @"Software\Obrotro\AuthManager";
        public const string ReceiverStoreRegistryKey = @"SOFTWARE\Obrotro\Receiver\SR\Store\";
        public const string FtuUrlRegistryKey = @"SOFTWARE\Obrotro\Receiver\SR\FtuUrl\";
        public const string SharedConfigFileName = "SharedConfig.json";
        public const string HybridMetadataFileName = "HybridMetadata.json";

        /// <summary>Folder of the shared configuration files (set by CWAShareConfigSdkInit).</summary>
        public static string SharedConfigFolder { get; private set; } = DefaultSharedConfigFolder;

        private static string DefaultSharedConfigFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "SharedConfig");

        /// <summary>
        /// A value of Software\Obrotro\AuthManager (or its subKey): machine and user keys in the
        /// order the precedence gives; a multi-string value is joined with commas.
        /// </summary>
        public static string GetRegistryValueFromAuthManRegistry(string valueName, string defaultValue = "", AuthManRegistryPrecedence precedence = AuthManRegistryPrecedence.AdminOverUser, bool isMultiStringValue = false, string subKey = null)
        {
            var hives = precedence == AuthManRegistryPrecedence.OnlyAdmin ? new[] { Registry.LocalMachine }
                : precedence == AuthManRegistryPrecedence.OnlyUser ? new[] { Registry.CurrentUser }
                : precedence == AuthManRegistryPrecedence.UserOverAdmin ? new[] { Registry.CurrentUser, Registry.LocalMachine }
                : new[] { Registry.LocalMachine, Registry.CurrentUser };
            string path = string.IsNullOrEmpty(subKey) ? AuthManagerRegistryKey : AuthManagerRegistryKey + "\\" + subKey;
            foreach (var hive in hives)
            {
                using (var key = hive.OpenSubKey(path))
                {
                    object value = key?.GetValue(valueName);
                    if (value is string[] multi)
                    {
                        return string.Join(",", multi);
                    }
                    if (value != null)
                    {
                        return isMultiStringValue ? value.ToString().Replace('\n', ',') : value.ToString();
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>The brand of the installed branding library (BrandingHelper), as the program's messages show it.</summary>
        public static string GetBrandName()
        {
            return BrandingHelper.BrandingHelper.BrandName;
        }

        public static BrandingType GetBrandingType()
        {
            return GetBrandName() == BrandingHelper.BrandingHelper.STR_DEFAULT_BRAND_NAME ? BrandingType.Default : BrandingType.Custom;
        }

        public static ICtxAccountMigrationSetting GetAccountMigrationSettingStub()
        {
            return new CtxAccountMigrationSetting();
        }

        /// <summary>The gateway (logon point) the receiver keeps for a store's service record.</summary>
        public static string GetDefaultLogonPointBySrIdFromRegistry(string serviceRecordId)
        {
            return ReadUserValue(ReceiverStoreRegistryKey + serviceRecordId, "DefaultLogonPoint");
        }

        /// <summary>The address the user first typed for a store's service record.</summary>
        public static string GetRawFtuUrlBySrIdFromRegistry(string serviceRecordId)
        {
            return ReadUserValue(FtuUrlRegistryKey + serviceRecordId, "Addr");
        }

        /// <summary>A settings endpoint as the program calls it: trimmed, empty when there is none.</summary>
        public static string GetWorkspaceGacsSettingsEndPoint(string url)
        {
            return string.IsNullOrWhiteSpace(url) ? string.Empty : url.Trim();
        }

        public static void RefreshCommonGacsFlowFlag(bool isCommon)
        {
            Config.IsCommonGacsLibraryFlowEnabled = isCommon;
        }

        /// <summary>Opens the shared configuration storage (userStoragePath; empty for the default folder).</summary>
        public static void CWAShareConfigSdkInit(string userStoragePath)
        {
            SharedConfigFolder = string.IsNullOrEmpty(userStoragePath) ? DefaultSharedConfigFolder : userStoragePath;
            Directory.CreateDirectory(SharedConfigFolder);
        }

        /// <summary>
        /// Fetches a store's settings from the configuration service and applies them.
        /// storeInformationJson: {PublicGACSEndpoint, PrivateGACSEndpoint, StoreId, ConfigUrl,
        /// AuthCall, GacsHeaders: {header: value}}; an authenticated call (AuthCall) uses the
        /// private endpoint. The answer's "settings" object is applied value by value. Returns
        /// whether settings were applied.
        /// </summary>
        public static bool FetchAppConfigV2Settings(string storeInformationJson)
        {
            try
            {
                var info = JObject.Parse(storeInformationJson);
                bool authCall = (bool?)info["AuthCall"] ?? false;
                string endpoint = (string)(authCall ? info["PrivateGACSEndpoint"] : info["PublicGACSEndpoint"]);
                if (string.IsNullOrWhiteSpace(endpoint))
                {
                    Tracer.GACS.Trace("No settings endpoint to fetch settings from");
                    return false;
                }

                var request = (HttpWebRequest)WebRequest.Create(endpoint);
                request.Timeout = 10000;
                if (info["GacsHeaders"] is JObject headers)
                {
                    foreach (var header in headers.Properties())
                    {
                        string value = header.Value.Type == JTokenType.Null ? null : header.Value.ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            request.Headers[header.Name] = value;
                        }
                    }
                }
                string body;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    body = reader.ReadToEnd();
                }
                return ApplySharedConfig((string)info["StoreId"], body);
            }
            catch (Exception ex)
            {
                Tracer.GACS.Error(ex, "Fetching the configuration settings failed");
                return false;
            }
        }

        /// <summary>
        /// Applies a settings document ({"settings": {name: value}}): each value is written to the
        /// user's Software\Obrotro\Dazzle, and the document is kept in the shared configuration
        /// file with the names it applied.
        /// </summary>
        public static bool ApplySharedConfig(string storeId, string settingsDocument)
        {
            var document = JObject.Parse(settingsDocument);
            var settings = document["settings"] as JObject;
            if (settings == null)
            {
                return false;
            }

            using (var key = Registry.CurrentUser.CreateSubKey(Config.DazzleRegistryKey))
            {
                foreach (var setting in settings.Properties())
                {
                    key.SetValue(setting.Name, setting.Value.Type == JTokenType.Boolean ? setting.Value.ToString().ToLowerInvariant() : setting.Value.ToString());
                }
            }

            Directory.CreateDirectory(SharedConfigFolder);
            var shared = ReadSharedConfig();
            shared["storeId"] = storeId;
            shared["settings"] = settings;
            var applied = new HashSet<string>(((shared["applied"] as JArray) ?? new JArray()).Select(t => (string)t));
            applied.UnionWith(settings.Properties().Select(p => p.Name));
            shared["applied"] = new JArray(applied);
            File.WriteAllText(Path.Combine(SharedConfigFolder, SharedConfigFileName), shared.ToString());
            Config.ReInitAppConfigFlags();
            Tracer.GACS.Trace("Applied {0} configuration settings for store {1}", settings.Count, storeId);
            return true;
        }

        /// <summary>
        /// Removes the applied settings and the shared configuration file; deleteAllUserStorage
        /// also removes the rest of the storage (the hybrid metadata).
        /// </summary>
        public static void DeleteSharedConfigFiles(bool deleteAllUserStorage = false)
        {
            var shared = ReadSharedConfig();
            if (shared["applied"] is JArray applied)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Config.DazzleRegistryKey, true))
                {
                    foreach (var name in applied.Select(t => (string)t))
                    {
                        key?.DeleteValue(name, false);
                    }
                }
            }
            DeleteFile(SharedConfigFileName);
            if (deleteAllUserStorage)
            {
                DeleteHybridMetadataFile();
            }
            Config.ReInitAppConfigFlags();
        }

        public static void DeleteHybridMetadataFile()
        {
            DeleteFile(HybridMetadataFileName);
        }

        private static JObject ReadSharedConfig()
        {
            string path = Path.Combine(SharedConfigFolder, SharedConfigFileName);
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private static void DeleteFile(string name)
        {
            string path = Path.Combine(SharedConfigFolder, name);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private static string ReadUserValue(string path, string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {
                return key?.GetValue(name) as string;
            }
        }
    }
}
