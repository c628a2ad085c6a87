/*
 * Most properties here call ReadBool or ReadString on every access, so a changed value is seen at
 * the next read. IsCommonGacsLibraryFlowEnabled is the exception: it is read when Config's statics
 * are initialized, and again only through ReInitAppConfigFlags. The constants are fixed names and
 * default texts; nothing in this file reads them.
 */
using System;
using System.Globalization;

namespace Dazzle
{
    /// <summary>
    /// Settings of the account (018 AccountConfig) and sign-in (024 AuthmanLite) modules: values of
    /// Software\Obrotro\Dazzle (machine over user) with their defaults, and the fixed names they use.
    /// </summary>
    public static partial class Config
    {
        public const string SupportabilityGACS = "[GACS]";
        public const string SupportabilityAuthentication = "[Authentication]";
        public const string SupportabilityNativeAppMandate = "[NativeAppMandate]";
        public const string SupportabilitySRA = "[SessionRecording]";

        public const string AboutBlankURI = "about:blank";
        public const string Platform = "Windows";

        /// <summary>Store property that says whether logging off also signs out at the store's identity provider.</summary>
        public const string propertyIdpChainedLogOff = "IdpChainedLogOff";

        // Value names of the AuthManager registry (Software\Obrotro\AuthManager) and their defaults.
        public const string AMLPrimaryTokenValidityOnPremKey = "PrimaryTokenValidity";
        /// <summary>
        /// Default texts use the form day.hours:minutes:seconds: "7.00:00:00" is seven days,
        /// "01:00:00" is one hour and "00:05:00" is five minutes.
        /// </summary>
        public const string AMLPrimaryTokenValidityDefaultValueOnPrem = "7.00:00:00";
        public const string AMLSecondaryTokenValidityOnPremKey = "SecondaryTokenValidity";
        public const string AMLSecondaryTokenValidityDefaultValueOnPrem = "01:00:00";
        public const string AMLUIInActivityTimeoutOnPremKey = "UIInactivityTimeout";
        public const string AMLUIInActivityTimeoutDefaultValue = "00:05:00";
        public const string RememberUsernameRegKey = "RememberUsername";
        public const string RememberUsernameDefaultValue = "true";
        public const string SavePasswordModeRegKey = "SavePasswordMode";
        public const string SavePasswordModeDefaultValue = "Never";
        public const string HttpBasicAuthEnabledRegKey = "Enabled";
        public const string HttpBasicProtocolSubKey = @"Protocols\HttpBasic";
        public const string ConnectionSecurityModeRegKey = "ConnectionSecurityMode";
        public const string ProtocolOrderKey = "ProtocolOrder";

        // Sign-in (AuthmanLite).
        public static bool AuthmanLiteSupported => ReadBool("AuthmanLiteSupported", true);
        /// <summary>
        /// With no stored value, these sign-in flags and AuthmanLiteSupported are on, except
        /// compressed groups, DS auth resiliency and unified authentication, which are off.
        /// </summary>
        public static bool SelfServiceMode => ReadBool("SelfServiceMode", true);
        public static bool ConfigAccountFromSelfService => ReadBool("ConfigAccountFromSelfService", true);
        public static bool StoreAuthenticationTokens => ReadBool("StoreAuthenticationTokens", true);
        public static bool WebLogoffUrlSupport => ReadBool("WebLogoffUrlSupport", true);
        public static bool LongLivedTokenSupport => ReadBool("LongLivedTokenSupport", true);
        public static bool IsCompressedGroupEnabled => ReadBool("CompressedGroupsEnabled", false);
        public static bool IsDSAuthResiliencyEnabled => ReadBool("DSAuthResiliencyEnabled", false);
        public static bool IsUnifiedAuthenticationEnabled => ReadBool("UnifiedAuthenticationEnabled", false);
        /// <summary>
        /// Token lifetimes default to 90 days (primary) and 1 hour (secondary), unlike the 7-day
        /// on-prem AuthManager default above; the text comes back unparsed.
        /// </summary>
        public static string AMLPrimaryTokenValidity => ReadString("AMLPrimaryTokenValidity", "90.00:00:00");
        public static string AMLSecondaryTokenValidity => ReadString("AMLSecondaryTokenValidity", "01:00:00");
        public static string AuthDialogDescription => ReadString("AuthDialogDescription", "Sign in to your proxy server");

