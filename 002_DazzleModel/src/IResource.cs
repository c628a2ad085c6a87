using Dazzle.BaseClassLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace Dazzle.Model
{
	/// <summary>
	/// Ordered from no prompt, through a suggestion, to a required app.
	/// </summary>
	public enum RecommendedMode
	{
		None,
		Recommended,
		Required,
		Normal = None
	};

	/// <summary>
	/// Values must not change since they are persisted.
	/// If you add a value here make sure to also check storage.AdjustForCurrentOS
	/// so it can be converted for the right OS. Only ResourceType.Desktop can differ.
	/// </summary>
	public enum ResourceType
	{
		None = 0,
		Application = 1,
		Desktop = 2,
		Document = 3,
		SaaS = 4,
		Url = 5
	};
	/// <summary>
	/// These numbers are fixed values, so add new entries at the end and leave existing ones as
	/// they are.
	/// </summary>
	public enum StoreType
	{
		Unknown = 0,
		None = 1,
		Legacy = 2,
		Web = 3,
		AppConfigDummyStore = 4,
		Service = 5,
		InvisibleNonservice = 6
	};

	/// <summary>
	/// The state the server reports for a subscription, kept apart from the client's own
	/// SubscriptionState.
	/// </summary>
	public enum ServerSubscriptionState
	{
		NotSpecified,
		NotSubscribed,
		RequiresApproval,
		Pending,
		Approved,
		Denied,
		Subscribed,
		Revoked,
		SubscribedPendingUnsubscribe,
		PendingUnsubscribe,
	}

	public enum UIState
	{
		Idle,
		Picker_PreSplash,
		Picker_PostSplash,
		Bubble,
		Dialogs,
		SelfServiceOFF
	}

	// This list is used both for the state of the resource during this session, and for computing whether something is part of the sync operation.
	// use bitmasks so I can && if needed.

	// there are two "groups": asking server to deliver something subscribed and asking server to store some client-level subscription. You can't do both in one go.
	// Also this is a bitmask
	[Flags]
	public enum SubscriptionState
	{
		/// <summary>No state determined (query local database for installed?)</summary>
		Null = 0,

		/// <summary>The client thinks you're subscribed. It will ask server OK to do so before downloading next.</summary>
		LogicallyGot = 0x1,

		/// <summary>Client thinks you're approved, server says yes, but client doesn't have plugin for it (so can't subscribe and can only fix or remove)</summary>
		NoPlugin = 4,

		/// <summary>Disabled at the resource level either by the client or server.</summary>
		DisabledApp = 8,


		/// <summary>Disabled at provider (store-level) by the user or server.</summary>
		DisabledProvider = 0x10,


		/// <summary>request pending with server to add this item</summary>
		Adding = 0x2,

		/// <summary>
		/// we think we ought to have this application, but it is missing from the store.
		/// </summary>
		RemovedFromProvider = 0x20,


		/// <summary>The server is offering an update to the app, user hasn't consented.</summary>
		UpdateAvailable = 0x40,


		/// <summary>The server is offering an update to the app, user has consented, might or might not have started the download.</summary>
		UpdateSelected = 0x80,


		/// <summary>Request to cancel the initial subscription download, which isn't in progress or is doing something like retries.</summary>
		RequestCancel = 0x100,

		/// <summary>
		/// Unlike the other flags, this marks a resource that can never be offered again.
		/// </summary>
		Impossible = 0x200, // something been detected that prevents ever asking the user about the app OR the system admin disallows this resource: it must be removed and marked revoked, when possible
		Removing = 0x400,

		/// <summary>The client's subscription flag; the same bit as LogicallyGot.</summary>
		Subscribed = LogicallyGot,

		/// <summary>The user or the provider has turned the subscription off.</summary>
		Unsubscribed = 0x800,

		/// <summary>A client able to run the resource is present.</summary>
		HasSuitableClient = 0x1000,

		/// <summary>The resource is gone from a full enumeration of its store.</summary>
		CapAll = 0x2000,
	}
	/// <summary>
	/// Common flag combinations. Compare the whole State value with these, not single bits.
	/// </summary>
	public static class TestSubscriptionState
	{
		public const SubscriptionState NotSubscribed = SubscriptionState.Null;

		public const SubscriptionState RequestedSubscription = SubscriptionState.Adding;

		public const SubscriptionState Subscribed = SubscriptionState.LogicallyGot;

		public const SubscriptionState SubscribedButRemoveFromProvider = SubscriptionState.LogicallyGot | SubscriptionState.RemovedFromProvider;

		public const SubscriptionState SubscribedAndUpdateAvailable = SubscriptionState.LogicallyGot | SubscriptionState.UpdateAvailable;

		/// <summary>
		/// UpdateSelected is always combined with UpdateAvailable here: consent only makes sense
		/// once an update is on offer.
		/// </summary>
		public const SubscriptionState SubscribedAndUpdateSelected = SubscriptionState.LogicallyGot | SubscriptionState.UpdateAvailable | SubscriptionState.UpdateSelected;

		/// <summary>
		/// Same value as SubscribedButNotOnThisHost; the two names are aliases, so a switch cannot
		/// hold both.
		/// </summary>
		public const SubscriptionState SubscribedButExcludeFromThisHost = SubscriptionState.LogicallyGot | SubscriptionState.NoPlugin;

		public const SubscriptionState SubscribedButNotOnThisHost = SubscriptionState.LogicallyGot | SubscriptionState.NoPlugin;

		public const SubscriptionState RequestedUnsubscription = SubscriptionState.LogicallyGot | SubscriptionState.Removing;

		public const SubscriptionState RequestedCancellation = SubscriptionState.RequestCancel;

		public const SubscriptionState SubscribedButDisabled = SubscriptionState.LogicallyGot | SubscriptionState.DisabledProvider;

		public const SubscriptionState Impossible = SubscriptionState.Impossible;
	}

	/// <summary>
	/// What the client should do the the app (to account for any conditions that the client can resolve, vs things that the user must resolve).
	/// This is an important concept when syncing since we need to know which operations can/should be performed, versus which ones the user must complete.
	/// The list is ordered by priority. We don't have a "change shortcuts" command because it will be done on any update conditions - it's strictly part of an update job.
	/// </summary>
	public enum SyncAction
	{
		NoChange, // everything is fine, or else can't do anything about it

		AddToHost, // server says we should add this, and we think we can

		AddToServer, // it's on our host, but not on the server

		RemoveFromHost, // it's on our host, but server says it should no longer be there

		RemoveFromServer // special case where the server must be asked to delete something that's been marked as uninstalled on the client
	}

	// used for setting property names in PropertyChanged events
	public static class pIResource
	{
		public const string IdWithinFarm = "IdWithinFarm";

		public const string RID = "RID";
		public const string Provider = "Provider";
		public const string FriendlyName = "FriendlyName";
		public const string Description = "Description";
		public const string DisplayOrder = "DisplayOrder";
		public const string ServerSideDisplayOrder = "ServerSideDisplayOrder";
		public const string SupportsOfflineUse = "SupportsOfflineUse";
		public const string SupportsFallbackFromOffline = "SupportsFallbackFromOffline";

		public const string ImageFile16 = "ImageFile16";
		public const string ImageFile32 = "ImageFile32";
		public const string ImageFile48 = "ImageFile48";
		public const string ImageFile256 = "ImageFile256";

		public const string Progress = "Progress";

		public const string PublishedCategories = "PublishedCategories";
		public const string Playlists = "Playlists";

		public const string Recommended = "Recommended";

		public const string State = "State";
		public const string ServerState = "ServerState";

		public const string SubscriptionWorkflowURL = "SubscriptionWorkflowURL";

		public const string CanSubscribe = "CanSubscribe";
		public const string CanUnSubscribe = "CanUnSubscribe";
		public const string ShowBorder = "ShowBorder";
		public const string IsLaunching = "IsLaunching";

		public const string Marker = "Marker";

		public const string SubscriptionResponseReason = "SubscriptionResponseReason";

		public const string LocalRegistryKey = "LocalRegistryKey";

		public const string StoreToolTip = "StoreToolTip";
		public const string MyAppToolTip = "MyAppToolTip";
		public const string Keywords = "Keywords";

		public const string ResourceType = "ResourceType";
		public const string LocalThumbprint = "LocalThumbprint";
		public const string ShowOnDesktop = "ShowOnDesktop";
		public const string ShowOnStartmenu = "ShowOnStartmenu";
		public const string StartmenuFolder = "StartmenuFolder";
		public const string PreLaunchSuccess = "PreLaunchSuccess";
		public const string VPrefer = "VPrefer";
		public const string AppLimit = "AppLimit";
		public const string Path = "Path";
		public const string CommandLineArgument = "CommandLineArgument";
		public const string WorkingDirectory = "WorkingDirectory";
		public const string IsLocalLaunchSuccessfull = "IsLocalLaunchSuccessfull";
		public const string WhiteListURL = "WhiteListURL";
		public const string LaunchCancelUrl = "LaunchCancelUrl";
		public const string PoweroffUrl = "PoweroffUrl";
		public const string SupportsInspectConnection = "SupportsInspectConnection";
		public const string ErrorDetails = "ErrorDetails";
		public const string IsFixButtonClicked = "IsFixButtonClicked";
	}

	public interface IResource
		: INotifyPropertyChanged, IResourceViewModel, IDbDump
	{
		/// <summary>
		/// Unique only within its provider; pair it with the Provider when looking up across
		/// stores.
		/// </summary>
		string RID { get; } // unique within provider
		IProvider Provider { get; }


		string FriendlyName { get; }

		string ObrotroBrowserResourceID { get; set; }

		string Description { get; }

		bool SupportsOfflineUse { get; set; }
		bool SupportsFallbackFromOffline { get; }

		bool HaveSuitableClient { get; }

		string ExtensionClientTypes { get; }


		string ImageFile16 { get; }
		string ImageFile32 { get; }
		string ImageFile48 { get; }
		string ImageFile256 { get; }

		string LocalRegistryKey { get; set; } // metabase, present if it's got a local part.

		string GetThumbprint();


		string LocalThumbprint { get; set; }

		// warning: these are set by user preference */
		IComparable DisplayOrder { get; set; } // just order alphabetically for now since we need to store it off

		string LaunchCommandLine { get; set; } // found in in metabase, used for quick launch - resp server?

		string StartmenuFolder { get; }

		/// <summary>
		/// True if the resource should be prelaunched.
		/// </summary>
		bool IsPreLaunchResource { get; }

		ResourceType ResourceType { get; }

		/// <summary>
		/// Only the user can clear this; an admin setting cannot turn it on.
		/// </summary>
		bool ShowOnDesktop { get; } // user can clear, admin can't allow

		bool ShowOnStartmenu { get; } // user can clear, admin can't allow

		Uri IcaLaunchUrl { get; } // needed to launch local ica for Legacy Stores

		Uri LaunchCancelUrl { get; } // needed to report app launch error to StoreFront

		Uri PoweroffUrl { get; }

		bool SupportsInspectConnection { get; } // needed to check for ica related app launch error

		string ErrorDetails { get; set; }

		bool IsFixButtonClicked { get; set; }

		string ContentSSOAddress { get; }

		string ContentAddress { get; }

		ClientTypes ClientTypes { get; set; }

		/// <summary>
		/// for web store to construct launch url
		/// </summary>
		string IdWithinFarm { get; }

		bool VPrefer { get; set; }

		string AppLimit { get; set; }

		string Path { get; set; }

		string CommandLineArgument { get; set; }

		string WorkingDirectory { get; set; }

		bool IsLocalLaunchSuccessfull { get; set; }

		/// <summary>
		/// A list of playlists, ids for now.
		/// </summary>
		ObservableCollection<string> PublishedCategories { get; }

		RecommendedMode Recommended { get; }

		SubscriptionState State { get; set; }
		ServerSubscriptionState ServerState { get; set; }
		string SubscriptionResponseReason { get; }

		/// <summary>
		/// Sometimes string.empty (and nulls are converted to emptystring
		/// </summary>
		Uri SubscriptionUrl { get; }

		/// <summary>
		/// based on ServerState of Resource and also StoreType of Provider.
		/// </summary>
		bool CanSubscribe { get; }

		/// <summary>
		/// based on ServerState of Resource abd also StoreType of Provider.
		/// </summary>
		bool CanUnSubscribe { get; }

		IComparable ServerSideDisplayOrder { get; set; }

		IProgressInfo Progress { get; set; }

		bool SupportsServerSideSubscription { get; }

		/// <summary>
		/// built from the supported file types for install/server side launch purposes. to build right click menus use the resource file extensions, we might want
		/// file extens that aren't installed.
		/// </summary>
		IEnumerable<string> FileExtensions { get; }

		void MergeFromNewerVersion(IResource newVersion);

		/// <summary>
		/// Returns subscription data that may differ from what was passed in, so callers should use
		/// the returned object.
		/// </summary>
		ISubscriptionData Subscribe(ISubscriptionData subscriptionData, bool allowCredUi);
		void Unsubscribe(bool allowCredUi);

		void SetServerDisplayOrder(bool allowCredUi);

		// returns WAITING_FOR_CONFIRMATION, COMPLETED, NEXT_STEP
		// allowCredUi is true for when operation is initiated through user interaction like Refresh or Launch
		InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI);

		ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; }

		bool IsLaunching { get; set; }
		
		string StoreToolTip { get; }
		
		string MyAppToolTip { get; }
		
		string Keywords { get; }

		bool RequiresReinstall();
		bool isInstallRequired();

		//The CWA WhiteList requires to allow the application launch, if the application URL is in it's list.
		List<string> WhiteListURL { get; set; }

		string ResourceKey { get; }
		string LaunchPreference { get;}

		bool LeaseSupported { get; }

		string LeaseType { get; }

		double LeaseVersion { get; }
		bool IsFromWebCache { get; }
	}

	/// <summary>
	/// Anything that might vary across multiple views of the same resource.
	/// </summary>
	public interface IResourceViewModel
	{
		bool ShowBorder { get; set; }
		IMarker Marker { get; set; }
	}

	/// <summary>
	/// String key-value store where a key can also hold a list of values.
	/// </summary>
	public interface ISubscriptionData
	{
		string GetValue(string key);
		void SetValue(string key, string value);
		IEnumerable<string> GetList(string key);
		void SetList(string key, IEnumerable<string> value);

		IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items { get; }
	}

	public enum RefreshInProgress
	{
		None,
		Local,
		Network
	}

	/// <summary>
	/// Ranges from local data only to a forced network refresh; NetworkIfNeverDone goes to the
	/// network only if no refresh has ever run.
	/// </summary>
	public enum RefreshMode
	{
		LocalOnly,
		CachedOnly,
		CachedOrNetwork,
		Network,
		NetworkIfNeverDone,
		PeriodicNetwork,
		Forced = Network,
		CacheOnly = CachedOnly,
		CacheOrNetwork = CachedOrNetwork,
		LaunchTriggered = 6,
		OldResource = 7,
	}

	public enum UserIntent
	{
		Unknown,
		Refresh,
		Launch,
		Login,
		Reconnect,
		Background,
		Configure,
		Automation,
		Subscribe,
		UnSubscribe,
		Logoff,
        BackgroundRefreshFTU,
        SilentReconnect,
        AppsOnly,
        None,
        StoreRemove
    }

	public enum StoreConfigurationStatus
	{
		configDone,
		configPending,
		configInitiated,
		RequiresAuth,
		Invalid
	}

	public enum WSMigrationState
	{
		None,
		InProgress,
		Complete
	};

	public enum ReconnectStatus
	{
		Success,
		SilentFailure,
		InteractiveError,
		Cancel,
		Success_AppFound,
	}
}
