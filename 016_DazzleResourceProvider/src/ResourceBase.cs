using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Common state of a resource: what its store says about it and what the client keeps about
    /// it locally. Subclasses say where it comes from (RID, Provider, images).
    /// </summary>
    public abstract class ResourceBase : ObservableBase, IResource
    {
        protected bool supportsOfflineUseOverride;
        protected string localRegistryKey;

        private SubscriptionState state;
        /// <summary>
        /// The instance never changes: MergeFromNewerVersion refills it in place, so bindings to it
        /// stay valid.
        /// </summary>
        private readonly ObservableCollection<string> publishedCategories = new ObservableCollection<string>();

        public abstract string RID { get; }

        public abstract IProvider Provider { get; }

        public abstract bool HaveSuitableClient { get; }

        public abstract string ExtensionClientTypes { get; }

        public abstract IEnumerable<string> FileExtensions { get; }

        public string FriendlyName { get; protected set; }

        public string Description { get; protected set; }

        public string ObrotroBrowserResourceID { get; set; }

        public bool SupportsOfflineUse { get; set; }

        public bool SupportsFallbackFromOffline { get; protected set; }

        public virtual string ImageFile16 { get; protected set; }

        public virtual string ImageFile32 { get; protected set; }

        public virtual string ImageFile48 { get; protected set; }

        public virtual string ImageFile256 { get; protected set; }

        /// <summary>
        /// Neither the field nor this property raises a change notice.
        /// </summary>
        public string LocalRegistryKey
        {
            get { return localRegistryKey; }
            set { localRegistryKey = value; }
        }

        /// <summary>
        /// The base keeps no thumbprint and returns null. A subclass whose store gives one
        /// overrides this.
        /// </summary>
        public virtual string GetThumbprint()
        {
            return null;
        }

        public string LocalThumbprint { get; set; }

        public IComparable DisplayOrder { get; set; }

        public string LaunchCommandLine { get; set; }

        public string StartmenuFolder { get; protected set; }

        public bool IsPreLaunchResource { get; protected set; }

        public ResourceType ResourceType { get; protected set; }

        public bool ShowOnDesktop { get; protected set; }

        public bool ShowOnStartmenu { get; protected set; }

        public Uri IcaLaunchUrl { get; protected set; }

        public Uri LaunchCancelUrl { get; protected set; }

        public Uri PoweroffUrl { get; protected set; }

        public bool SupportsInspectConnection { get; protected set; }

        public string ErrorDetails { get; set; }

        public bool IsFixButtonClicked { get; set; }

        public string ContentSSOAddress { get; protected set; }

        public string ContentAddress { get; protected set; }

        public ClientTypes ClientTypes { get; set; }

        public string IdWithinFarm { get; protected set; }

        public bool VPrefer { get; set; }

        public string AppLimit { get; set; }

        public string Path { get; set; }

        public string CommandLineArgument { get; set; }

        public string WorkingDirectory { get; set; }

        public bool IsLocalLaunchSuccessfull { get; set; }

        public ObservableCollection<string> PublishedCategories
        {
            get { return publishedCategories; }
        }

        public RecommendedMode Recommended { get; protected set; }

        public SubscriptionState State
        {
            get
            {
                return state;
            }

            set
            {
                // A notice goes out only on a real change, so setting the same flags again raises
                // no State event.
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged(pIResource.State);
                }
            }
        }

        public ServerSubscriptionState ServerState { get; set; }

        public string SubscriptionResponseReason { get; protected set; }

        public Uri SubscriptionUrl { get; protected set; }

        public bool CanSubscribe
        {
            // When server-side subscription is supported, CanSubscribe and CanUnSubscribe are
            // opposites. When it is not, both are false.
            get { return SupportsServerSideSubscription && !ServerSubscriptionStateUtils.IsSubscribed(ServerState); }
        }

        public bool CanUnSubscribe
        {
            get { return SupportsServerSideSubscription && ServerSubscriptionStateUtils.IsSubscribed(ServerState); }
        }

        public IComparable ServerSideDisplayOrder { get; set; }

        public IProgressInfo Progress { get; set; }

        /// <summary>
        /// The base returns false, so both subscribe tests are false unless a subclass overrides
        /// this.
        /// </summary>
        public virtual bool SupportsServerSideSubscription
        {
            get { return false; }
        }

        public ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; protected set; }

        public bool IsLaunching { get; set; }

        public string StoreToolTip { get; protected set; }

        public string MyAppToolTip { get; protected set; }

        public string Keywords { get; protected set; }

        public List<string> WhiteListURL { get; set; }

        public string ResourceKey { get; protected set; }

        public string LaunchPreference { get; protected set; }

        public bool LeaseSupported { get; protected set; }

        public string LeaseType { get; protected set; }

        public double LeaseVersion { get; protected set; }

        public bool IsFromWebCache { get; protected set; }

        public bool ShowBorder { get; set; }

        public IMarker Marker { get; set; }

        /// <summary>
        /// Takes over what the store says about the resource; what the client keeps locally
        /// (state, display order, registry key, thumbprint) stays.
        /// </summary>
        public virtual void MergeFromNewerVersion(IResource newVersion)
        {
            // Only fields the store gives are copied. State, DisplayOrder, LocalRegistryKey,
            // LocalThumbprint, Progress and the other local fields are untouched. These
            // assignments raise no property notices.
            FriendlyName = newVersion.FriendlyName;
            Description = newVersion.Description;
            ResourceType = newVersion.ResourceType;
            ServerState = newVersion.ServerState;
            ServerSideDisplayOrder = newVersion.ServerSideDisplayOrder;
            IcaLaunchUrl = newVersion.IcaLaunchUrl;
            Keywords = newVersion.Keywords;
            ResourceKey = newVersion.ResourceKey;
            LaunchPreference = newVersion.LaunchPreference;
            LeaseSupported = newVersion.LeaseSupported;
            LeaseType = newVersion.LeaseType;
            LeaseVersion = newVersion.LeaseVersion;
            // The list is cleared and refilled rather than replaced. Views bound to it see one
            // Reset, then one Add per category.
            publishedCategories.Clear();
            foreach (string category in newVersion.PublishedCategories)
            {
                publishedCategories.Add(category);
            }
        }

        public virtual ISubscriptionData Subscribe(ISubscriptionData subscriptionData, bool allowCredUi)
        {
            // Only the local LogicallyGot flag is set; the base contacts no server and returns the
            // data it was given.
            State |= SubscriptionState.LogicallyGot;
            return subscriptionData;
        }

        public virtual void Unsubscribe(bool allowCredUi)
        {
            // Only LogicallyGot is cleared; every other state flag stays.
            State &= ~SubscriptionState.LogicallyGot;
        }

        public virtual void SetServerDisplayOrder(bool allowCredUi)
        {
        }

        /// <summary>
        /// The base has nothing to install and always reports Success.
        /// </summary>
        public virtual InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI)
        {
            return InstallerJob.Status.Success;
        }

        public virtual bool RequiresReinstall()
        {
            return false;
        }

        public virtual bool isInstallRequired()
        {
            return false;
        }

        public override void DbDumpSelf(XmlElement e, string options)
        {
            // The identifying fields are written before the base adds its own.
            Utils.AppendChild(e, "RID").InnerText = RID;
            Utils.AppendChild(e, "FriendlyName").InnerText = FriendlyName;
            Utils.AppendChild(e, "State").InnerText = State.ToString();
            base.DbDumpSelf(e, options);
        }
    }
}
