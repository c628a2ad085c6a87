/*
 * Defines the application-wide state contract. It exposes observable collections of providers and
 * resources, and flags for busy, refresh, dialog and account state. It also provides lookups of
 * providers and resources by ID or GUID, and lists of resources grouped by approval, denial,
 * revocation, removal or pending update. Because it extends INotifyPropertyChanged, pGlobalState
 * keeps the property-name strings used when raising PropertyChanged, so a renamed property must
 * keep its constant in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Dazzle.Model
{
	// used for setting property names in PropertyChanged events
	public static class pGlobalState
	{
		public const string Providers = "Providers";
		public const string Resources = "Resources";
		public const string PlayLists = "PlayLists";
		public const string DownloadPaused = "DownloadPaused";
	}


	public interface IGlobalState : INotifyPropertyChanged, IDisposable
	{
		ObservableCollection<IProvider> Providers { get; }
		ObservableCollection<IResource> Resources { get; }

		bool DownloadPaused { get; }
		bool HasDownloads { get; }
		/// <summary>
		/// Unlike the plain Busy and Initializing flags, this reports which kind of refresh is
		/// running: None, Local or Network.
		/// </summary>
		RefreshInProgress IsRefreshInProgress { get; }
		bool Busy { get; }
		bool Initializing { get; }
		bool SecondaryDialogOpen { get; set; }

		UIState CurrentUiState { get; }

		IDispatcher Dispatcher { get; }

		/// <summary>
		/// GlobalProgress is settable, so callers can replace the shared progress object at run
		/// time.
		/// </summary>
		IProgressInfo GlobalProgress { get; set; }

		string InitialSearch { get; }
		bool StartInStore { get; }

		bool AllowUIPrompts { get; }

		IProvider GetProviderById(string pid);
		IProvider GetProviderByGuid(string guid);
		IResource GetResourceById(string rid); // could be in any provider
		IList<IResource> GetResourcesSubscribedButRemovedFromProvider();
		IList<IResource> GetResourcesWithUpdatesAvailable();
		IEnumerable<IResource> GetSyncableResourcesExceptRevoked();
		IList<IResource> GetApprovedResources();
		IList<IResource> GetDeniedResources();
		IList<IResource> GetRevokedResources();

		IList<IResource> InformedUpdates { get; }
		IList<IResource> InformedApprovals { get; }
		IList<IResource> InformedDenied { get; }
		IList<IResource> InformedDeletedOrRevoked { get; }

		bool HasPrimaryAccount { get; set; }
		bool IsPrimaryAccountLoggedOn { get; set; }
		bool IsAtLeastOneAccountLoggedOn { get; set; }
		string PrimaryStoreName { get; set; }
		string LoggedOnUser { get; set; }
		IPassthroughClientHelper PassthroughHelper { get; set; }

		IProvider CurrentProvider { get; }

		bool EditStoreDialogClosed { get; }
	}
}
