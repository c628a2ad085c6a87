/*
 * Defines one store account, a provider, including its names and IDs, admin and user enablement,
 * endpoint URLs, lease-sync counters and times, and migration and offline flags. It also declares
 * the operations that reach the store, such as refreshing resources, fetching tokens and cookies,
 * calling home, and disconnecting, logging off or reconnecting sessions. Many of these take an
 * allowCredUi flag, and several pass messages or tokens back through ref parameters. Companion
 * enums report URL validation and refresh outcomes and store types, and pIProvider holds the names
 * used in PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Dazzle.BaseClassLibrary.Network;
using Dazzle.BaseClassLibrary.Net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dazzle.BaseClassLibrary;
using Obrotro.Workspace.Client.SDK;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using System.Windows;

namespace Dazzle.Model
{
	/// <summary>
	/// Returned by IProviderFactory.ValidateURLEnteredByUser to tell format, certificate and
	/// communication failures apart.
	/// </summary>
	public enum ValidateURLStatus
	{
		Success,
		FormatError,
		CertificateError,
		ComunicationError
	}
	/// <summary>
	/// Stored in IProvider.LastRefreshStatus; per that property's comment, only Success means the
	/// resource list is accurate.
	/// </summary>
	public enum LastRefreshStatus
	{
		Success,
		NoCredsFailure,
		GeneralFailure,
		Cancelled,
		NotAttempted,
		Unknown,
		Abandoned,
		InteractionRequired,
		Error,
		LastKnown
	};
	public enum ListState
	{
		Loading,
		Error,
		Empty,
		Full
	}

	// used for setting property names in PropertyChanged events
	public static class pIProvider
	{
		/// <summary>
		/// These strings are raised as PropertyChanged names for IProvider properties, and
		/// listeners compare against them, so any change must stay in step on both sides.
		/// </summary>
		public const string Enabled = "Enabled";
		public const string FriendlyName = "FriendlyName";
		public const string ConfigURL = "ConfigURL";
		public const string LastRefreshStatus = "LastRefreshStatus";
		public const string Description = "Description";
		public const string ServiceRecordID = "ServiceRecordID";
		public const string UserName = "UserName";
		public const string AutoInstallSubscribedApps = "AutoInstallSubscribedApps";
	}

    /// <summary>
    /// The StoreFlowEnumLib names are aliases, not new values: ON_PREM and its alias are both 0,
    /// and CLOUD and its alias are both 1. Parsing either spelling gives the same value, but
    /// ToString on a duplicated value may return either name, so compare values, not strings.
    /// </summary>
    public enum ProviderType
    {
        // ON_PREM is also known as "legacy store" or "Store Provider"
        ON_PREM,
        // CLOUD is also known as "web store" or "STF Provider", or "Workspace"
        CLOUD,
        // The store types as the store flow (the page, the workspace browser) sends them.
        StoreFlowEnumLib_ONPREM = ON_PREM,
        StoreFlowEnumLib_CLOUD = CLOUD,
    }

    /// <summary>
    /// Extends IDisposable, so whoever owns a provider must dispose it; pIProvider supplies the
    /// names for its PropertyChanged events.
    /// </summary>
    public interface IProvider : INotifyPropertyChanged, IDisposable, IDbDump
	{
		string ID { get; }
		IProviderSettings Settings { get; }

		IProviderFactory Factory { get; }

		string FriendlyName { get; set; }
		string StoreName { get; set; }
		string NameEnforcedByAdmin { get; set; }
		string Description { get; set; }
		string ConfigURL { get; set; }
		string SourceAddress { get; set; }
		bool IsDiscoveredByEmail { get; set; }
		string ServiceRecordId { get; set; }
		string UserName { get; set; }
        string StoreGuid { get; set; }
        string UserGuid { get; set; }
		string UserOid { get; set; }
        string UserSID { get; set; }
        string GetProperty(string name);

		bool IsDeleting { get; } // don't add new resources at this point
		double LastLoginTimeForCloud { get; set; }
		bool Enabled { get; } // true if not user or admin disabled
		bool MayChangeNameOrConfig { get; } // false if some aspect tangibly changed and the provider can't change, or if it's a domab account and supposed to be anonymous etc
		bool SupportsSubscription { get; } // false if credentials not available or service too old
		bool LastEnumerationWasPartial { get; }
		StoreType StoreType { get; }
		/// <summary>
		/// Categories are a better approach to the playlists
		/// </summary>
		ObservableCollection<string> Categories { get; }
		void   NotifyAboutAuthDomainChange(bool isAuthDomainChanged = true);
		bool EnabledByAdmin { get; set; }
		/// <summary>
		/// Nullable, unlike EnabledByAdmin, so the user override can be unset as well as true or
		/// false.
		/// </summary>
		bool? EnabledUserOverride { get; set; }
		string ConfiguredByAdministator { get; set; }

		bool UserEnabledDesktopShortcuts { get; set; }

		LastRefreshStatus LastRefreshStatus { get; set; } // resources are not accurate if not success

		Dazzle.BaseClassLibrary.Network.NetworkLocation NetworkLocation { get; set; }
		bool ChangeInAuthDomainObserved { get; }

		string OnlineStatus { get; set; }

		/// <summary>
		/// Only used for CBés
		/// </summary>
		string IsSubProviderOf { get; set; }

		/// <summary>
		/// The endpoint getters mix return types, some giving Uri and others string, so callers
		/// must not assume one form.
		/// </summary>
		Uri GetStoreURL();

		Uri GetAnalyticsStoreURL();

		Uri GetNgsPolicyURL();

		string GetSessionRecordingPolicyUrl();

		string GetSessionRecordingEndpointDataUrl();

		string GetSessionRecordingCloudEndpointsServiceUrl();

		Uri GetNgsPolicyURLSecure();
		Uri GetNgsPublicCertUrl();
		Uri GetSecureBrowserPolicyUrl();
		Uri GetSpaSessionEndpointUrl();

		string GetAuthEndpointUrl();
		string GetTokenServiceUrl();
		string GetTokenValidationUrl(bool allowCredUi);
		
		string GetTrampolineEndpointUrl();
		
		string GetMicroappsEndpointsService();

		bool GetWebCookies(bool allowCredUi);

		/// <summary>
		/// Is a Cloud Account (both web and storefront cloud connector).
		/// Is a Non-Cloud Account (Native).
		/// Unknown, no credentials or other error conditions.
		/// </summary>
		/// <returns></returns>
		bool? IsCloudAccount();

		bool DisconnectAllUserSessions();

		string GetZTNAEndpointsService();

        /// <summary>
        /// Store type is set and read here as a string, while the StoreType property exposes the
        /// enum.
        /// </summary>
        void SetStoreType(string storeTypeValue);

        void SetStorePrimary(bool isPrimary);

		string GetStoreType();

		string EndpointKeyId { get; set; }
		string Lease_LastLeaseSyncStatus { get; set; }
		string Lease_ToBeDownloadedInLastCLSync { get; set; }
		string Lease_DownloadedInLastCLSync { get; set; }

		string LastClSyncCycleCompletedStatus { get; set; }

		string GetCookiesUrl();

		void SetFtuUrl(string url);

		string GetFtuUrl();

		void SetDefaultGatewayLocation(string url);

		string GetDefaultGatewayLocation();

		void SetNetworkLocation(string location);

		string GetNetworkLocation();

		/// <summary>
		/// Takes no argument, yet GetConnectionLeaseEnabled returns a string rather than a bool.
		/// </summary>
		void SetConnectionLeaseEnabled();

		string GetConnectionLeaseEnabled();

		void SetPrivateGACSSettingsEndpoint(string url);

		string GetPrivateGACSSettingsEndpoint();

		void SetPublicGACSSettingsEndpoint(string url);

		string GetPublicGACSSettingsEndpoint();

		void SetStoreAdditionAllowType(string storeAdditionAllowType);

		string GetStoreAdditionAllowType();

		void SetDisabledByGACS(bool value);

		bool GetDisabledByGACS();

		/// <summary>
		/// The store's handle on the configuration (GACS) client.
		/// </summary>
		MeldeTo.CLI.IGacsClientHandleCLI GacsClientHandle { get; set; }

		/// <summary>
		/// The trigger count is set as an int but read back as a string, like the other lease
		/// counters and times below.
		/// </summary>
		void SetTotalLeaseSyncTriggerCount(int count);

		string GetTotalLeaseSyncTriggerCount();

		string GetLeasableAppsCount();

		string GetLeasableDesktopsCount();

		string GetClSyncFailuresCount();

		string GetClSyncLastSuccessTime();

		string GetCLSyncLastExceptionCode();

		void SetLeasableAppsCount(string value);
		void SetLeasableDesktopsCount(string value);
		void SetClSyncFailuresCount(string value);
		void SetClSyncLastSuccessTime(string value);
		void SetCLSyncLastExceptionCode(string value);

		void SetUseGetFilesEndpoint(bool useGetFilesEndpoint);

		bool GetUseGetFilesEndpoint();

		string GetCachedLeaseProperties();

		void SetIsUserLoggedOut(bool isUserLoggedOut);

		bool GetIsUserLoggedOut();

		void SetUserLastLoggedOutTime(string time);

		string GetUserLastLoggedOutTime();

		/// <summary>
		/// Domain defaults to an empty string, so callers may pass a username alone.
		/// </summary>
		bool DisconnectUserSessions(string username, string domain = "");
		bool LogoffUserSessions();

		/// <summary>
		/// discoveryDoc is passed by ref, so the method can replace the caller's copy of the
		/// document in place.
		/// </summary>
		bool CheckForUpdatedDiscoveryDocument(ref string discoveryDoc, bool allowCredUi);

		void CacheResourceList(bool overrideIfAlreadyExists, IEnumerable<IResource> rlist);

        /// <summary>
        /// RefreshMode has aliases, so passing Forced is the same as Network and CacheOnly the same
        /// as CachedOnly; actionOnNetwork is a caller-supplied callback.
        /// </summary>
        bool RefreshResources(IList<IResource> localResources, RefreshMode refreshMode, bool allowCredUi, Action actionOnNetwork, UserIntent intent);

		bool IsLoggedOnToAuthService(string authTokenServiceUrl);
		
		string GetAnalyticsServiceTokenInfo(bool allowCredUi);

		/// <summary>
		/// Frequency here is in hours with default 0, while RefreshLeaseEndpoints and
		/// GetCallHomeResponse take minutes; a value of 2 read in the wrong unit shifts the
		/// interval sixtyfold.
		/// </summary>
		LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, int minimumFrequencyInHours = 0, bool cachedOnly = false);

		void RefreshLeaseEndpoints(bool allowCredUi, int minimumFrequencyInMinutes);
		DateTime LastRefreshTime { get; set; }

		DateTime LastActiveTime { get; set; }

		DateTime Lease_LastCallHomeTime { get; set; }
		DateTime Lease_LastRefreshLeasingEndPointTime { get; set; }
		DateTime Lease_LastRefreshLeasingSyncEndPointTime { get; set; }
		/// <summary>
		/// Minutes, matching the minimumFrequencyInMinutes parameters rather than the hours used by
		/// GetLeasePropertiesResponse.
		/// </summary>
		int Lease_RefreshEndPointsFrequencyInMinutes { get; set; }

		void Delete();
        void ChangeDeliveryServiceSetForCloudStores();
        void FlushCredentials(bool keepUsername); // Remove user creds from credentials manager and disconnects any / all established sessions
		void Reset(bool clearPersistentCaches);
        //This method is used to construct sharefile message passed to shareaddin dll
        void SendShareFileInformation(ref STFMessage sfmsg);
        /// <summary>
        /// The Send and Fill methods take their message by ref, so they can write into the caller's
        /// struct or replace the caller's reference.
        /// </summary>
        void SendLoggedInUserInformation(ref STFMessage sfmsg);
		void SendCemInformation(ref STFMessage sfmsg, string primaryStoreId, bool waitingUserLogin = false);
		void FillZTNAInformation(ref Obrotro.Workspace.Client.SDK.SsoIPCMessage sMsg);
		void SendSaasContextInformation(ref CBMessage sfmsg, string storeId, bool allowCredUI);
		void SetSaasContextInformation(string authDomain, string ngsPolicyUrl, string storeId, string ssoUrl, string contenturl);
		/// <summary>
		/// minimumFrequencyInMinutes is in minutes, like RefreshLeaseEndpoints; isSilentLogin
		/// defaults to false.
		/// </summary>
		CallHomeResponseState GetCallHomeResponse(bool allowCredUi, string jsonPayload,
		int minimumFrequencyInMinutes, bool isSilentLogin = false);
		/// <summary>
		/// The WithToken variant takes the same parameters, so a caller chooses between the two by
		/// method name alone.
		/// </summary>
		Task<Dictionary<string, string>> SendAndReceiveAsync(bool allowCredUi, Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method, string saveasfile, bool isSilentLogin = false);
		Task<Dictionary<string, string>> SendAndReceiveAsyncWithToken(bool allowCredUi, Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method, string saveasfile, bool isSilentLogin = false);
		/// <summary>
		/// The token comes back through a ref string; allowCredUi defaults to true here but to
		/// false in GetUserInfo and GetTranslatedUrl, so omitting it passes different values.
		/// </summary>
		void GetDSAuthSecondaryToken(Uri uri, ref string secondaryDSAuthToken, bool allowCredUi = true);

		void SendCancelOrErrorEventToStorefront(string launchCancellationToken, string launchCancelUrl, string cancellationReason, string cancellationReasonText);

		/// <summary>
		/// Every argument after internalAppToLookFor is optional and defaults to null or false, so
		/// callers supply only the UI hooks they have; Show returns a uint, and the Action
		/// callbacks return nothing.
		/// </summary>
		ReconnectStatus ReconnectUserSessions(bool allowCredUi, string internalAppToLookFor,
		Window mainWindow = null,
		Func<string, string, string, string, bool?, uint> Show = null,
		Action<uint, string, uint, string, bool> UpdateLaunchBox = null,
		Action<string, string, string, string, string, string> NotifyLaunchError = null,
		Action<string, string, string> SetLaunchErrorCode = null,
		Action<string, string> AddBreadCrumb = null,
		bool isBackgroundSilentLaunch = false,
		bool isExplicitRefresh = false,
		SessionLaunchEvent sessionLaunchEvent = null,
		SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = null);
		void ShowReconnectionPrompt(int sessionCount, Window mainWindow = null);
		UserInfo GetUserInfo(bool allowCredUi = false);

		string GetNgsCookieFromEndPoints(bool allowCredUi, string ngsEndPointUrl, bool isSilentLogin, string storeUrl);

		IProvider MergeChanges(IProvider newVersion);
		/// <summary>
		/// Handlers here are settable properties, not events, so assigning with = replaces any
		/// handler already set, while += still combines through the get and set.
		/// </summary>
		EventHandler InactivityLogOffInitiated { get; set; }

		/// <summary>
		/// There are two overloads: this one takes roaming accounts as a string dictionary plus an
		/// isNewProvider flag, and the next takes RoamingAccountsEndpoints with no such flag.
		/// </summary>
		void UpdateProviderConfiguration(IDictionary<string, string> discoveryJson, IDictionary<string, string> roamingAccountsJson, JToken idpClientConfig, string storeType, bool isNewProvider);
		void UpdateProviderConfiguration(IDictionary<string, string> discoveryJson, RoamingAccountsEndpoints roamingAccountsJson, JToken idpClientConfig, string storeType);

		WSMigrationState WSMigrationStatus { get; set; }
		uint MigrationSkipCount { get; set; }

		string WSMigrationUrl { get; set; }

		StoreConfigurationStatus StoreConfigurationStatus { get; set; }

		bool OfflineWebStoreReady { get; set; }
		bool TryOfflineClicked { get; set; }
		bool IsTryOfflineVisible { get; set; }
		bool IsPreviousLogoutExplicit { get; set; }
		EventHandler OnSuccessfulStoreDiscovery { get; set; }
		EventHandler<InActivityLogOffStoreArgs> InactivityLogOffOnStartCompleted { get; set; }
		void OnInActivityLogOffOnStartCompleted(InActivityLogOffStoreArgs e);
		string GetNGSCookie(bool allowCredUI);

		HashSet<string> GetIdpDomains();

		bool isPrimaryStore();

		EventHandler<CommsError> CommsErrorReceived { get; set; }

		IList<IResource> GetResourcesCore(bool allowCredUI);
		IList<IResource> RestoreCachedResourceList();
		string GetTranslatedUrl(bool allowCredUI = false);
		Cookie GetSessionCookie();


		/// <summary>
		/// Returns a string, not a status enum, so callers interpret the result text themselves.
		/// </summary>
		string PerformMachinePowerOff(Uri machinePowerOffUrl);

		LogServerInfo GetLogServerInfo(bool allowCredUI);
	}
}