        // Accounts and the configuration service (GACS).
        public static bool AllowAddStore => ReadBool("AllowAddStore", true);
        /// <summary>
        /// With no stored value, custom portal, HTTP stores, GlobalAppConfigEnabled and the
        /// authenticated service flag are on. Staging, hidden stores, the all-accounts view, debug,
        /// migration, go-native for cloud, on-prem post-auth and single-store hybrid GACS are off.
        /// </summary>
        public static bool CustomPortalEnabled => ReadBool("CustomPortalEnabled", true);
        public static bool AppConfigStagingEnabled => ReadBool("AppConfigStagingEnabled", false);
        public static bool AddHiddenStoresConfiguredByAdmin => ReadBool("AddHiddenStoresConfiguredByAdmin", false);
        /// <summary>
        /// Property names differ from value names here: IsDefaultViewAllAccounts reads
        /// DefaultViewAllAccounts and IsHttpAllowed reads AllowHttpStores, so search by value name
        /// when tracing a registry setting.
        /// </summary>
        public static bool IsDefaultViewAllAccounts => ReadBool("DefaultViewAllAccounts", false);
        public static bool IsHttpAllowed => ReadBool("AllowHttpStores", true);
        public static bool DebugMode => ReadBool("DebugMode", false);
        public static bool AccountMigrationEnabled => ReadBool("AccountMigrationEnabled", false);
        public static bool IsGoNativeForCloudEnabled => ReadBool("GoNativeForCloudEnabled", false);
        public static bool GlobalAppConfigEnabled => ReadBool("GlobalAppConfigEnabled", true);
        public static bool IsAuthenticatedGlobalAppConfigServiceEnabled => ReadBool("AuthenticatedGlobalAppConfigServiceEnabled", true);
        public static bool IsAuthenticatedGlobalAppConfigServiceEnabledForOnpremPostAuth => ReadBool("AuthenticatedGlobalAppConfigServiceEnabledForOnpremPostAuth", false);
        public static bool IsSingleStoreHybridGACSSupportEnabled => ReadBool("SingleStoreHybridGACSSupportEnabled", false);

        /// <summary>The common GACS library flow (LibGacsClientService) rather than the legacy settings fetch.</summary>
        public static bool IsCommonGacsLibraryFlowEnabled { get; internal set; } = ReadBool("CommonGacsLibraryFlowEnabled", false);

        /// <summary>
        /// Both default to empty text when no value is stored.
        /// </summary>
        public static string GACSDevelopmentUrl => ReadString("GACSDevelopmentUrl", string.Empty);
        public static string GACSDiscoveryRegion => ReadString("GACSDiscoveryRegion", string.Empty);
        /// <summary>
        /// Falls back to the machine name, so without a stored value every user of the machine
        /// reports the same client id.
        /// </summary>
        public static string ClientId => ReadString("ClientId", Environment.MachineName);
        public static string Version => ReadString("Version", typeof(Config).Assembly.GetName().Version.ToString());
        /// <summary>
        /// These are not settings: the current thread's UI culture name (e.g. "en-US") and, below,
        /// the runtime's OS version string are both taken anew on each access.
        /// </summary>
        public static string Locale => CultureInfo.CurrentUICulture.Name;
        public static string detailedWinVersion => Environment.OSVersion.VersionString;

        /// <summary>Reads again the settings that fetched configuration settings can change.</summary>
        public static void ReInitAppConfigFlags()
        {
            // Only this flag has a setter because only it is cached; the others read on every
            // access and need no refresh. Calling this before the fetched settings are stored
            // keeps the old value.
            IsCommonGacsLibraryFlowEnabled = ReadBool("CommonGacsLibraryFlowEnabled", false);
        }
    }
}
