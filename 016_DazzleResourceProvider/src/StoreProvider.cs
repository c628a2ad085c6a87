using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.DeliveryServicesClient;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.LaunchUtils;
using Dazzle.LaunchUtils.Utils;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// A store configured under Software\Obrotro\Dazzle\Sites\&lt;id&gt;: its resources come from
    /// the store's server (signed in through AuthManager) and are kept in the disk cache, and its
    /// ICA files are fetched from the server for launches.
    /// </summary>
    public partial class StoreProvider : ProviderBase, IICAProvider
    {
        /// <summary>
        /// Version written into the disk cache; a cache of another version is not read.
        /// </summary>
        private const string CacheVersion = "1";

        private readonly string id;
        private readonly StoreProviderFactory factory;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string launchParamJson;

        public StoreProvider(IGlobalState state, RegistryKey key, StoreProviderFactory factory)
            : base(state, key, Tracer.DServices)
        {
            this.factory = factory;
            id = key.Name.Substring(key.Name.LastIndexOf('\\') + 1);
            foreach (string name in key.GetValueNames())
            {
                values[name] = key.GetValue(name)?.ToString();
            }

            // The store's own settings live under its service record id; the key must exist for
            // settings written through ProviderSettings to persist.
            if (!string.IsNullOrEmpty(ServiceRecordId) && RegistryKeyUnderCU != null)
            {
                Registry.CurrentUser.CreateSubKey(SettingsKey + @"\Properties")?.Dispose();
            }

            ReInitSettings();
        }

        private string SettingsKey => @"Software\Obrotro\Receiver\SR\Store\" + ServiceRecordId;

        /// <summary>
        /// Start of the image cache keys of the store's icons: the store's own, as its service
        /// record id is (a store added again under the same id gets another).
        /// </summary>
        internal string IconKeyPrefix => ImageFileCache.GetKey(ServiceRecordId) + "_";

        /// <summary>
        /// Also removes the store's cached list, its icons and the settings key that this provider
        /// made.
        /// </summary>
        public override void Delete()
        {
            string srid = ServiceRecordId;
            string icons = IconKeyPrefix;
            bool ownKey = RegistryKeyUnderCU != null;
            base.Delete();
            InvalidateCacheFile();
            ImageFileCache.Remove(icons);

            if (ownKey && !string.IsNullOrEmpty(srid))
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Receiver\SR\Store\" + srid, false);
            }
        }

        private string Get(string name)
        {
            return values.TryGetValue(name, out string value) ? value : null;
        }

        private bool? GetBool(string name)
        {
            return bool.TryParse(Get(name), out bool value) ? value : (bool?)null;
        }

        /// <summary>
        /// Keeps the value and writes it under the store's key when that key is the user's.
        /// </summary>
        private void Set(string name, string value, string propertyName = null)
        {
            values[name] = value;
            if (RegistryKeyUnderCU != null)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                {
                    key?.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
                }
            }

            if (propertyName != null)
            {
                NotifyPropertyChanged(propertyName);
            }
        }

        public override string ID => id;

        public override IProviderFactory Factory => factory;

        public override string FriendlyName { get => Get("name") ?? id; set => Set("name", value, pIProvider.FriendlyName); }

        public override string StoreName { get => Get("storeName") ?? FriendlyName; set => Set("storeName", value); }

        public override string NameEnforcedByAdmin { get => Get("nameEnforcedByAdmin"); set => Set("nameEnforcedByAdmin", value); }

        public override string Description { get => Get("description"); set => Set("description", value, pIProvider.Description); }

        public override string ServiceRecordId { get => Get("serviceRecordId"); set => Set("serviceRecordId", value, pIProvider.ServiceRecordID); }

        public override string UserName { get => Get("userName"); set => Set("userName", value, pIProvider.UserName); }

        public override string UserGuid { get => Get("userGuid"); set => Set("userGuid", value); }

        public override string UserOid { get => Get("userOid"); set => Set("userOid", value); }

        public override string UserSID { get => Get("userSid"); set => Set("userSid", value); }

        public override string StoreGuid { get => Get("storeGuid"); set => Set("storeGuid", value); }

        public override string ConfigURL { get => Get("configUrl"); set => Set("configUrl", value, pIProvider.ConfigURL); }

        public override string GatewayURL { get => Get("gatewayUrl"); set => Set("gatewayUrl", value); }

        public override string SourceAddress { get => Get("sourceAddress") ?? ConfigURL; set => Set("sourceAddress", value); }

        public override bool IsDiscoveredByEmail { get => GetBool("isDiscoveredByEmail") ?? false; set => Set("isDiscoveredByEmail", value.ToString()); }

        public override bool EnabledByAdmin { get => GetBool("enabledByAdmin") ?? true; set => Set("enabledByAdmin", value.ToString(), pIProvider.Enabled); }

        /// <summary>
        /// An empty value is no override.
        /// </summary>
        public override bool? EnabledUserOverride { get => GetBool("enabledUserOverride"); set => Set("enabledUserOverride", value?.ToString(), pIProvider.Enabled); }

        public override string ConfiguredByAdministator { get => Get("configuredByAdministrator"); set => Set("configuredByAdministrator", value); }

        public override bool UserEnabledDesktopShortcuts { get => GetBool("userEnabledDesktopShortcuts") ?? false; set => Set("userEnabledDesktopShortcuts", value.ToString()); }

        public override StoreConfigurationStatus StoreConfigurationStatus
        {
            get => Settings.StoreConfigurationStatus;
            set => Settings.StoreConfigurationStatus = value;
        }

        public override Uri GetStoreURL()
        {
            return string.IsNullOrEmpty(ConfigURL) ? null : new Uri(ConfigURL);
        }

        public override string GetCookiesUrl()
        {
            return ConfigURL;
        }

        private StoreService CreateStoreService(bool allowCredUi)
        {
            Uri storeUrl = GetStoreURL();
            if (storeUrl == null)
            {
                throw new CommsError(this, "No store URL is configured for " + ID);
            }

            var web = new AuthenticatingAuthManDeliveryWebService(AuthManager.CreateConnection(), new BasicAuthManDeliveryWebService()) { AllowCredUi = allowCredUi };
            return new StoreService(storeUrl, web);
        }

        /// <summary>
        /// The store's list in its own order: each resource gets the next display-order marker.
        /// </summary>
        protected override IList<IResource> GetResources(bool allowCredUi)
        {
            IList<StoreResourceData> list = CreateStoreService(allowCredUi).GetResources();
            var resources = new List<IResource>();
            OrderMarker order = OrderMarker.Zero;
            foreach (StoreResourceData data in list)
            {
                StoreResource resource = StoreResource.FromStore(this, data);
                resource.ServerSideDisplayOrder = order;
                resource.DisplayOrder = order;
                order = order.Next;
                resources.Add(resource);
            }

            LastEnumerationWasPartial = false;
            LastRefreshTime = DateTime.Now;
            return resources;
        }

        /// <summary>
        /// A resource icon's PNG bytes from the store, or null when it has none.
        /// </summary>
        public byte[] GetIcon(Uri iconUrl)
        {
            return CreateStoreService(false).GetIcon(iconUrl);
        }

        protected override string CachingFileVersion()
        {
            return CacheVersion;
        }

        protected override void CacheResourceToXml(XmlElement parent, IResource r)
        {
            XmlElement e = Utils.AppendChild(parent, "resource");
            e.SetAttribute("id", r.IdWithinFarm);
            e.SetAttribute("name", r.FriendlyName);
            e.SetAttribute("description", r.Description ?? string.Empty);
            e.SetAttribute("type", r.ResourceType.ToString());
            e.SetAttribute("category", r.PublishedCategories.FirstOrDefault() ?? string.Empty);
            e.SetAttribute("icaUrl", r.IcaLaunchUrl?.ToString() ?? string.Empty);
            e.SetAttribute("iconUrl", (r as StoreResource)?.IconUrl?.ToString() ?? string.Empty);
            e.SetAttribute("order", r.ServerSideDisplayOrder?.ToString() ?? string.Empty);
            e.SetAttribute("url", r.ContentAddress ?? string.Empty);
            e.SetAttribute("resourceKey", r.ResourceKey ?? string.Empty);
            e.SetAttribute("launchPreference", r.LaunchPreference ?? string.Empty);
            e.SetAttribute("leaseSupported", r.LeaseSupported.ToString());
        }

        protected override IResource RestoreResourceFromXml(XmlElement el)
        {
            string icaUrl = el.GetAttribute("icaUrl");
            string iconUrl = el.GetAttribute("iconUrl");
            // A value the store did not give is written empty and read as none.
            string Attribute(string name) => el.GetAttribute(name) is string value && value.Length > 0 ? value : null;
            var data = new StoreResourceData
            {
                Id = el.GetAttribute("id"),
                Name = el.GetAttribute("name"),
                Description = el.GetAttribute("description"),
                Type = el.GetAttribute("type"),
                Category = el.GetAttribute("category"),
                IcaLaunchUrl = string.IsNullOrEmpty(icaUrl) ? null : new Uri(icaUrl),
                IconUrl = string.IsNullOrEmpty(iconUrl) ? null : new Uri(iconUrl),
                Url = Attribute("url"),
                ResourceKey = Attribute("resourceKey"),
                LaunchPreference = Attribute("launchPreference"),
                LeaseSupported = bool.TryParse(el.GetAttribute("leaseSupported"), out bool leaseSupported) && leaseSupported,
            };
            if (string.IsNullOrEmpty(data.Id))
            {
                return null;
            }

            StoreResource resource = StoreResource.FromStore(this, data);
            string order = el.GetAttribute("order");
            if (!string.IsNullOrEmpty(order))
            {
                resource.ServerSideDisplayOrder = new OrderMarker(order);
                resource.DisplayOrder = resource.ServerSideDisplayOrder;
            }

            return resource;
        }

        /// <summary>
        /// Signs out of the store; without keepUsername the user name is forgotten too.
        /// </summary>
        public override void FlushCredentials(bool keepUsername)
        {
            if (!string.IsNullOrEmpty(ConfigURL))
            {
                try
                {
                    AuthManager.CreateConnection().LogOffAuthService(ConfigURL);
                }
                catch (Exception e)
                {
                    TraceModule.UninterestingError(e, "Log off from {0} failed", ConfigURL);
                }
            }

            if (!keepUsername)
            {
                UserName = null;
            }
        }

        /// <summary>
        /// Asks the store for the user's disconnected sessions; one that runs appToLookFor is
        /// reconnected: its reconnect ICA file goes to the session engine as a launch's does, and
        /// the answer is Success_AppFound. No such session: Success (the launch goes on). A store
        /// that cannot tell or a reconnect that fails: SilentFailure (the launch goes on too).
        /// </summary>
        public override ReconnectStatus ReconnectUserSessions(bool allowCredUi, string appToLookFor, Window owner = null, Func<string, string, string, string, bool?, uint> Show = null, Action<uint, string, uint, string, bool> UpdateLaunchBox = null, Action<string, string, string, string, string, string> NotifyLaunchError = null, Action<string, string, string> SetLaunchErrorCode = null, Action<string, string> AddBreadCrumb = null, bool isBackgroundSilentLaunch = false, bool isExplicitRefresh = false, SessionLaunchEvent sessionLaunchEvent = null, SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = null)
        {
            string transactionId = sessionLaunchAnalyticsProperties?.TransactionId ?? string.Empty;
            try
            {
                StoreService service = CreateStoreService(allowCredUi);
                StoreSessionData session = service.GetSessions().FirstOrDefault(s => s.Applications != null &&
                    s.Applications.Any(a => string.Equals(a, appToLookFor, StringComparison.OrdinalIgnoreCase)));
                if (session == null)
                {
                    TraceModule.Trace("No session of {0} to reconnect for {1}", ID, appToLookFor);
                    return ReconnectStatus.Success;
                }

                var launcher = LauncherFactory.GetICALauncher(ICALauncherType.Ccm);
                launcher.PrepareICA(new LauncherContext
                {
                    Content = service.GetReconnectIcaFile(session.Id),
                    StoreURL = ConfigURL,
                    StoreSR = ServiceRecordId,
                    Username = UserName,
                    LaunchTime = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString(),
                    FileLocation = LaunchUtility.GetIcaFilePath(LaunchUtility.StoreBrowseFolder),
                });
                LaunchUtility.ReconnectionInProgress = true;
                launcher.Launch("Reconnect", transactionId);
                TraceModule.Trace("Session {0} of {1} reconnected for {2}", session.Id, ID, appToLookFor);
                AddBreadCrumb?.Invoke(transactionId, "Disconnected session " + session.Id + " running " + appToLookFor + " reconnected");
                return ReconnectStatus.Success_AppFound;
            }
            catch (Exception e)
            {
                TraceModule.UninterestingError(e, "Sessions of {0} not reconnected", ID);
                return ReconnectStatus.SilentFailure;
            }
        }

        /// <summary>
        /// The store's lease properties, kept under the store's key (leaseProperties, with the time
        /// of their fetch in leasePropertiesTime). They are fetched again unless cachedOnly, or
        /// unless the kept ones are younger than minimumFrequencyInHours; a store that cannot be
        /// reached leaves the kept ones (null when there are none).
        /// </summary>
        public override LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, int minimumFrequencyInHours, bool cachedOnly = false)
        {
            string cached = Get("leaseProperties");
            bool fresh = DateTime.TryParse(Get("leasePropertiesTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime fetched)
                && DateTime.UtcNow - fetched < TimeSpan.FromHours(minimumFrequencyInHours);
            if (!cachedOnly && !(fresh && !string.IsNullOrEmpty(cached)))
            {
                try
                {
                    string json = CreateStoreService(allowCredUi).GetLeaseProperties();
                    // Only an answer that reads as lease properties replaces the kept one.
                    JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(json);
                    Set("leaseProperties", json);
                    Set("leasePropertiesTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                    cached = json;
                }
                catch (Exception e)
                {
                    TraceModule.UninterestingError(e, "Lease properties of {0} not fetched", ID);
                }
            }

            return string.IsNullOrEmpty(cached) ? null : JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(cached);
        }

        public override string GetCachedLeaseProperties()
        {
            return Get("leaseProperties") ?? string.Empty;
        }

        public override void ShowReconnectionPrompt(int sessionCount, Window owner = null)
        {
            TraceModule.Trace("{0} session(s) of {1} can be reconnected", sessionCount, ID);
        }

        /// <summary>
        /// privateid is the resource's RID or the store's own id for it.
        /// </summary>
        public string GetICAFile(string privateid, string retryKey, bool allowCredUi, out string url, bool isRequestForPreLaunch, string transactionId)
        {
            StoreService service = CreateStoreService(allowCredUi);
            IResource resource = mstate.Resources.FirstOrDefault(r => r.Provider == this && (r.RID == privateid || r.IdWithinFarm == privateid));
            Uri icaUrl = resource?.IcaLaunchUrl ?? service.IcaLaunchUrlFor(privateid);
            url = icaUrl.ToString();
            string launchParam = launchParamJson;
            launchParamJson = null;
            return service.GetIcaFile(icaUrl, launchParam);
        }

        /// <summary>
        /// The parameters go with the next ICA file request.
        /// </summary>
        public bool SetLaunchParam(string strJasonLaunchParam)
        {
            launchParamJson = strJasonLaunchParam;
            return true;
        }
    }
}
