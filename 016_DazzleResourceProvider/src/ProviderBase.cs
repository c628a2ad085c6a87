namespace Dazzle.ResourceProvider
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using System.Xml;
    using BaseClassLibrary;
    using BaseClassLibrary.Helper.Diagnostics;
    using BaseClassLibrary.Net;
    using BaseClassLibrary.Network;
    using BaseClassLibrary.Registry;
    using Cookie = BaseClassLibrary.Net.Cookie;
    using LaunchUtils.CCM;
    using Dazzle;
    using Dazzle.Model;
    using Dazzle.Logger;
    using Microsoft.Win32;
    using Shared;

    /// <summary>
    /// Base class for resource providers. Implements common functionality and also 
    /// extend the ObservableBase class to have useful functionalities.
    /// </summary>
    public abstract class ProviderBase : ObservableBase, IProvider, IDbDump
    {
        /// <summary>
        /// for using the more traces in XenApp 
        /// so as to know exact Sessions Status
        /// </summary>
        public enum SessionState
        {
            /// <summary>
            /// for session state active
            /// </summary>
            SessionStateActive = 0,

            /// <summary>
            /// for session state disconnected
            /// </summary>
            SessionStateDisconnected = 1,

            /// <summary>
            /// for all sessions
            /// </summary>
            SessionStateAll = 2
        }

        /// <summary>
        /// Tracer for the provider messages.
        /// </summary>
        public readonly TraceModule TraceModule;

        /// <summary>
        /// State object
        /// </summary>
        protected readonly IGlobalState mstate;       

        /// <summary>
        /// Path to registry under which 'HKCU' has been removed
        /// </summary>
        protected readonly string RegistryKeyUnderCU;

        /// <summary>
        /// provider based configuration
        /// </summary>
        protected IProviderSettings _config;       

        /// <summary>
        /// override flag for changeInAuthDomain
        /// </summary>
        private bool _changeInAuthDomainObserved;

        /// <summary>
        /// override flag for owof setting
        /// </summary>
        private bool _OfflineWebStoreReady;        

        /// <summary>
        /// The most recent time at which this provider was successfully refreshed.
        /// </summary>
        private DateTime _LastRefreshTime;

        /// <summary>
        /// This one instance is exposed through Categories and updated in place by
        /// ListUtils.UpdateList, never replaced.
        /// </summary>
        private readonly ObservableCollection<string> _categories = new SmartObservableCollection<string>();


        /// <summary>
        /// Unknown until a refresh sets a status; Reset also returns it here, without raising a
        /// change notification.
        /// </summary>
        private LastRefreshStatus _lastRefreshStatus = LastRefreshStatus.Unknown;

        /// <summary>
        /// The most recent time at which user has used workspace UI client app. Main use case for this is to know User Idle time
        /// </summary>
        private DateTime _LastActiveTime;

        /// <summary>
        /// The most recent Login time to handle Idle timeout - IDLE TIMEOUT STORE
        /// </summary>
        private double _lastLoginTimeForCloud;

        /// <summary>
        /// Indicates that an explicit logout happened
        /// </summary>
        private bool _isPreviousLogoutExplicit;

        /// <summary>
        /// last refresh leasing endpoint time
        /// </summary>
        private DateTime _lease_LastRefreshLeasingEndPointTime;

        /// <summary>
        /// last refresh lease sync endpoint time
        /// </summary>
        private DateTime _lease_LastRefreshLeasingSyncEndPointTime;

        /// <summary>
        /// last Call Home Time
        /// </summary>
        private DateTime _lease_LastCallHomeTime;
        
        /// <summary>
        /// last CLSync Cycle Completed Status
        /// </summary>
        private string _LastClSyncCycleCompletedStatus;

        /// <summary>
        /// last lease detach sync status
        /// </summary>
        private string _lease_LastLeaseSyncStatus;

        /// <summary>
        /// number of to be downloaded apps since last CLSync
        /// </summary>
        private string _lease_ToBeDownloadedInLastCLSync;

        /// <summary>
        /// number of downloaded apps since last CLSync
        /// </summary>
        private string _lease_DownloadedInLastCLSync;        
        
        /// <summary>
        /// frequency of lease endpoint refresh in minutes
        /// </summary>
        private int _lease_RefreshEndPointsFrequencyInMinutes = -1;

        /// <summary>
        /// Set once a cache read succeeds and cleared only by Reset; together with _readFromNetwork
        /// it sends later refreshes to the in-memory list.
        /// </summary>
        private bool _readFromCache;

        /// <summary>
        /// Set after a successful GetResources on the Forced path; cleared only by Reset.
        /// </summary>
        private bool _readFromNetwork;

        /// <summary>
        /// Default frequency of endpoints refresh
        /// </summary>
        public const int defaultRefreshEndPointsFrequencyInMinutes = 24 * 60;                                                                                                           //One day                                     

        private string _EndpointKeyId;

        private string _IsSubProviderOf;

        /// <summary>
        /// Retrieves the full list of resources provided by this provider, without any attempt
        /// to retrieve them from a cache. Can display dialogs interacting with the user during this
        /// time to resolve connection problems etc.
        /// Note that allowCredUi may or may not be honoured: providers must typically call
        /// ObrotroExtensions::AuthenticateUserForUntrustedSitesIfPreferred which applies the user's setting to
        /// turn this off.
        /// </summary>
        /// <param name="allowCredUi">If the CC should prompt for credentials.</param>
        /// <returns>list of resources.</returns>
        protected abstract IList<IResource> GetResources(bool allowCredUi);

        /// <summary>
        /// Gets the 'ID' of this provider.
        /// </summary>
        public abstract string ID
        {
            get;
        }

        /// <summary>
        /// Gets or sets Friendlyname,it is the name used for the provider.
        /// </summary>
        public abstract string FriendlyName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the final store name generated that will be used in Cleanup,AppCenter 
        /// applications and desktops grouping.
        /// </summary>
        public abstract string StoreName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the store enforced by admin settings.
        /// </summary>
        public abstract string NameEnforcedByAdmin
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description of this provider.
        /// </summary>
        public abstract string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ServiceRecordId of this provider.
        /// </summary>
        public abstract string ServiceRecordId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserName.
        /// </summary>
        public abstract string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserGuid.
        /// </summary>
        public abstract string UserGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserOid.
        /// </summary>
        public abstract string UserOid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserSid.
        /// </summary>
        public abstract string UserSID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the StoreGuid.
        /// </summary>
        public abstract string StoreGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the config URL of this provider.
        /// </summary>
        public abstract string ConfigURL { get; set; }

        /// <summary>
        /// Gets or sets the gateway URL set by ADMIN/user.
        /// </summary>
        public abstract string GatewayURL { get; set; }

        /// <summary>
        /// Gets or sets the config URL added by the admin/user.
        /// </summary>
        public abstract string SourceAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the provider was discovered from email address.
        /// </summary>
        public abstract bool IsDiscoveredByEmail { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this resource will be enabled/disabled by Admin.
        /// </summary>
        public abstract bool EnabledByAdmin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this resource has been enabled/disabled by user override.
        /// Null for default, false for explicitly disabled, true for explicitly enabled.
        /// </summary>
        public abstract bool? EnabledUserOverride { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the provider as set by the administrator.
        /// </summary>
        public abstract string ConfiguredByAdministator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the desktop shortcuts
        /// should be enabled for users or not.
        /// If enabled, the desktop shortcuts will be available on the client machine
        /// the same is disabled if this set to false.
        /// </summary>
        public abstract bool UserEnabledDesktopShortcuts
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the network location set by ADMIN/user.
        /// It can be Public,Private,Unknown
        /// </summary>
        public NetworkLocation NetworkLocation { get; set; }
        public EventHandler InactivityLogOffInitiated { get; set; }

        /// <summary>
        /// Gets the settings for this provider.
        /// </summary>
        public IProviderSettings Settings 
        {
            get { return this._config; }
        }

        /// <summary>
        /// Method to signal when we change the delivery service set.
        /// </summary>
        public void ChangeDeliveryServiceSetForCloudStores()
        {
        }

        /// <summary>
        /// Removes any cached credentials, for example re-initialises any authentication handles
        /// used when enumerating this service.
        /// </summary>
        /// <param name="keepUsername">Indicates whether to clear username or not.</param>
        public abstract void FlushCredentials(bool keepUsername);

        /// <summary>
        /// Gets the factory that created this Provider
        /// </summary>
        public abstract IProviderFactory Factory
        {
            get;
        }

        /// <summary>
        /// Reconnect user sessions.
        /// </summary>
        /// <param name="allowCredUi">If the CC should prompt for credentials.</param>
        /// <param name="appToLookFor">The appToLookFor</param>
        /// <param name="owner">The window for any dialogs to be opened over</param>
        /// <param name="Show">Reference to show credential dialog</param>
        /// <param name="UpdateLaunchBox">Reference to Status/progress update method</param>
        /// <param name="NotifyLaunchError">Reference to the Notify error method</param>
        /// <param name="SetLaunchErrorCode">Reference to set launch error code method</param>
        /// <param name="AddBreadCrumb">Stores the supportability events information.</param>
        /// <param name="isBackgroundSilentLaunch">For Provider: the launch is not from RC SC so no popup needed</param>
        /// <param name="isExplicitRefresh">Gets or sets a value indicating whether the session reconnection call is explicit refresh call triggered from UI.</param>
        /// /// <param name="sessionLaunchAnalyticsProperties">TSA properties</param>
        /// /// <param name="sessionLaunchEvent">launch supporatability event to log more info details</param>
        /// <returns>Returns the status of reconnect operation</returns>
        public abstract ReconnectStatus ReconnectUserSessions(bool allowCredUi, string appToLookFor, Window owner = null, Func<string, string, string, string, bool?, uint> Show = null, Action<uint, string, uint, string, bool> UpdateLaunchBox = null, Action<string, string, string, string, string, string> NotifyLaunchError = null, Action<string, string, string> SetLaunchErrorCode = null, Action<string, string> AddBreadCrumb = null, bool isBackgroundSilentLaunch = false, bool isExplicitRefresh = false, 
            Dazzle.BaseClassLibrary.SessionLaunchEvent.SessionLaunchEvent sessionLaunchEvent = null, Dazzle.BaseClassLibrary.SessionLaunchEvent.SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = null);

        /// <summary>
        /// Show reconnection prompt.
        /// </summary>
        /// <param name="sessionCount">Number of sessions</param>
        /// <param name="owner">The window for any dialogs to be opened over</param>
        public abstract void ShowReconnectionPrompt(int sessionCount, Window owner = null);        

        /// <summary>
        /// Gets the 'StoreConfigurationStatus' of this provider.
        /// It checks different status to determine the status of store.
        /// </summary>
        public abstract StoreConfigurationStatus StoreConfigurationStatus
        {
            get;
            set;
        }        

        /// <summary>
        /// Get the url for adding NGS cookies.
        /// </summary>
        /// <returns> Url of the cookies</returns>
        public abstract string GetCookiesUrl();    

        /// <summary>
        /// Gets or sets the 'TryOfflineClicked' of this provider.
        /// </summary>
        public bool TryOfflineClicked
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the 'IsTryOfflineVisible' of this provider.
        /// </summary>
        public bool IsTryOfflineVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the previous provider settings, which will be used to detect changes in provider data
        /// </summary>
        /// <param name="mstate">State object.</param>
        /// <param name="key">Previous settings key.</param>
        /// <param name="tracer">Trace module.</param>
        protected ProviderBase(IGlobalState mstate, RegistryKey key, TraceModule tracer)
            : this(mstate, LiveRegistryKey.Wrap(key), tracer)
        {
        }

        /// <summary>
        /// Constructor for ProviderBase.
        /// </summary>
        /// <param name="mstate">State object.</param>
        /// <param name="key">Key value.</param>
        /// <param name="tracer">Trace module.</param>
        protected ProviderBase(IGlobalState mstate, IRegistryKey key, TraceModule tracer)
        {
            this.TraceModule = tracer;
            this.mstate = mstate;
            if (key != null)
            {
                var rcu = key.Name;
                // The registry path is kept only for keys under HKEY_CURRENT_USER, e.g.
                // "HKEY_CURRENT_USER\Software\X\S1" becomes "Software\X\S1". For any other hive it
                // stays null, so every persisting setter below only updates memory,
                // RemoveFromRegistry does nothing and MayChangeNameOrConfig is false.
                this.RegistryKeyUnderCU =
                    rcu.CustomStartsWith("HKEY_CURRENT_USER\\", StringComparison.Ordinal)
                        ? rcu.Substring("HKEY_CURRENT_USER\\".Length)
                        : null;
                // An empty SubStoreOf is treated as no parent. The IsSubProviderOf setter writes
                // null as an empty string, so the two round-trip.
                this._IsSubProviderOf = (string)key.GetValue("SubStoreOf", null);
                if (string.IsNullOrEmpty(this._IsSubProviderOf))
                {
                    this._IsSubProviderOf = null;
                }

                // These values are read as strings, matching the setters, which always write
                // RegistryValueKind.String. A failed parse leaves the flag false.
                bool.TryParse((string)key.GetValue("OfflineWeb", "false"), out this._OfflineWebStoreReady);

                bool.TryParse((string)key.GetValue("ChangeInAuthDomainObserved", false.ToString()), out this._changeInAuthDomainObserved);

                // Times are stored with DateTime.ToString() and read back with DateTime.TryParse,
                // both in the current culture. Only whole seconds survive, and a value written
                // under another culture or left empty loads as DateTime.MinValue.
                this._LastRefreshTime = DateTime.TryParse((string)key.GetValue("LastRefreshTime", string.Empty), out var _lastRefreshTime) ? _lastRefreshTime : DateTime.MinValue;

                this._LastActiveTime = DateTime.TryParse((string)key.GetValue("LastActiveTime", string.Empty), out var _lastActiveTime) ? _lastActiveTime : DateTime.MinValue;

                // A value that does not parse as a bool loads as false.
                if (!bool.TryParse((string)key.GetValue("isPreviousLogoutExplicit", false.ToString()), out this._isPreviousLogoutExplicit))
                {
                    this._isPreviousLogoutExplicit = false;
                }
            }

            // The settings start with no registry path; ReInitSettings points them at the store's
            // Properties key once a ServiceRecordId is known.
            this._config = new ProviderSettings(null);
        }

        /// <summary>
        /// Gets or sets a value indicating if the Authentication Domain was changed.
        /// </summary>
        public bool ChangeInAuthDomainObserved
        {
            get
            {
                return this._changeInAuthDomainObserved;
            }

            set
            {
                // Each persisting setter writes the registry first and then the field. When the
                // key is missing, the value lives only in memory; if SetValue throws, the field
                // keeps its old value.
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("ChangeInAuthDomainObserved", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._changeInAuthDomainObserved = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether OfflineWeb store is ready.
        /// </summary>
        public bool OfflineWebStoreReady
        {
            get
            {
                return this._OfflineWebStoreReady;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("OfflineWeb", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._OfflineWebStoreReady = value;
            }
        }

        /// <summary>
        /// Gets or sets the time at which this provider was last refreshed.
        /// </summary>
        public DateTime LastRefreshTime
        {
            get
            {
                return this._LastRefreshTime;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("LastRefreshTime", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._LastRefreshTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the time at which user has last launched a resource from Node-WCA or using command line hooks.
        /// </summary>
        public DateTime LastActiveTime
        {
            get
            {
                return _LastActiveTime;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("LastActiveTime", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._LastActiveTime = value;
            }
        }

        /// <summary>
        /// Refresh the settings for this provider
        /// </summary>
        protected virtual void ReInitSettings()
        {
            string localSRID = this.ServiceRecordId;
            if (!string.IsNullOrEmpty(localSRID))
            {
                // A non-empty ServiceRecordId, e.g. "abc", selects
                // Software\Obrotro\Receiver\SR\Store\abc\Properties; a null or empty one
                // re-initialises the settings with no path.
                this._config.ReInit(@"Software\Obrotro\Receiver\SR\Store\" + localSRID + @"\Properties");
            }
            else
            {
                this._config.ReInit((string)null);
            }
        }

        /// <summary>
        /// Produce a human-readable string for this provider.
        /// </summary>
        /// <returns>String for this provider</returns>
        public override string ToString()
        {
            return this.GetType().Name + "(" + this.ID + ")";
        }

        /// <summary>
        /// Whether given object is equal to this provider
        /// </summary>
        /// <param name="obj">Object to compare with</param>
        /// <returns>Returns true if the object is equal, else returns false</returns>
        public override bool Equals(object obj)
        {
            // Two providers are equal only when both the runtime type and ID match; GetHashCode
            // depends on ID alone, so ID must not change while the provider sits in a hashed
            // collection.
            return obj is ProviderBase && this.GetType().Equals(((ProviderBase)obj).GetType()) &&
                string.Equals(this.ID, ((ProviderBase)obj).ID);
        }

        /// <summary>
        /// Returns a hash value based on the provider's id.
        /// </summary>
        /// <returns>Returns the generated hash code value.</returns>
        public override int GetHashCode()
        {
            // A persistent hash keeps the value independent of the process, unlike
            // string.GetHashCode on .NET 8, which is randomised per process.
            return this.ID.GetPersistentHashCode();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        /// <param name="disposing">Set this value as true to disposing the process</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Gets the categories.
        /// </summary>
        public virtual ObservableCollection<string> Categories
        {
            get
            {
                return this._categories;
            }
        }

        /// <summary>
        /// Gets or sets the last refresh status.
        /// </summary>
        public LastRefreshStatus LastRefreshStatus 
        {
            get
            {
                return this._lastRefreshStatus;
            }

            set
            {
                // Listeners are notified only on an actual change; setting the current value again
                // raises nothing.
                if (value != this._lastRefreshStatus)
                {
                    this._lastRefreshStatus = value;
                    this.NotifyPropertyChanged("LastRefreshStatus");
                }
            }
        }

        /// <summary>
        /// Gets or sets the time at which user has last logged in.
        /// </summary>
        public double LastLoginTimeForCloud
        {
            get
            {
                // Zero marks "not loaded yet", so a stored or missing zero is read again from the
                // registry on every get. A missing key or value that does not parse gives 0.
                if (this._lastLoginTimeForCloud == 0 && RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        double output = 0.0;
                        if (double.TryParse(key?.GetValue("lastLoginTime")?.ToString(), out output))
                        {
                            this._lastLoginTimeForCloud = output;
                        }
                        else
                        {
                            Tracer.Misc.Trace("Unable to parse LastLoginTimeForCloud from registry, setting to 0");
                            _lastLoginTimeForCloud = 0.0;
                        }
                    }
                }

                return this._lastLoginTimeForCloud;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            // double.ToString on .NET 8 gives the shortest text that parses back
                            // to the same value, in the current culture that the getter also uses.
                            key.SetValue("lastLoginTime", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._lastLoginTimeForCloud = value;
            }
        }


        /// <summary>
        /// Retrieves the full list of resources provided by this provider, without any attempt
        /// to retrieve them from a cache. Can display dialogs interacting with the user during this
        /// time to resolve connection problems etc.
        /// Note that allowCredUi may or may not be honoured: providers must typically call
        /// ObrotroExtensions::AuthenticateUserForUntrustedSitesIfPreferred which applies the user's setting to
        /// turn this off.
        /// </summary>
        /// <param name="allowCredUi">If the CC should prompt for credentials.</param>
        /// <returns>list of resources.</returns>
        public virtual IList<IResource> GetResourcesCore(bool allowCredUi)
        {
            return null;
        }

        /// <summary>
        /// Returns a file version to use for caching, or null if no caching should be performed for this provider type.
        /// </summary>
        protected virtual string CachingFileVersion()
        {
            return null;
        }

        /// <summary>
        /// Caches any extra attributes in the XmlDocument
        /// </summary>
        /// <param name="doc">The xml doc to cache to</param>
        protected virtual void CacheAttributes(XmlDocument doc)
        {
            return;
        }

        /// <summary>
        /// Restores any extra attributes from the XmlDocument
        /// </summary>
        /// <param name="doc">The doc to read from</param>
        protected virtual void RestoreAttributes(XmlDocument doc)
        {
            return;
        }

        /// <summary>
        /// Serialize a single resource in XML form, appending it to the given 'parent' element.
        /// </summary>
        /// <param name="parent">The parent element</param>
        /// <param name="r">The resource to cache</param>
        protected virtual void CacheResourceToXml(XmlElement parent, IResource r)
        {
            return;
        }

        /// <summary>
        /// Reconstitute a resource from Xml.
        /// </summary>
        /// <param name="el">The resource to reconstitute from</param>
        /// <returns></returns>
        protected virtual IResource RestoreResourceFromXml(XmlElement el)
        {
            return null;
        }

        /// <summary>
        /// Gets the final file name to which the application list will be cached to.
        /// </summary>
        private string CacheFileName
        {
            get
            {
                // The ID becomes part of the file name: ID "s1" gives "s1_Cache.xml" in the cache
                // directory.
                return Path.Combine(Config.CacheDirectory, this.ID + "_Cache.xml");
            }
        }

        /// <summary>
        /// Gets the type of Store a provider is.
        /// </summary>
        public virtual StoreType StoreType
        {
            get
            {
                // Hidden stores are InvisibleNonservice; the continuation fetches icons eagerly
                // only for Service stores.
                return this.Settings.HideStore ? StoreType.InvisibleNonservice : StoreType.Service;
            }
        }

        /// <summary>
        /// Resets refresh statistics
        /// </summary>
        /// <param name="clearPersistentCaches">Also clear on-disk caches</param>
        public virtual void Reset(bool clearPersistentCaches)
        {
            // The field is set directly, so no change notification is raised during the reset.
            this._lastRefreshStatus = LastRefreshStatus.Unknown; // prevents bogus UX from being computed
            this._readFromCache = false;
            this._readFromNetwork = false;
            this.LastEnumerationWasPartial = false;
            // Going through the property also writes DateTime.MinValue to the registry when a path
            // is set.
            this.LastRefreshTime = DateTime.MinValue;

            // Without clearPersistentCaches the disk file stays, so the next CacheOrNetwork
            // refresh can still load it.
            if (clearPersistentCaches)
            {
                this.InvalidateCacheFile();
            }
        }

        /// <summary>
        /// Clear on-disk cache for this provider
        /// </summary>
        public virtual void InvalidateCacheFile()
        {
            try
            {
                // Flush cache
                if (File.Exists(this.CacheFileName))
                {
                    File.Delete(this.CacheFileName);
                }
            }
            catch (Exception e)
            {
                // Ignore error
                this.TraceModule.Error(e, "Error deleting cache file");
            }
        }

        /// <summary>
        /// Cache current application list to XML file on disk so that list can be restored when for eg. machine is offline.
        /// </summary>
        /// <param name="overrideIfAlreadyExists">can flush previous cache file, if any</param>
        /// <param name="resources">Application list to cache</param>
        public virtual void CacheResourceList(bool overrideIfAlreadyExists, IEnumerable<IResource> resources)
        {
            string fn = this.CacheFileName;
            // Without overrideIfAlreadyExists an existing file is kept even when the list has
            // changed.
            if (!overrideIfAlreadyExists && File.Exists(fn))
            {
                // No need to modify the file
                return;
            }

            var providerApiVersion = this.CachingFileVersion();
            // A null version means this provider type does not write a cache; only
            // CacheResourceList checks for it.
            if (providerApiVersion == null)
            {
                // This provider opts out of being cached
                return;
            }

            try
            {
                var doc = new XmlDocument();
                var root = doc.CreateElement("resources");

                root.SetAttribute("version", providerApiVersion);
                // partial and supportsSubscription are written only when true;
                // RestoreCachedResourceList treats a missing attribute as false.
                if (this.LastEnumerationWasPartial)
                {
                    root.SetAttribute("partial", "true");
                }
                if (this.SupportsSubscription)
                {
                    root.SetAttribute("supportsSubscription", "true");
                }
                doc.AppendChild(root);

                this.CacheAttributes(doc);

                Tracer.DServices.Trace("Caching all the Resources To xml");
                // All resources are serialised before the old file is deleted, so an exception
                // while building the document leaves the previous cache in place.
                foreach (IResource r in resources)
                {
                    this.CacheResourceToXml(root, r);
                }
                
                // File.Delete does nothing for a missing file; after this point a failed save
                // leaves no cache file at all.
                File.Delete(fn); // Don't overwrite - CreateNew.
                // CreateDirectory does nothing when the directory already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(fn));
                doc.Save(fn);
                Tracer.Misc.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": Store_Cached");
                Tracer.DServices.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityEnumeration + " Caching of the resources to the disk completed");
            }
            catch (Exception e)
            {
                // Ignore errors.
                this.TraceModule.Error(e, "Error caching resource list on disk");
                Tracer.DServices.AOLogUserActivityWarning(Config.SupportabilityPrefix + Config.SupportabilityEnumeration + " Error caching resources list on disk");
            }
        }

        /// <summary>
        /// Retrieves the users information like Locale, Username, etc. configured with VDA.
        /// </summary>
        /// <param name="allowCredUi"> allowCredUi </param>
        /// <returns>UserInfo Model</returns>
        public virtual UserInfo GetUserInfo(bool allowCredUi)
        {
            return null;
        }

        /// <summary>
        /// Gets the ngs cookie.
        /// </summary>
        /// <param name="allowCredUi">bool : allow credential UI </param>
        /// <param name="ngsEndPointUrl">string : Ngs end point url</param>
        /// <param name="isSilentLogin">bool : end point url</param>
        /// <param name="storeUrl">bool : end point url</param>
        /// <returns>ngs cookie</returns>
        public virtual string GetNgsCookieFromEndPoints(bool allowCredUi, string ngsEndPointUrl, bool isSilentLogin, string storeUrl)
        {
            return string.Empty;
        }            

        /// <summary>
        /// Prepare and send generic http request asynchronously
        /// </summary>
        /// <param name="allowCredUi">is credential ui allowed </param>
        /// <param name="requestUri">http/https request uri</param>
        /// <param name="packedHeaders">http headers</param>
        /// <param name="data">http body data</param>
        /// <param name="method">http method (GET, POST)</param>
        /// <param name="saveasfile">flag if it's an http save as file operation</param>
        /// <param name="isSilentLogin">flag for silent login</param>
        /// <returns>A dictionary object of String key-value pairs containing useful cookies and headers</returns>
        public virtual Task<Dictionary<String, String>> SendAndReceiveAsync(bool allowCredUi, Uri requestUri, Dictionary<String, String> packedHeaders, String data, String method, String saveasfile, bool isSilentLogin = false)
        {
            return null;
        }

        /// <summary>
        /// Prepare and send generic http request asynchronously
        /// </summary>
        /// <param name="allowCredUi">is credential ui allowed</param>
        /// <param name="requestUri">http/https request uri</param>
        /// <param name="packedHeaders">http headers</param>
        /// <param name="data">http body data</param>
        /// <param name="method">http method (GET, POST)</param>
        /// <param name="saveasfile">flag if it's an http save as file operation</param>
        /// <param name="isSilentLogin">flag for silent login</param>
        /// <returns>A dictionary object of String key-value pairs containing useful cookies and headers</returns>
        public virtual Task<Dictionary<String, String>> SendAndReceiveAsyncWithToken(bool allowCredUi, Uri requestUri, Dictionary<String, String> packedHeaders, String data, String method, String saveasfile, bool isSilentLogin = false)
        {
            return null;
        }


        /// <summary>
        /// Gets the ds auth secondary token.
        /// </summary>
        /// <param name="uri"> The URI.</param>
        /// <param name="secondaryDSAuthToken">out : secondaryDSAuth token</param>
        /// <param name="allowCredUi">if true, prompt for SSO/Basic credentials</param>
        public virtual void GetDSAuthSecondaryToken(Uri uri, ref string secondaryDSAuthToken, bool allowCredUi = true)
        {            
        }

        /// <summary>
        /// Send cancel to storefront  for a service provider.
        /// </summary>
        /// <param name="launchCancellationToken">This is the correlation id sent during launch</param>
        /// <param name="launchCancelUrl">This URL will be sent during launch response from SF</param>
        /// <param name="cancellationReason">reason for cancellation</param>
        /// <param name="cancellationReasonText">detailed text reason for cancellation</param>
        public virtual void SendCancelOrErrorEventToStorefront(string launchCancellationToken, string launchCancelUrl, string cancellationReason, string cancellationReasonText)
        {
        }

        /// <summary>
        /// Checks if provider is already logged in to service
        /// </summary>
        /// <param name="authTokenServiceUrl">url for auth token service</param>
        /// <returns>true if provider is already logged on to service</returns>
        public virtual bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            return false;
        }

        /// <summary>
        /// Sends a power-off request to the master desktop. The request contains the machineToken
        /// and network login information.
        /// </summary>
        /// <param name="machinePowerOffUrl">MachinePowerOff Url</param>
        /// <returns>response json string</returns>
        public virtual string PerformMachinePowerOff(Uri machinePowerOffUrl)
        {
            return String.Empty;
        }

        /// <summary>
        /// Fetches the list of services for which token was obtained
        /// </summary>
        /// <param name="allowCredUi">Allow Pannagent to throw Credential UI</param>
        /// <returns>comma separated list of services</returns>
        public virtual string GetAnalyticsServiceTokenInfo(bool allowCredUi)
        {
            return null;
        }

        /// <summary>
        /// Gets or sets a value indicating if user explicitly clicks on Logoff/Login using Native or System Browser
        /// </summary>
        public bool IsPreviousLogoutExplicit
        {
            get
            {
                return this._isPreviousLogoutExplicit;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("isPreviousLogoutExplicit", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._isPreviousLogoutExplicit = value;
            }
        }

        /// <summary>
        /// Gets or sets last refresh leasing endpoint time
        /// </summary>
        public DateTime Lease_LastRefreshLeasingEndPointTime
        {
            get
            {
                return _lease_LastRefreshLeasingEndPointTime;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("leaseLastRefreshLeasingEndPointTime", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._lease_LastRefreshLeasingEndPointTime = value;
            }
        }

        /// <summary>
        /// Gets or sets last refresh lease sync endpoint time
        /// </summary>
        public DateTime Lease_LastRefreshLeasingSyncEndPointTime
        {
            get
            {
                return _lease_LastRefreshLeasingSyncEndPointTime;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("leaseLastRefreshLeasingSyncEndPointTime", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._lease_LastRefreshLeasingSyncEndPointTime = value;
            }
        }

        /// <summary>
        /// Gets or sets last call homt time
        /// </summary>
        public DateTime Lease_LastCallHomeTime
        {
            get
            {
                // DateTime.MinValue marks "not loaded yet". Setting MinValue, or a stored value
                // that does not parse, makes the next get read the registry again.
                if (_lease_LastCallHomeTime == DateTime.MinValue && RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        object lastCallHomeTime = key?.GetValue("leaseLastCallHomeTime");
                        if (lastCallHomeTime != null && (DateTime.TryParse(lastCallHomeTime.ToString(), out DateTime lastCallHomeDateTime)))
                        {
                            _lease_LastCallHomeTime = lastCallHomeDateTime;
                        }
                    }
                }

                return _lease_LastCallHomeTime;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("leaseLastCallHomeTime", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }
                
                this._lease_LastCallHomeTime = value;
            }
        }

        /// <summary>
        /// Gets or sets last CLSync Cycle Completed Status.
        /// </summary>
        public string LastClSyncCycleCompletedStatus
        {
            get
            {
                // Null or empty marks "not loaded yet". A missing value is cached as empty, so it
                // is read again on every get.
                if (string.IsNullOrEmpty(_LastClSyncCycleCompletedStatus) && RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        object LastClSyncCycleCompletedStatus = key?.GetValue("LastClSyncCycleCompletedStatus");
                        this._LastClSyncCycleCompletedStatus = LastClSyncCycleCompletedStatus?.ToString() ?? string.Empty;
                    }
                }

                return _LastClSyncCycleCompletedStatus;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            // The value must not be null when a registry path is set, because
                            // ToString is called on it before the field is assigned.
                            key.SetValue("LastClSyncCycleCompletedStatus", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._LastClSyncCycleCompletedStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets last lease detach sync status
        /// </summary>
        public string Lease_LastLeaseSyncStatus
        {
            get
            {
                if (string.IsNullOrEmpty(_lease_LastLeaseSyncStatus) && RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        object lastLeaseSyncStatus = key?.GetValue("leaseLastSyncStatus");
                        this._lease_LastLeaseSyncStatus = lastLeaseSyncStatus?.ToString() ?? string.Empty;
                    }
                }

                return _lease_LastLeaseSyncStatus;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("leaseLastSyncStatus", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._lease_LastLeaseSyncStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets number of to be downloaded apps since last CLSync
        /// </summary>
        public string Lease_ToBeDownloadedInLastCLSync
        {
            get
            {
                // Returns only what was set during this process; the constructor does not load
                // this value.
                return _lease_ToBeDownloadedInLastCLSync;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("leaseToBeDownloadedInLastCLSync", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._lease_ToBeDownloadedInLastCLSync = value;
            }
        }

        /// <summary>
        /// Gets or sets number of downloaded apps since last CLSync
        /// </summary>
        public string Lease_DownloadedInLastCLSync
        {
            get
            {
                return _lease_DownloadedInLastCLSync;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("leaseDownloadedInLastCLSync", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._lease_DownloadedInLastCLSync = value;
            }
        }        

        /// <summary>
        /// Gets or sets frequency of lease endpoint refresh
        /// </summary>
        public int Lease_RefreshEndPointsFrequencyInMinutes
        {
            get
            {
                // -1 marks "not loaded yet". A missing value gives the default of 1440 minutes,
                // which is then cached. A stored "60" gives 60, and text that is not a number
                // makes Convert.ToInt32 throw.
                if (RegistryKeyUnderCU != null && _lease_RefreshEndPointsFrequencyInMinutes == -1)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        _lease_RefreshEndPointsFrequencyInMinutes = Convert.ToInt32(key?.GetValue("leaseRefreshEndPointsFrequencyInMinutes") ?? defaultRefreshEndPointsFrequencyInMinutes);
                    }
                }

                // A stored "-1" stays the sentinel: the default is returned and the registry is
                // read again on the next get.
                if (-1 != _lease_RefreshEndPointsFrequencyInMinutes)
                {
                    return _lease_RefreshEndPointsFrequencyInMinutes;
                }
                else
                {
                    return defaultRefreshEndPointsFrequencyInMinutes;
                }
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("leaseRefreshEndPointsFrequencyInMinutes", value.ToString(), RegistryValueKind.String);
                        }
                    }
                }

                this._lease_RefreshEndPointsFrequencyInMinutes = value;
            }
        }

        /// <summary>
        /// Fetches call-home response from backend
        /// </summary>
        /// <param name="allowCredUi">CredUI flag</param>
        /// <param name="jsonPayload">Payload to be posted in call home</param>
        /// <param name="minimumFrequencyInMinutes">frequency in minutes between a call home</param>
        /// <param name="isSilentLogin">indicates silent login</param>
        /// <returns>LeasePropertiesResponseModel</returns>
        public virtual CallHomeResponseState GetCallHomeResponse(bool allowCredUi, string jsonPayload, int minimumFrequencyInMinutes, bool isSilentLogin = false)
        {
            return default(CallHomeResponseState);
        }

        /// <summary>
        /// Fetches and caches lease provisioning endpoint urls
        /// </summary>
        /// <param name="allowCredUi">CredUI flag</param>
        /// <param name="minimumFrequencyInHours">frequency in hours between a refresh</param>        
        /// <param name="cachedOnly">Returns only cached response</param>
        /// <returns>LeasePropertiesResponseModel</returns>
        public virtual LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, int minimumFrequencyInHours, bool cachedOnly = false)
        {
            return default(LeasePropertiesResponseModel);
        }

        /// <summary>
        /// Refreshes the endpoints. This is a dummy method
        /// </summary>
        /// <param name="allowCredUi">The allow cred UI.</param>
        /// <param name="minimumFrequencyInMinutes">The minimum frequency in minutes.</param>
        public virtual void RefreshLeaseEndpoints(bool allowCredUi, int minimumFrequencyInMinutes)
        {
        }

        #region Caching

        /// <summary>
        /// Gets the cached resource list.
        /// </summary>
        /// <returns>List of resource.</returns>
        public virtual IList<IResource> RestoreCachedResourceList()
        {
            try
            {
                // When caching is disabled the file is also deleted, so re-enabling caching cannot
                // load a stale list.
                if (Config.DisableCacheOfResourceList)
                {
                    this.InvalidateCacheFile();
                    return null;
                }

                string cacheFileName = this.CacheFileName;
                if (!File.Exists(cacheFileName))
                {
                    Tracer.DServices.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityEnumeration + " Resource Cache file does not exist");
                    return null;
                }

                Tracer.Misc.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": Store_Cached_Load_Start");
                Tracer.DServices.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityEnumeration + " Loading the cached resources from the disk");

                XmlDocument doc = new XmlDocument();
                doc.Load(cacheFileName);
                // The root is taken as the first child of the document; if that node is not an
                // element, the cast throws and the file is deleted below.
                XmlElement root = (XmlElement)doc.FirstChild;
                root.GetAttribute("version");
                // These two flags are restored from the file so they describe the cached list
                // rather than the last live enumeration.
                if (root.HasAttribute("partial") && root.GetAttribute("partial").Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    this.LastEnumerationWasPartial = true;
                }
                else 
                {
                    this.LastEnumerationWasPartial = false;
                }

                if (root.HasAttribute("supportsSubscription") && root.GetAttribute("supportsSubscription").Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    this.SupportsSubscription = true;
                }
                else
                {
                    this.SupportsSubscription = false;
                }

                // Extra attributes are restored before any resource, so RestoreResourceFromXml can
                // depend on them.
                this.RestoreAttributes(doc);

                IList<IResource> output = new List<IResource>();
                Tracer.DServices.Trace("Refreshing resources from cached XML");
                foreach (XmlNode node in root.ChildNodes)
                {
                    // Non-element nodes such as comments or whitespace are skipped.
                    if (node is XmlElement)
                    {
                        IResource restoreResource = this.RestoreResourceFromXml((XmlElement)node);
                        if (restoreResource == null)
                        {
                            // One entry that cannot be restored makes the whole cache unusable:
                            // the catch below deletes the file and returns null.
                            throw new Exception("Null");
                        }

                        output.Add(restoreResource);
                    }
                }

                Tracer.DServices.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityEnumeration + " Completed loading the cached resources from the disk");
                return output;
            }
            catch (Exception e)
            {
                // An unreadable file is deleted, so the next call goes to the network instead of
                // failing on the same file again.
                this.InvalidateCacheFile();
                this.TraceModule.Error(e, "Exception occur while reading the cache file.");
                Tracer.DServices.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityEnumeration + " Failed to read the cached resources from the disk");
                return null;
            }
        }

        #endregion
                                                                                                
        #region Refresh for worker thread

        /// <summary>
        /// To hold whether the resources are read from cache or network atleast once
        /// </summary>
        public bool HaveReadFromCacheOrNetwork
        {
            get
            {
                return this._readFromCache || this._readFromNetwork;
            }            
        }

        /// <summary>
        /// Enumerates the new list of resources from provider (from cache or from server). This method will be called
        /// from a worker thread to get a new list from the provider cache/server.
        /// </summary>
        /// <returns>A list of resources available to the client</returns>
        public IList<IResource> EnumRemoteResources()
        {
            IList<IResource> nl = new List<IResource>();

            // First try to get cached data quickly
            nl = this.RestoreCachedResourceList();

            // The network call, with credential UI allowed, and the cache rewrite run only when
            // the cache is disabled, missing or unreadable.
            if (nl == null)
            {
                // Failed to get cached list
                nl = this.GetResources(true);
                // The cache is overwritten with whatever the network returned.
                this.CacheResourceList(true, nl);
            }

            return nl;
        }
        #endregion

        #region Refresh on UI thread

        /// <inheritdoc/>
        public virtual bool RefreshResources(IList<IResource> local, RefreshMode networkMode, bool allowCredUi, Action actionOnNetwork, UserIntent intent)
        {
            CommsError errorFromNetwork = null;
            bool refreshedFromServer = false;
            // The block covers the whole refresh, including early returns and the final rethrow.
            using (TraceModule.Block(TraceKind.Extra1, "RefreshResources provider={0} net={1} cred={2}, intent = {3}", this, networkMode, allowCredUi, intent))
            {                
                Tracer.DServices.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityEnumeration + " Refreshing the resources for the provider " + this);
                // && binds tighter than ||, so this returns false in two cases. One is a store
                // that requires authentication, unless the intent is AppsOnly or None and the
                // refresh is Forced, or is LaunchTriggered before any network read. The other is
                // an Invalid store whose ServiceRecordId contains the dummy SRID. No status is
                // changed on either path.
                if (this.StoreConfigurationStatus == StoreConfigurationStatus.RequiresAuth && !((intent == UserIntent.AppsOnly || intent == UserIntent.None) && (networkMode == RefreshMode.Forced || (networkMode == RefreshMode.LaunchTriggered && !this._readFromNetwork))) ||
                    this.StoreConfigurationStatus == StoreConfigurationStatus.Invalid && this.ServiceRecordId.Contains(Config.dummySRID))
                {
                    // Store is in authentication state, do not refresh from network                
                    return false;
                }
                else if (this.IsDeleting)
                {
                    // This provider is being removed - do not attempt to refresh.
                    this.LastRefreshStatus = LastRefreshStatus.Error;
                    return false;
                }
                
                // Starts empty so the cache and old-resource branches always assign a list before
                // it is merged.
                IList<IResource> networkResources = new List<IResource>();

                // This loop steps between refresh modes until one branch breaks. LaunchTriggered
                // becomes Forced or OldResource. A Forced failure becomes CacheOnly. A cache miss
                // becomes Forced only when entered as CacheOrNetwork, otherwise OldResource.
                // Because CacheOnly never leads back to Forced, the loop ends after at most one
                // network attempt.
                while (true)
                {
                    if (networkMode == RefreshMode.LaunchTriggered)
                    {
                        // very first launch with empty cache file.
                        networkMode = this._readFromNetwork ? RefreshMode.OldResource : RefreshMode.Forced;
                    }
                    else if (networkMode == RefreshMode.Forced)
                    {
                        try
                        {
                            // Step 1: GET data from network                            
                            CommsError callbackError = null;

                            // Allow caller to take some action (on Automatic thread) before we start network
                            // activity.  This can abort the whole iteration by throwing CommsError.WasCancelled.
                            if (actionOnNetwork != null)
                            {
                                try
                                {
                                    actionOnNetwork();
                                }
                                catch (CommsError cbe)
                                {
                                    if (cbe.WasCancelled)
                                    {
                                        // A cancellation goes to the outer CommsError handler, not
                                        // out of the method, so the cache path still runs before
                                        // the error is rethrown at the end.
                                        throw;
                                    }

                                    // Allow kick-off of network activity (i.e. starting credential dialog) to throw
                                    // an exception: we can still proceed with refresh from the network.
                                    // A deleted authentication domain is rethrown so that the login box can be shown.
                                    if (cbe.CredentialsProblem == CredentialsFailure.AuthDomainDeleted)
                                    {
                                        throw cbe;
                                    }
                                    else
                                    {
                                        this.TraceModule.NetworkError(cbe, "Ignore error during callback - continue with refresh");
                                        // Other callback CommsErrors are remembered but do not
                                        // stop enumeration; errors that are not CommsError are
                                        // only traced.
                                        callbackError = cbe;
                                    }
                                }
                                catch (Exception ignore)
                                {
                                    this.TraceModule.UninterestingError(ignore, "Ignore error during callback - continue with refresh");
                                }
                            }

                            // IsCloudAccount returning null or false fails the pattern, so only a
                            // known cloud account counts as disabled, and only while online mode
                            // for cloud accounts is not turned off in Config.
                            bool isStoreDisabled = !Config.DisableOnlineModeForCloudAccount
                                && this.IsCloudAccount() is bool isCloudAccount && isCloudAccount;
                            // This condition equals "not (disabled and StoreRemove)": every other
                            // combination enumerates from the network.
                            if(!isStoreDisabled || (isStoreDisabled && intent != UserIntent.StoreRemove))
                            {
                                // Get the list of resources from Provider
                                networkResources = this.GetResources(allowCredUi);

                                // Config flags are re-read here so the ShowDisabledShortcuts check
                                // below sees the current setting.
                                Config.ReInitRequiredConfigFlags();

                                // Now remove the disabled apps as per config
                                if (!Config.ShowDisabledShortcuts && networkResources != null)
                                {
                                    // ToList takes a snapshot, so removing from networkResources
                                    // does not change the sequence being enumerated.
                                    foreach (var resource in networkResources.Where(r => SubscriptionStateUtils.IsDisabled(r.State)).ToList())
                                    {
                                        networkResources.Remove(resource);
                                        TraceModule.Trace("Remove disabled app - {0} , from Resources list", resource.FriendlyName);
                                    }
                                }
                            
                                // Do nothing more if a provider returned no list but we have an error
                                // from the callback above.
                                if (networkResources == null && callbackError != null)
                                {
                                    throw callbackError;
                                }

                                // Enumeration of resources succeeded. Also avoid trying network from now on.
                                this._readFromNetwork = true;
                                // _readFromNetwork is set before the uninstall echo, so a failure
                                // there still counts as a successful network read and later
                                // LaunchTriggered refreshes reuse the in-memory list.
                                try
                                {
                                    this.EchoOfflineUninstallsToServer(allowCredUi, networkResources);
                                }
                                catch (Exception e)
                                {
                                    // There are many other failures that could happen to the provider, many caused by user network
                                    // disassociation with the cloud store - do not surface stuff that might fail during silent
                                    // refresh of stores on resource enumeration.
                                    Tracer.DServices.Error(e, "Error resolving offline uninstalls (ignore)");
                                }
                            }
                            else if (isStoreDisabled && intent == UserIntent.StoreRemove)
                            {
                                // we need not refresh cldaccounts when we delete other stores
                                this.LastRefreshStatus = LastRefreshStatus.Unknown;
                                // Removing another store does not refresh a disabled cloud
                                // account: status goes to Unknown and nothing is merged or
                                // applied.
                                return false;
                            }
                        }
                        catch (CommsError e)
                        {
                            errorFromNetwork = e;                            
                            networkMode = RefreshMode.CacheOnly;
                            // A CommsError from the network step, including a cancellation or
                            // deleted auth domain rethrown from the callback, is kept and the list
                            // falls back to the cache. The error decides LastRefreshStatus below
                            // and is thrown again after the merged list has been applied.
                            continue;
                        }

                        break;
                    }
                    else if (networkMode == RefreshMode.CacheOnly || networkMode == RefreshMode.CacheOrNetwork)
                    {
                        // Step 2: Use the old resources if we read network or cache already.
                        if (this._readFromNetwork || this._readFromCache)
                        {
                            // Once cache or network has been read, later cache requests reuse the
                            // in-memory list instead of the disk file.
                            networkMode = RefreshMode.OldResource;
                            continue;
                        }

                        // Get the list from cache
                        networkResources = this.RestoreCachedResourceList();

                        if (networkResources != null)
                        {
                            // Got data from cache
                            Tracer.Misc.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": Store_Obtained");
                            this._readFromCache = true;
                            // The mode is set to CacheOnly even when entered as CacheOrNetwork.
                            // The merge below then treats the list as not freshly enumerated, and
                            // orphaned local entries are never marked CapAll.
                            networkMode = RefreshMode.CacheOnly;
                            break;
                        }
                        else
                        {
                            // Failed to get data from the cache, fall back to network or old resources
                            networkMode = networkMode == RefreshMode.CacheOrNetwork ? RefreshMode.Forced : RefreshMode.OldResource;
                        }
                    }
                    else
                    {
                        // get old resources
                        networkResources = this.mstate.Resources.Where(r => r.Provider == this).ToList();

                        // With no entries for this provider in the shared list, a copy of the
                        // caller's local list is used. Later removals therefore do not change the
                        // caller's list.
                        if (networkResources.Count == 0)
                        {
                            networkResources = new List<IResource>(local);
                        }

                        break;
                    }
                }

                // IsDeleting is checked again because Delete may start while the network call
                // runs. This path returns true, unlike the check before the loop.
                if (this.IsDeleting)
                {
                    // This provider is being removed - do not continue with refresh.
                    this.LastRefreshStatus = LastRefreshStatus.Error;
                    return true;
                }

                // GetResources or the cache may still hand back null; an empty list keeps the
                // merge and the Count check below working.
                if (networkResources == null)
                {
                    // Just in case
                    networkResources = new List<IResource>();
                }                
                
                // Step 3: Merge resource lists, and restore additional resources (e.g. existing icons & registry keys)
                var localOrphans = new List<IResource>();

                // Handle orphaned local resources when network refresh happened
                // If memory cache and local data is applicable for merge, Merge everything that is possible and know the orphaned local resources
                if (networkMode != RefreshMode.OldResource)
                {
                    foreach (IResource ll in local)
                    {
                        string lresourceId = ll.RID;
                        IResource rr = networkResources.FirstOrDefault(q => q.RID == lresourceId);
                        if (rr != null)
                        {
                            this.MergeLocalResource(rr, ll); // Found match: merge in any local UI tweaks
                        }                        
                        else
                        {
                            this.TraceModule.Trace(
                                "LocalResource {0} has no match on network. mode={1} err={2} s={3} p={4}",
                                ll, networkMode, errorFromNetwork, this._lastRefreshStatus, this.LastEnumerationWasPartial);
                            // An entry missing from the network list is marked CapAll only after a
                            // full Forced enumeration with no error and no partial result. After a
                            // cache read or a failed or partial call, its absence proves nothing.
                            if (errorFromNetwork == null && !this.LastEnumerationWasPartial && networkMode == RefreshMode.Forced)
                            {
                                // Full network enumeration completed and a local resource was not present - must have been
                                // deleted by admin.
                                ResourceSubscriptionStateUtils.SetFlag(ll, SubscriptionState.CapAll);
                            }
                            else if (this.Enabled)
                            {
                                // Can't really say - subscribe if not already
                                ResourceSubscriptionStateUtils.ClearFlag(ll, SubscriptionState.Unsubscribed);
                            }
                            else
                            {
                                // Won't be processed anyway - don't spoof subscription status
                                ResourceSubscriptionStateUtils.SetFlag(ll, SubscriptionState.Unsubscribed);
                            }

                            // but add it back anyway
                            localOrphans.Add(ll);
                        }
                    }

                    // This pass covers network entries that are logically subscribed but have no
                    // local counterpart.
                    foreach (IResource rr in networkResources.Where(q => SubscriptionStateUtils.IsLogicallySubscribed(q.State)))  // network says we have?
                    {
                        string resourceId = rr.RID;
                        if (local.FirstOrDefault(q => q.RID == resourceId) == null)  // search for our idea of it
                        {
                            // A server subscription seen only through the cache, with no suitable
                            // client yet, is shown in its server display order and flagged as
                            // having a client. In every other case the Subscribed flag is cleared.
                            if (ServerSubscriptionStateUtils.IsSubscribed(rr.ServerState) && !this._readFromNetwork && this._readFromCache && !rr.HaveSuitableClient)
                            {
                                rr.DisplayOrder = rr.ServerSideDisplayOrder;
                                ResourceSubscriptionStateUtils.SetFlag(rr, SubscriptionState.HasSuitableClient);
                            }
                            else
                            {
                                ResourceSubscriptionStateUtils.ClearFlag(rr, SubscriptionState.Subscribed);
                            }
                        }
                    }
                }

                // Check whether cheap local resources need setting in a description update
                if (!this._readFromNetwork && this._readFromCache)
                {
                    // catch the situation where doing a 'network lookup' resulted in the post-pass above not happening
                    foreach (IResource rr in networkResources.Where(q => ServerSubscriptionStateUtils.IsSubscribed(q.ServerState)))
                    {
                        string resourceId = rr.RID;
                        if (local.FirstOrDefault(q => q.RID == resourceId) == null) // our idea of what's local
                        {
                            if (!rr.HaveSuitableClient)
                            {
                                rr.DisplayOrder = rr.ServerSideDisplayOrder;
                                ResourceSubscriptionStateUtils.SetFlag(rr, SubscriptionState.HasSuitableClient);
                            }
                        }
                    }
                }

                // Append any locals found above that were local-only and do not match the network list.
                IList<IResource> merged;
                if (localOrphans.Count != 0)
                {
                    this.Trace_DumpLocalOrphans(networkResources, localOrphans);
                    // Orphans go after the network entries, so the network order comes first in
                    // the merged list.
                    merged = networkResources.Concat(localOrphans).ToList();
                }
                else
                {
                    // merged is the same list instance as networkResources here, so the
                    // passthrough removal below changes both.
                    merged = networkResources;
                }

                // On a passthrough client, drop the resources matching the passthrough published app
                if (this.mstate.PassthroughHelper.IsPassthroughClient)
                {
                    // On a passthrough client, any resource whose RID ends with the published app
                    // name (ordinal compare) is dropped. ToList snapshots the matches before
                    // removal.
                    foreach (IResource passthroughResource in merged.Where(r => r.RID != null && r.RID.CustomEndsWith(this.mstate.PassthroughHelper.PublishedAppName, StringComparison.Ordinal)).ToList())
                    {
                        merged.Remove(passthroughResource);
                    }
                }

                // Update provider state
                if (errorFromNetwork != null)
                {
                    if (errorFromNetwork.WasCancelled)
                    {
                        // If the user cancelled an authentication operation then return the app list to the state it was
                        // in originally.  Otherwise the Providers() collection has been updated above.
                        this.LastRefreshStatus = LastRefreshStatus.Abandoned;
                    }
                    else if (errorFromNetwork.CredentialsProblem == CredentialsFailure.CanAuthenticate)
                    {
                        // Provider can be authenticated
                        this.LastRefreshStatus = LastRefreshStatus.InteractionRequired;
                    }
                    else if (errorFromNetwork.CredentialsProblem == CredentialsFailure.AuthenticationServerUnreachable && !allowCredUi)
                    {
                        // Authentication server is unreachable
                        this.LastRefreshStatus = LastRefreshStatus.InteractionRequired;
                    }
                    else if (errorFromNetwork.CredentialsProblem == CredentialsFailure.AuthDomainDeleted)
                    {
                        this.LastRefreshStatus = LastRefreshStatus.InteractionRequired;
                        this.NotifyAboutAuthDomainChange(true);
                    }
                    else
                    {
                        this.LastRefreshStatus = LastRefreshStatus.Error;
                    }
                }
                else if (networkMode == RefreshMode.Forced)
                {
                    // Successfully fetched from Network
                    // - force means automatic, cache, old don't cause this
                    this.LastRefreshStatus = LastRefreshStatus.LastKnown;
                    refreshedFromServer = true;
                }

                // An empty merged list skips the continuation, so the shared resource list and the
                // categories keep their previous contents.
                if (merged.Count > 0)
                {
                    System.Action callback = () =>
                    {
                        this.RefreshResources_Continuation(merged);
                    };

                    // With no dispatcher the continuation runs inline on this thread; otherwise
                    // Invoke blocks until the UI thread has applied the list.
                    if (this.mstate.Dispatcher == null)
                    {
                        callback();
                    }
                    else
                    {
                        this.mstate.Dispatcher.Invoke(callback);
                    }
                }

                if (errorFromNetwork != null)
                {
                    this.TraceModule.CallCompletedWithError(errorFromNetwork, "Refresh failed for {0}", this.ID);

                    // Throw this after updating to local list - we may have done useful stuff using the Cache path above.
                    throw errorFromNetwork;
                }

                // A partial enumeration is reported as an error even though the refresh returns
                // normally.
                if (this.LastEnumerationWasPartial)
                {
                    this.TraceModule.CallCompletedWithError("Partial Enumeration");
                }
                else
                {
                    ProblemReporter.CallComplete();
                }
                // Returns true only for a completed Forced refresh with no error; an error is
                // thrown above instead of being returned.
                return refreshedFromServer;
            }
        }

        /// <summary>
        /// Echo local uninstalls of a subscribed resource back to the server to keep server-side subscription state up to date
        /// One round-trip per uninstalled resource.
        /// </summary>
        /// <param name="allowCredUi">Prompt for creds?</param>
        /// <param name="network">Most recently enumerated resources</param>
        private void EchoOfflineUninstallsToServer(bool allowCredUi, IList<IResource> network)
        {
            // This runs inside the caller's catch-all, so any exception here, including a missing
            // Dazzle key, is only traced and the refresh goes on.
            using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle", true))
            {
                // pendingUninstalls is shared by all providers. It holds RIDs, and only entries
                // whose provider id equals this.ID are handled; the rest are written back
                // unchanged.
                var unsubscribesObj = (object)regkey.GetValue("pendingUninstalls", null);
                if (unsubscribesObj != null)
                {
                    bool updated = false;
                    var unsubscribes = new List<string>();
                    // A MultiString value arrives as string[]; a single String value is accepted
                    // as one entry. Any other value kind leaves the list empty.
                    if (unsubscribesObj is string[])
                    {
                        unsubscribes.AddRange((string[])unsubscribesObj);
                    }
                    else if (unsubscribesObj is string)
                    {
                        unsubscribes.Add((string)unsubscribesObj); // not really, but can only happen if someone messes it up!
                    }

                    for (int i = 0; i < unsubscribes.Count; ++i)
                    {
                        if (ResourceUtils.ProviderIdFromRID(unsubscribes[i]) == this.ID)
                        {
                            using (Tracer.Install.Block("Echo local install to server for {0}", unsubscribes[i]))
                            {
                                // FirstOrDefault runs at once, so capturing the loop index in the
                                // lambda reads the current entry.
                                IResource rr = network.FirstOrDefault(n => n.RID == unsubscribes[i]);
                                if (rr != null)
                                {
                                    Tracer.Install.Trace("Found resource");
                                    try
                                    {
                                        // Want this to behave per provider settings - not users uninstall intent
                                        // e.g. if a provider is configured to do unsubscribes but the user does not see
                                        //      the purchase dialog then change their mind and uninstall, we should send
                                        //      back the unsubscribe anyway.
                                        if (rr.Provider.Settings.UnsubscribeOnUninstall)
                                        {
                                            rr.Unsubscribe(allowCredUi);
                                        }

                                        Tracer.Install.Trace("Remove from uninstall list");
                                        updated = true;
                                        // RemoveAt followed by i-- keeps the loop on the entry
                                        // that moved into this slot.
                                        unsubscribes.RemoveAt(i);
                                        i--;
                                    }
                                    catch (Exception e)
                                    {
                                        // A failed unsubscribe leaves the entry in the list, so it
                                        // is retried on the next network refresh.
                                        Tracer.DServices.Error(e, "(Sync) Failed to unsubscribe to {0}", rr.RID);
                                    }
                                }
                                else
                                {
                                    // A resource absent from a partial enumeration is kept for a
                                    // later refresh; absent from a full one, it is dropped without
                                    // contacting the server.
                                    if (this.LastEnumerationWasPartial)
                                    {
                                        // It may come back later.
                                        // E.g. some network-based enumerations may be a bit flaky.
                                        // However we don't want to keep things forever & also we don't
                                        // want to retry again & again.
                                        Tracer.Install.Trace("Provider enumeration was partial, keep entry for later");
                                    }
                                    else
                                    {
                                        // Can't pass UI-server when resource is removed
                                        Tracer.Install.Trace("Resource was removed from provider");

                                        Tracer.Install.Trace("Remove from uninstall list");
                                        updated = true;
                                        unsubscribes.RemoveAt(i);
                                        i--;
                                    }
                                }
                            }
                        }
                    }

                    // The registry is written only when an entry was removed; an emptied list
                    // deletes the value instead of storing an empty MultiString.
                    if (updated)
                    {
                        if (unsubscribes.Count == 0)
                        {
                            regkey.DeleteValue("pendingUninstalls");
                        }
                        else
                        {
                            regkey.SetValue("pendingUninstalls", unsubscribes.ToArray(), RegistryValueKind.MultiString);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trace contents of a resource memory cache and unmatched resources for debug
        /// </summary>
        /// <param name="network">Previous contents of Resources memory cache</param>
        /// <param name="localOrphans">Local resources that don't match any network resource</param>
        private void Trace_DumpLocalOrphans(IEnumerable<IResource> network, IList<IResource> localOrphans)
        {
            try
            {
                var doc = new XmlDocument();
                XmlElement topEl = doc.CreateElement("Dump");
                doc.AppendChild(topEl);
                XmlElement networkEl = doc.CreateElement("network");
                topEl.AppendChild(networkEl);
                foreach (IResource r in network)
                {
                    ((IDbDump)r).DbDumpChild(networkEl, "");
                }

                XmlElement orphanEl = doc.CreateElement("localOrphans");
                topEl.AppendChild(orphanEl);
                foreach (IResource r in localOrphans)
                {
                    ((IDbDump)r).DbDumpChild(orphanEl, "");
                }

                // Written only at the Extra2 trace level; a resource that is not IDbDump throws
                // while the dump is built, which is traced and ignored.
                this.TraceModule.Trace(TraceKind.Extra2, doc, "PreMerge");
            }
            catch (Exception e)
            {
                // Bearable
                this.TraceModule.Error(e, "Error generating dbdump");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the last enumeration of resources was a partial one
        /// NOTE: This must be in sync with what the provider already has. Value is not repersisted.
        /// </summary>
        public bool LastEnumerationWasPartial { get; protected set; }

        /// <summary>
        /// Continuation in UI thread
        /// </summary>
        /// <param name="rlist">Matching list of subscribed apps.</param>
        private void RefreshResources_Continuation(IList<IResource> rlist)
        {
            // Runs on the UI thread when a dispatcher exists, after RefreshResources has built the
            // merged list.
            using (Tracer.Misc.Block("Refresh-Continuation provider={0}", this))
            {
                // Merge resource lists
                ListUtils.UpdateList(
                    this.mstate.Resources,
                    rlist,
                    ResourceIDMatches,
                    this.ProviderMatch,
                    this.ResourceMerge);

                // Cache BMP & ICO icons for service stores.
                // Do this on this thread (preferring to do it on the worker thread above), because 
                // it uses synchronous icon-edit code from Launch.Target
                if (this.StoreType == StoreType.Service && Config.EagerFetchIcons)
                {
                    foreach (IResource r in this.mstate.Resources)
                    {
                        // Pre-launch resources and resources of other providers are skipped; the
                        // icon fetch runs on this thread as the comment above explains.
                        if (r is ResourceImageCacheBase && r.Provider == this && !r.IsPreLaunchResource)
                        {
                            ((ResourceImageCacheBase)r).LazyGetIcons();
                        }
                    }
                }

                var categories = BuildCategoryList(rlist);
                // Categories are matched with an ordinal comparer, while BuildCategoryList sorts
                // with the default culture comparer.
                ListUtils.UpdateList(this._categories, categories, ListUtils.MatchString, ListUtils.MisMatchAll<string>(), ListUtils.MergeOrig<string>(), new StringComparer());
            }
        }

        /// <summary>
        /// Categorise the resource list, returning a list of distinct categories
        /// </summary>
        /// <param name="resourceList">List of resources</param>
        /// <returns>List of distinct categories</returns>
        private static List<string> BuildCategoryList(IEnumerable<IResource> resourceList)
        {
            // Resources with no categories contribute nothing; null category names are skipped
            // below.
            var categoryStrings = from r in resourceList from c in r.PublishedCategories select c;

            // Store unique strings in a dictionary, they are sorted below
            IDictionary<string, object> categories = new Dictionary<string, object>();
            foreach (string c in categoryStrings)
            {
                // A category is handled once; a name already added as a prefix of another is not
                // expanded again, since its prefixes are already present.
                if (c != null && !categories.ContainsKey(c))
                {
                    categories[c] = null;
                    if (c.Contains('\\'))
                    {
                        // Insert every prefix of c, for example A\B\C would insert A, A\B, and A\B\C
                        string[] components = c.Split('\\');
                        string prefix = components[0];
                        categories[prefix] = null;
                        // The loop stops before the last component because the full name was added
                        // above. A\B\C adds A and A\B here; a trailing backslash in "A\" adds "A"
                        // alongside "A\".
                        for (int i = 1; i < components.Length - 1; i++)
                        {
                            prefix = prefix + @"\" + components[i];
                            categories[prefix] = null;
                        }
                    }
                }
            }

            var newCategoryNames = new List<string>(categories.Keys);
            // List.Sort uses the current culture's string comparison.
            newCategoryNames.Sort();

            return newCategoryNames;
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether a remove operation is under way on this provider.
        /// A provider cannot be refreshed while being deleted.
        /// </summary>
        public bool IsDeleting { get; private set; }

        /// <summary>
        /// Purges all existing resources downloaded from this provider, from the main Resources() list.
        /// </summary>
        public virtual void Delete()
        {
            // The flag is raised first so a refresh running meanwhile stops at its IsDeleting
            // checks rather than writing this provider's resources back.
            this.IsDeleting = true;

            this.mstate.Providers.Remove(this);

            // Index-based removal with i-- re-checks the entry that moved into the freed slot.
            for (int i = 0; i < this.mstate.Resources.Count; i++)
            {
                if (this.mstate.Resources[i].Provider == this)
                {
                    this.mstate.Resources.RemoveAt(i);
                    i--;
                }
            }

            // Credentials are flushed in full, username included, before the registry key goes.
            this.FlushCredentials(false);
            this.RemoveFromRegistry();
            this.Dispose();
        }

        /// <summary>
        /// Removes the config from registry
        /// </summary>
        private void RemoveFromRegistry()
        {
            if (this.RegistryKeyUnderCU != null)
            {
                // DeleteSubKeyTree throws ArgumentException when the key no longer exists.
                Registry.CurrentUser.DeleteSubKeyTree(this.RegistryKeyUnderCU);
            }
        }

        /// <summary>
        /// Checks whether a resource belongs to this provider
        /// </summary>
        /// <param name="a">first resource</param>
        /// <returns>true if resource provider matches</returns>
        private bool ProviderMatch(object a)
        {
            // Limits the update to entries of this provider, so resources of other stores in the
            // shared list are left alone.
            return ((IResource)a).Provider == this;
        }

        /// <summary>
        /// Checks if two resources are equal based on resource ID
        /// </summary>
        /// <param name="a">first resource</param>
        /// <param name="b">second resource</param>
        /// <returns>true if resource id matches</returns>
        private static bool ResourceIDMatches(IResource a, IResource b)
        {
            // Entries are matched by RID only; two resources with the same RID are treated as one
            // entry.
            return a.RID == b.RID;
        }

        /// <summary>
        /// Use two lists of resources to update the new version of resources. If the resource is new to GUI then just use
        /// the new resource as it is. If resource is already in GUI list then update the information.
        /// </summary>
        /// <param name="oldRes">Old resources available in GUI list</param>
        /// <param name="newRes">Newly availble resources retrieved from store</param>
        /// <returns>resource alone</returns>
        private IResource ResourceMerge(IResource oldRes, IResource newRes)
        {
            // The same instance is returned as it is, with nothing merged into itself.
            if (oldRes == newRes)
            {
                return oldRes;
            }

            // Both flags test for LocalResource, the first on the old entry and the second on the
            // new one.
            bool gotLocal = oldRes is LocalResource;
            bool gotNetwork = newRes is LocalResource;

            // Old is local and new is not: the new entry is kept, with local-only details copied
            // into it.
            if (gotLocal && !gotNetwork)
            {
                // Keep network copy, but fill in local-only info
                var local = oldRes as LocalResource;
                this.MergeLocalResource(newRes, local);
                return newRes;
            }
            else if (!gotLocal && gotNetwork)
            {
                // Network one wins ("we are admin")
                return newRes;
            }

            // Default: take the new version
            oldRes.MergeFromNewerVersion(newRes);
            return oldRes;
        }

        /// <summary>
        /// Merge local info for an entry into a network resource
        /// Once a description update is received for a local resource, merge
        /// new data into copy of existing resource.
        /// Do local/network merge here, because this is only LazyResource that knows about local resources
        /// </summary>
        /// <param name="rr">Network resource</param>
        /// <param name="ll">A local resource to merge into it</param>
        protected virtual void MergeLocalResource(IResource rr, IResource ll)
        {
            // A null local display order keeps the network one.
            if (ll.DisplayOrder != null)
            {
                rr.DisplayOrder = ll.DisplayOrder;
            }

            // Local subscription flags are OR'ed in only when the network entry is neither in a
            // transition state nor already logically subscribed, while the local one is.
            if (!SubscriptionStateUtils.IsATranssitionState(rr.State) && !SubscriptionStateUtils.IsLogicallySubscribed(rr.State) && SubscriptionStateUtils.IsLogicallySubscribed(ll.State))
            {
                // Update subscription state only if it's not in a transitionary state.
                // For eg., if the ResourceState is Purchased, but SubscriptionState is ConfiguringForProvision
                // Here we want to preserve the ConfiguringForProvision state; hence the condition
                rr.State |= ll.State;
            }

            // These local fields take precedence
            rr.LocalThumbprint = ll.LocalThumbprint;
            // Thumbprint and registry key always come from the local entry, even when it holds
            // null.
            rr.LocalRegistryKey = ll.LocalRegistryKey;
            // The network command line wins; the local one fills in only when the network has
            // none.
            rr.LaunchCommandLine = rr.LaunchCommandLine ?? ll.LaunchCommandLine;
        }

        /// <summary>
        /// Gets a value indicating whether this resource will be enabled.
        /// The user override wins over the admin setting.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // A null override falls back to the admin setting; true or false always wins over
                // it.
                return this.EnabledUserOverride ?? this.EnabledByAdmin;
            }
        }        
        
        /// <summary>
        /// Gets a value indicating whether we can modify this provider's userdetails like name or configuration.
        /// Adding a provider allows users to do changes, but for the system services this is disabled.
        /// </summary>
        public virtual bool MayChangeNameOrConfig
        {
            get
            {
                // Only providers configured under HKEY_CURRENT_USER can be renamed or
                // reconfigured.
                return this.RegistryKeyUnderCU != null;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this provider supports the ISubscribableResource interface
        /// for any resources.
        /// </summary>
        public virtual bool SupportsSubscription { get; protected set; }

        /// <summary>
        /// Merge a new version of this provider into this existing provider.
        /// We stand still: new provider's settings although loaded are tossed away
        /// as we should use the same object & implement ReInit()
        /// </summary>
        /// <param name="newVersion">New provider object to merge from</param>
        /// <returns>Merged provider</returns>
        public virtual IProvider MergeChanges(IProvider newVersion)
        {
            // Toss the 'new' settings - less bother than merging /ReInit()ing them.
            if (this._config.IsLoaded && newVersion is ProviderBase && !((ProviderBase)newVersion)._config.IsLoaded)
            {
                // When this provider has loaded settings and the new one does not, the two
                // settings objects are swapped. newVersion, which is returned, then carries the
                // loaded settings, and this instance keeps the unloaded ones.
                ProviderBase np = newVersion as ProviderBase;
                IProviderSettings _npsettings = np._config;
                np._config = this._config;
                this._config = _npsettings;
            }

            return newVersion;
        }

        /// <summary>
        /// Disconnect all the server sessions
        /// </summary>
        /// <returns>True on success</returns>
        public bool DisconnectAllUserSessions()
        {
            // Disconnect all the sessions for current User
            int retresult = CCM.DisconnectAllSessions(Config.ObrotroICAPath);

            // Trace errors
            if (retresult == 0)
            {
                Tracer.Launch.Trace("DisconnectAllSessions complete");
            }
            else
            {
                Tracer.Launch.Error("DisconnectAllSessions error code: {0}", retresult);
            }

            // Always returns true; the CCM result is only traced.
            return true;
        }

        /// <summary>
        /// Disconnect all the server sessions of specified user
        /// </summary>
        /// <param name="username">The user name</param>
        /// <param name="domain">The domain name</param>
        /// <returns>True on success</returns>
        public bool DisconnectUserSessions(string username, string domain = "")
        {
            // Disconnect all the sessions for specified User
            int retresult = 0;

            if (string.IsNullOrEmpty(username))
            {
                Tracer.Launch.Trace("Unable to disconnect user sessions - no username provided.");
                // An empty username is reported as code 1 and the CCM call is skipped; the method
                // still returns true.
                retresult = 1;
            }

            if (0 == retresult)
            {
                retresult = CCM.DisconnectUserSessions(Config.ObrotroICAPath, username, domain);
            }

            // Trace errors
            if (retresult == 0)
            {
                Tracer.Launch.Trace("DisconnectUserSessions complete");
            }
            else
            {
                Tracer.Launch.Error("DisconnectUserSessions error code: {0}", retresult);
            }

            return true;
        }

        /// <summary>
        /// Sign off all the server sessions
        /// </summary>
        /// <returns>True on success</returns>
        public bool LogoffUserSessions()
        {
            // Disconnect all the sessions for current User
            int retresult = CCM.DisconnectAllSessions(Config.ObrotroICAPath);

            // Trace errors
            if (retresult == 0)
            {
                Tracer.Launch.Trace("DisconnectAllSessions complete");
            }
            else
            {
                Tracer.Launch.Error("DisconnectAllSessions error code: {0}", retresult);
            }

            return true;
        }

        /// <summary>
        /// Check for the discovery document updates if any and update the local discovery document.
        /// </summary>
        /// <param name="discoveryDoc">Discovery document.</param>
        /// <param name="allowCredUi">allow for ui</param>
        /// <returns>Returns the status of operation.</returns>
        public virtual bool CheckForUpdatedDiscoveryDocument(ref string discoveryDoc, bool allowCredUi)
        {
            // The reference is cleared so callers never keep an earlier document when there is no
            // update.
            discoveryDoc = "";
            return false;
        }

        /// <summary>
        /// Dump state as an XML file
        /// </summary>
        /// <param name="parent">The element to create this element under</param>
        /// <param name="options">Dump option</param>
        public override void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement new_elem = Utils.AppendChild(parent, "Provider");
            this.DbDumpSelf(new_elem, options);
        }

        /// <summary>
        /// Udpates the object state to the given xml element
        /// </summary>
        /// <param name="e">The xml element to append to</param>
        /// <param name="options">Dump option</param>
        public override void DbDumpSelf(XmlElement e, string options)
        {
            Utils.AppendChild(e, "Class").InnerText = this.GetType().Name;
            Utils.AppendChild(e, "ID").InnerText = this.ID;
            Utils.AppendChild(e, "FriendlyName").InnerText = this.FriendlyName;
            Utils.AppendChild(e, "ConfigURL").InnerText = this.ConfigURL;
            Utils.AppendChild(e, "SupportsSubscription").InnerText = this.SupportsSubscription.ToString();
            base.DbDumpSelf(e, options);
        }

        /// <summary>
        /// Gets or sets the endpoint key identifier.
        /// </summary>
        /// <value>
        /// The endpoint identifier.
        /// </value>
        public string EndpointKeyId
        {
            get
            {
                return this._EndpointKeyId;
            }

            set
            {
                this._EndpointKeyId = value;
            }
        }

        /// <summary>
        /// Is a subprovider of
        /// </summary>
        public string IsSubProviderOf
        {
            get
            {
                return this._IsSubProviderOf;
            }

            set
            {
                if (RegistryKeyUnderCU != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyUnderCU, true))
                    {
                        if (key != null)
                        {
                            // Null is written as an empty string, which the constructor reads back
                            // as null.
                            key.SetValue("SubStoreOf", value ?? "", RegistryValueKind.String);
                        }
                    }
                }

                this._IsSubProviderOf = value;
            }
        }

        /// <summary>
        /// Gets or sets the online or offline store status of a provider
        /// </summary>
        public string OnlineStatus { get; set; }

        /// <summary>
        /// Gets Store url
        /// </summary>
        /// <returns>Uri</returns>
        public virtual Uri GetStoreURL()
        {
            return null;
        }

        /// <summary>
        /// Gets Analytics Store url
        /// </summary>
        /// <returns>Rui to Analytics Store</returns>
        public virtual Uri GetAnalyticsStoreURL()
        {
            return null;
        }

        /// <summary>
        /// Gets the NGS policy URL.
        /// </summary>
        /// <returns>Uri</returns>
        public virtual Uri GetNgsPolicyURL()
        {
            return null;
        }        

        /// <summary>
        /// Gets session recording Service URL to post/get policy.
        /// </summary>
        /// <returns>string</returns>
        public virtual string GetSessionRecordingPolicyUrl()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets session recording Service URL to post/get policy.
        /// </summary>
        /// <returns>string</returns>
        public virtual string GetSessionRecordingEndpointDataUrl()
        {
            return string.Empty;
        }        

        /// <summary>
        /// Gets session recording Service URL to post/get policy.
        /// </summary>
        /// <returns>string</returns>
        public virtual string GetSessionRecordingCloudEndpointsServiceUrl()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the NGS policy URL.
        /// </summary>
        /// <returns>Uri</returns>
        public virtual Uri GetNgsPolicyURLSecure()
        {
            return null;
        }

        /// <summary>
        /// Gets the NGS policy URL.
        /// </summary>
        /// <returns>Uri</returns>
        public virtual Uri GetNgsPublicCertUrl()
        {
            return null;
        }

        /// <summary>
        /// Policy Url to determine if Secure Browser is required and enabled.
        /// Used in scenarios - isNativeBrowserEnabled, DWA CBHost / Chromium checks
        /// </summary>
        /// <returns>PolicyUrl String</returns>
        public virtual Uri GetSecureBrowserPolicyUrl()
        {
            return null;
        }

        /// <summary>
        /// Fetches the SPA session endpoint url
        /// </summary>
        /// <returns>SPA session endpoint url</returns>
        public virtual Uri GetSpaSessionEndpointUrl()
        {
            return null;
        }

        /// <summary>
        /// Gets the Microapps endpoints service
        /// </summary>
        /// <returns>service</returns>
        public virtual string GetMicroappsEndpointsService()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the ZTNA Configuration endpoints service
        /// </summary>
        /// <returns>service</returns>
        public virtual string GetZTNAEndpointsService()
        {
            return String.Empty;
        }

        /// <summary>
        /// Sets the store type.
        /// </summary>
        /// <param name="storeTypeValue"> storeTypeValue </param>
        public virtual void SetStoreType(string storeTypeValue)
        {
        }

        /// <summary>
        /// Sets the store type.
        /// </summary>
        /// <param name="isPrimary"> set true if primary store, else false </param>
        public virtual void SetStorePrimary(bool isPrimary)
        {
        }

        /// <summary>
        /// Gets the store type.
        /// </summary>
        /// <returns>Store Type</returns>
        public virtual string GetStoreType()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the isGetFilesFallback.
        /// returns string
        /// </summary>
        /// <returns> storeType</returns>
        public virtual string GetTotalLeaseSyncTriggerCount()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the isGetFilesFallback.
        /// returns string
        /// </summary>
        /// <param name="count"> store isPrimary </param>
        public virtual void SetTotalLeaseSyncTriggerCount(int count)
        {
        }

        /// <summary>
        /// Gets the isGetFilesFallback.
        /// returns string
        /// </summary>
        /// <returns> isGetFilesFallback</returns>
        public virtual bool GetUseGetFilesEndpoint()
        {
            return false;
        }

        /// <summary>
        /// Gets the CachedLeaseProperties.
        /// returns string
        /// </summary>
        /// <returns> isGetFilesFallback</returns>
        public virtual string GetCachedLeaseProperties()
        {
            return String.Empty;
        }

        /// <summary>
        /// Sets the isGetFilesFallback.
        /// returns string
        /// </summary>
        /// <param name="useGetFilesEndpoint"> useGetFilesEndpoint </param>
        public virtual void SetUseGetFilesEndpoint(bool useGetFilesEndpoint)
        {
        }

        /// <summary>
        /// Sets the isGetFilesFallback.
        /// returns string
        /// </summary>
        /// <param name="isGetFilesFallback"> isGetFilesFallback </param>
        public virtual void SetIsGetFilesFallback(bool isGetFilesFallback)
        {
        }

        /// <summary>
        /// Gets the isGetFilesFallback.
        /// returns string
        /// </summary>
        /// <returns> isPrimary</returns>
        public virtual bool GetIsGetFilesFallback()
        {
            return false;
        }

        /// <summary>
        /// Gets the IsUserLoggedOut
        /// returns bool
        /// </summary>
        /// <returns>IsUserLoggedOut</returns>
        public virtual bool GetIsUserLoggedOut()
        {
            return false;
        }

        /// <summary>
        /// Gets the isUserLoggedOut.
        /// returns bool
        /// </summary>
        /// <param name="IsUserLoggedOut">IsUserLoggedOut</param>
        public virtual void SetIsUserLoggedOut(bool IsUserLoggedOut)
        {
        }

        /// <summary>
        /// Gets the UserLastLoggedOutTime
        /// returns string
        /// </summary>
        /// <returns> UserLastLoggedOutTime</returns>
        public virtual string GetUserLastLoggedOutTime()
        {
            return "Not Available";
        }
        /// <summary>
        /// Sets the UserLastLoggedOutTime.
        /// </summary>
        /// <param name="time">UserLastLoggedOutTime</param>
        public virtual void SetUserLastLoggedOutTime(string time)
        {
        }

        /// <summary>
        /// Sets the ftu url
        /// </summary>
        /// <param name="url"> Ftu Url</param>
        public virtual void SetFtuUrl(string url)
        {
        }

        /// <summary>
        /// Fetches ftu url
        /// </summary>
        /// <returns> Ftu Url</returns>
        public virtual string GetFtuUrl()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the public gacs settings endpoint
        /// </summary>
        /// <returns>gacs endpoints</returns>
        public virtual string GetPublicGACSSettingsEndpoint()
        {
            return String.Empty;
        }

        /// <summary>
        /// Sets the public gacs settings endpoint
        /// </summary>
        /// <param name="url">gacs endpoints</param>
        public virtual void SetPublicGACSSettingsEndpoint(string url)
        {
        }

        /// <summary>
        /// Gets the connection lease enabled status
        /// </summary>
        /// <returns>Connection Lease Enabled status</returns>
        public virtual string GetConnectionLeaseEnabled()
        {
            return string.Empty;
        }

        /// <summary>
        /// Sets the connection lease enabled status
        /// </summary>
        public virtual void SetConnectionLeaseEnabled()
        {
        }

        /// <summary>
        /// Gets the private gacs settings endpoint
        /// </summary>
        /// <returns>gacs endpoints</returns>
        public virtual string GetPrivateGACSSettingsEndpoint()
        {
            return String.Empty;
        }

        /// <summary>
        /// Sets the private gacs settings endpoint
        /// </summary>
        /// <param name="url">gacs endpoints</param>
        public virtual void SetPrivateGACSSettingsEndpoint(string url)
        {
        }

        /// <summary>
        /// Gets the store addition allow type.
        /// </summary>
        /// <returns>store addition allow type</returns>
        public virtual string GetStoreAdditionAllowType()
        {
            return String.Empty;
        }

        /// <summary>
        /// Sets the store addition allow type.
        /// </summary>
        /// <param name="storeAdditionAllowType">Store addition allow type</param>
        public virtual void SetStoreAdditionAllowType(string storeAdditionAllowType)
        {
        }

        /// <summary>
        /// Gets the disabled_by_gacs value
        /// </summary>
        /// <returns>bool</returns>
        public virtual bool GetDisabledByGACS()
        {
            return false;
        }

        /// <summary>
        /// Sets the disabled_by_gacs value.
        /// </summary>
        /// <param name="value">store disabled or not by gacs</param>
        public virtual void SetDisabledByGACS(bool value)
        {
        }

        /// <summary>
        /// Sets the default gateway location.
        /// </summary>
        /// <param name="url">ns gateway url</param>
        public virtual void SetDefaultGatewayLocation(string url)
        {
        }

        /// <summary>
        /// Gets the default gateway location.
        /// </summary>
        /// <returns>default gateway location</returns>
        public virtual string GetDefaultGatewayLocation()
        {
            return String.Empty;
        }

        /// <summary>
        /// Sets the network location.
        /// </summary>
        /// <param name="location">ns gateway url</param>
        public virtual void SetNetworkLocation(string location)
        {
        }

        /// <summary>
        /// Gets the network location.
        /// </summary>
        /// <returns>network location</returns>
        public virtual string GetNetworkLocation()
        {
            return String.Empty;
        }

        /// <summary>
        /// Determines whether [IsCloudAccount]
        /// </summary>
        /// <returns>returns</returns>
        public virtual bool? IsCloudAccount()
        {
            return null;
        }

        /// <summary>
        /// Function to GetWebCookies from provider.
        /// </summary>
        /// <param name="allowCredUi">Is credential ui allowed</param>
        /// <returns>Returns true if success, otherwise false</returns>
        public virtual bool GetWebCookies(bool allowCredUi)
        {
            return false;
        }        

        /// <summary>
        /// Sends the launch url to server.
        /// </summary>
        /// <param name="resource">The resource for which launching url needs to be sent.</param>
        /// <param name="transactionId">Transaction Id for launch needed for supportability analytics.</param>
        public virtual void SendRecordLaunchUrlToServer(IResource resource, string transactionId)
        {
        }

        public virtual void SendShareFileInformation(ref STFMessage sfmsg)
        {
            // The base implementation sets the message to null, so callers see that this provider
            // has nothing to send.
            sfmsg = null;
        }

        /// <summary>
        /// Function to send user information to control drive server. 
        /// </summary>
        /// <param name="sfmsg">SharefileMessage</param>
        public virtual void SendLoggedInUserInformation(ref STFMessage sfmsg)
        {
            sfmsg = null;
        }

        /// <summary>
        /// Function to fill CEM information to the message. 
        /// </summary>
        /// <param name="sfmsg">Message to fill</param>
        /// <param name="primaryStoreId">Primary Store ID</param>
        /// <param name="waitingUserLogin">Is controller waiting for user to login</param>
        public virtual void SendCemInformation(ref STFMessage sfmsg, string primaryStoreId, bool waitingUserLogin = false)
        {
            sfmsg = null;
        }

        /// <summary>
        /// Function to fill ZTNA Configuration information to ZTNAIPCMessage
        /// </summary>
        /// <param name="sMsg">Workspace.Client.SSO.ZTNAIPCMessage</param>
        public virtual void FillZTNAInformation(ref Obrotro.Workspace.Client.SDK.SsoIPCMessage sMsg)
        {
            sMsg = null;
        }        

        /// <summary>
        /// Function to fill SaaS context information to the CB message
        /// </summary>
        /// <param name="sfmsg">Message to fill</param>
        /// <param name="storeId">Store Id</param>
        /// <param name="allowCredUI">is cred ui allowed</param>
        public virtual void SendSaasContextInformation(ref CBMessage sfmsg, string storeId, bool allowCredUI)
        {
            sfmsg = null;
        }

        /// <summary>
        /// To send the context information to CB.
        /// </summary>
        /// <param name="authDomain">Auth Domain</param>
        /// <param name="ssourl">Sso Url</param>
        /// <param name="url">Url</param>
        /// <param name="storeId">Store Id</param>
        /// <param name="ngsPolicyUrl">Ngs Policy Url</param>
        public virtual void SetSaasContextInformation(string authDomain, string ngsPolicyUrl, string storeId, string ssourl, string url)
        {
        }

        /// <summary>
        /// Gets the authendpoint URL.
        /// </summary>
        /// <returns>string</returns>
        public virtual string GetAuthEndpointUrl()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the token service URL.
        /// </summary>
        /// <returns>string</returns>
        public virtual string GetTokenServiceUrl()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the trampoline endpoint URL.
        /// </summary>
        /// <returns>string</returns>
        public virtual string GetTrampolineEndpointUrl()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the discovery doc token service URL.
        /// </summary>
        /// <returns>string</returns>
        public virtual string GetTokenValidationUrl(bool allowCredUi)
        {
            return String.Empty;
        }

        /// <summary>
        /// Event to be called when there is an auth domain change observed.
        /// </summary>
        /// <param name="isAuthDomainChanged">Flag indicating whether auth domain is changed or not</param>
        public virtual void NotifyAboutAuthDomainChange(bool isAuthDomainChanged = true)
        {
        }

        /// <summary>
        /// Method to update the provider configuration based on the discoveryJson.
        /// </summary>
        /// <param name="discoveryJson">Dictionary for the discovery document properties.</param>
        /// <param name="roamingAccountsJson">Dictionary for the roaming account end point URLs.</param>
        /// <param name="idpClientConfig">Idp client json config</param>
        /// <param name="storeType">Store Type</param>
        /// <param name="isNewStoreAdded">Indicates whether a new store has been added</param>
        public virtual void UpdateProviderConfiguration(IDictionary<string, string> discoveryJson, IDictionary<string, string> roamingAccountsJson, Newtonsoft.Json.Linq.JToken idpClientConfig, string storeType, bool isNewStoreAdded)
        {
        }

        /// <summary>
        /// fetches property
        /// </summary>
        /// <returns>property value</returns>
        public virtual string GetProperty(string name)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets or sets WS migration status.
        /// </summary>
        public virtual WSMigrationState WSMigrationStatus
        {
            get
            {
                return WSMigrationState.None;
            }

            set
            {
            }
        }

        /// <summary>
        /// Fetches the NGS cookie 
        /// </summary>
        /// <param name="allowCredUI">is cred ui allowed</param>
        /// <returns>ngs cookie</returns>
        public virtual string GetNGSCookie(bool allowCredUI)
        {
            return null;
        }

        /// <summary>
        /// Gets or sets the migration skip count.
        /// </summary>
        public virtual uint MigrationSkipCount
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or sets WS to NGS migration url.
        /// </summary>
        public virtual string WSMigrationUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets AccountDiscovery EventHandler.
        /// </summary>
        public virtual EventHandler OnSuccessfulStoreDiscovery
        {
            get;
            set;
        }

        /// <summary>
        /// Occurs when Store is in a state to show in store selection combo box when there are multiple store in AAx
        /// </summary>
        public virtual EventHandler<InActivityLogOffStoreArgs> InactivityLogOffOnStartCompleted
        {
            get;
            set;
        }

        /// <summary>
        /// Event to be raised when CommsError happens
        /// </summary>
        public EventHandler<CommsError> CommsErrorReceived { get; set; }

        /// <summary>
        /// Event to signal the UI to add account button to the UI
        /// </summary>
        public virtual void OnInActivityLogOffOnStartCompleted(InActivityLogOffStoreArgs e)
        {
            return;
        }

        /// <summary>
        /// Return the list of domains  the store is federting with. Returns null if domains are not found.
        /// </summary>
        /// <returns>HashSet of domains.</returns>
        public virtual HashSet<string> GetIdpDomains()
        {
            return null;
        }
        
        /// <summary>
        /// checks whether store is primary or ancillary
        /// </summary>
        public virtual bool isPrimaryStore()
        {
            return false;
        }

        /// <summary>
        /// Method to update the provider configuration based on the discoveryJson.
        /// </summary>
        /// <param name="discoveryJson">Dictionary for the discovery document properties.</param>
        /// <param name="roamingAccountsJson">RoamingAccounts info retrieved from discovery document.</param>
        /// <param name="idpClientConfig">Idp client json config</param>
        /// <param name="storeType">Store Type</param>
        public virtual void UpdateProviderConfiguration(IDictionary<string, string> discoveryJson, RoamingAccountsEndpoints roamingAccountsJson, Newtonsoft.Json.Linq.JToken idpClientConfig, string storeType)
        {
        }

        /// <summary>
        /// Sets the number of Published Apps remaining to be published for an account
        /// </summary>
        /// <param name="publishedAppsCount">Number of Published apps remaining to be published for an account</param>
        public virtual void SetPublishedAppsCount(string publishedAppsCount)
        {
        }

        /// <summary>
        /// Gets the number of Published Apps remaining to be published for an account from the registry
        /// </summary>
        /// <returns>the count</returns>
        public virtual string GetPublishedAppsCount()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the translated url.
        /// </summary>
        /// <param name="allowCredUI">Allow Pannagnet to show Credential UI.</param>
        /// <returns></returns>
        public virtual string GetTranslatedUrl(bool allowCredUI = false)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the session cookie of the provider.
        /// </summary>
        /// <returns>The session cookie</returns>
        public virtual Cookie GetSessionCookie()
        {
            return null;
        }

        /// <summary>
        /// Gets the number of Leasable apps remaining to be downloaded for an account
        /// </summary>
        /// <returns>the count</returns>
        public virtual string GetLeasableAppsCount()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the number of Leasable desktops remaining to be downloaded for an account
        /// </summary>
        /// <returns>the count</returns>
        public virtual string GetLeasableDesktopsCount()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the count of failures encountered in the last attempt
        /// </summary>
        /// <returns>the count</returns>
        public virtual string GetClSyncFailuresCount()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the time of the last successful CLSync
        /// </summary>
        /// <returns>the time</returns>
        public virtual string GetClSyncLastSuccessTime()
        {
            return string.Empty;
        }

        /// <summary>
        /// Sets the number of Leasable apps remaining to be downloaded for an account
        /// </summary>
        /// <param name="value">Number of Leasable apps remaining to be downloaded for an account</param>
        public virtual void SetLeasableAppsCount(string value)
        {
        }

        /// <summary>
        /// Sets the number of Leasable desktops remaining to be downloaded for an account
        /// </summary>
        /// <param name="value">Number of Leasable desktops remaining to be downloaded for an account</param>
        public virtual void SetLeasableDesktopsCount(string value)
        {
        }

        /// <summary>
        /// Sets the count of failures encountered in the last attempt for auto launch
        /// </summary>
        /// <param name="value">Count of failures in the last attempt</param>
        public virtual void SetClSyncFailuresCount(string value)
        {
        }

        /// <summary>
        /// Sets the time of the last successful CLSync
        /// </summary>
        /// <param name="value">Time of the last success</param>
        public virtual void SetClSyncLastSuccessTime(string value)
        {
        }

        /// <summary>
        /// gets the gacs client handle for the provider
        /// </summary>
        /// <returns>The gacs client handle for the provider</returns>
        public virtual MeldeTo.CLI.IGacsClientHandleCLI GacsClientHandle
        {
            get;
            set;
        }

        /// <summary>
        /// Fetches the log server info for analytics upload
        /// </summary>
        /// <param name="allowCredUI">allow cred ui</param>
        /// <returns>return converted dto of jsonstring</returns> 
        public virtual LogServerInfo GetLogServerInfo(bool allowCredUI) 
        {
            return null;
        }

        /// <summary>
        /// Get the last exception Code encountered in making the CLCP call, if there was one
        /// </summary>
        /// <returns>string holding the exception code</returns>
        public virtual string GetCLSyncLastExceptionCode()
        {
            return string.Empty;
        }

        /// <summary>
        /// Store the exception Code encountered in the last attempt to make the CLCP call, if there was one
        /// </summary>
        /// <param name="clSyncLastExceptionCode">string holding the exception code</param>
        public virtual void SetCLSyncLastExceptionCode(string clSyncLastExceptionCode)
        {
        }

        /// <summary>
        /// Compares the provided strings ordinally
        /// </summary>
        private class StringComparer : IComparer<string>
        {
            /// <summary>
            /// Perform the comparison operation
            /// </summary>
            /// <param name="x">First argument to compare</param>
            /// <param name="y">Second argument to compare</param>
            /// <returns>-ve, 0, +ve if x less than, equal or after y respectively</returns>
            public int Compare(string x, string y)
            {
                // Ordinal comparison keeps category matching independent of the current culture.
                return string.Compare(x, y, StringComparison.Ordinal);
            }
        }
    }
}
