/*
 * Holds the stores and their resources in two observable collections that the other classes read
 * and filter, plus account flags whose setters raise property-change notifications. Lookups and
 * state queries scan Resources or Providers. Downloads, UI state, prompts and the dispatcher are
 * fixed values, so the state always reports an idle, non-interactive program. CurrentProvider is
 * worked out again on each read, and Dispose releases every provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dazzle.Model;
using UtilityDotNet;

namespace Dazzle
{
    /// <summary>
    /// The program's shared state: the stores (providers) and the resources they list. With no
    /// dispatcher, providers apply their refreshed lists on the calling thread.
    /// </summary>
    public class GlobalState : ObservableBase, IGlobalState
    {
        /// <summary>
        /// Backing fields for the notifying properties below. Each setter raises a notification on
        /// every assignment, even when the value does not change.
        /// </summary>
        private bool hasPrimaryAccount;
        private bool isPrimaryAccountLoggedOn;
        private bool isAtLeastOneAccountLoggedOn;
        private string primaryStoreName;
        private string loggedOnUser;

        public GlobalState(IPassthroughClientHelper passthroughHelper)
        {
            PassthroughHelper = passthroughHelper;
        }

        public ObservableCollection<IProvider> Providers { get; } = new ObservableCollection<IProvider>();

        public ObservableCollection<IResource> Resources { get; } = new ObservableCollection<IResource>();

        public bool DownloadPaused => false;

        public bool HasDownloads => false;

        public RefreshInProgress IsRefreshInProgress { get; set; }

        /// <summary>
        /// True for any IsRefreshInProgress value other than None.
        /// </summary>
        public bool Busy => IsRefreshInProgress != RefreshInProgress.None;

        public bool Initializing { get; set; }

        public bool SecondaryDialogOpen { get; set; }

        public UIState CurrentUiState => UIState.Idle;

        public IDispatcher Dispatcher => null;

        /// <summary>
        /// Starts as the shared null progress object, so readers get a usable value until something
        /// assigns another.
        /// </summary>
        public IProgressInfo GlobalProgress { get; set; } = NullProgressInfo.Singleton;

        public string InitialSearch => string.Empty;

        public bool StartInStore => false;

        public bool AllowUIPrompts => false;

        public IList<IResource> InformedUpdates { get; } = new List<IResource>();

        public IList<IResource> InformedApprovals { get; } = new List<IResource>();

        public IList<IResource> InformedDenied { get; } = new List<IResource>();

        public IList<IResource> InformedDeletedOrRevoked { get; } = new List<IResource>();

        public bool HasPrimaryAccount
        {
            get => hasPrimaryAccount;
            set { hasPrimaryAccount = value; NotifyPropertyChanged(nameof(HasPrimaryAccount)); }
        }

        public bool IsPrimaryAccountLoggedOn
        {
            get => isPrimaryAccountLoggedOn;
            set { isPrimaryAccountLoggedOn = value; NotifyPropertyChanged(nameof(IsPrimaryAccountLoggedOn)); }
        }

        public bool IsAtLeastOneAccountLoggedOn
        {
            get => isAtLeastOneAccountLoggedOn;
            set { isAtLeastOneAccountLoggedOn = value; NotifyPropertyChanged(nameof(IsAtLeastOneAccountLoggedOn)); }
        }

        public string PrimaryStoreName
        {
            get => primaryStoreName;
            set { primaryStoreName = value; NotifyPropertyChanged(nameof(PrimaryStoreName)); }
        }

        public string LoggedOnUser
        {
            get => loggedOnUser;
            set { loggedOnUser = value; NotifyPropertyChanged(nameof(LoggedOnUser)); }
        }

        public IPassthroughClientHelper PassthroughHelper { get; set; }

        /// <summary>
        /// The primary store (as the store says, else as the user's primary account names it), else
        /// the first store.
        /// </summary>
        public IProvider CurrentProvider
        {
            get
            {
                // The record id is read on every get. With stores A (not primary, record id X) and
                // B, and X as the primary id, A is returned. If no store matches, the first store
                // is returned, and with no stores the result is null. If the helper returns null,
                // a store whose ServiceRecordId is also null matches, because string.Equals treats
                // two nulls as equal.
                string primary = new CWAHelper().GetPrimaryStoreServiceRecordId();
                return Providers.FirstOrDefault(p => p.isPrimaryStore())
                    ?? Providers.FirstOrDefault(p => string.Equals(p.ServiceRecordId, primary, StringComparison.OrdinalIgnoreCase))
                    ?? Providers.FirstOrDefault();
            }
        }

        public bool EditStoreDialogClosed => true;

        public IProvider GetProviderById(string pid)
        {
            // Matching ignores case, and if two stores share an id the first in the collection
            // wins.
            return Providers.FirstOrDefault(p => string.Equals(p.ID, pid, StringComparison.OrdinalIgnoreCase));
        }

        public IProvider GetProviderByGuid(string guid)
        {
            return Providers.FirstOrDefault(p => string.Equals(p.StoreGuid, guid, StringComparison.OrdinalIgnoreCase));
        }

        public IResource GetResourceById(string rid)
        {
            // RID is compared with ==, which is ordinal and case-sensitive, unlike the
            // case-insensitive provider lookups.
            return Resources.FirstOrDefault(r => r.RID == rid);
        }

        public IList<IResource> GetResourcesSubscribedButRemovedFromProvider()
        {
            // Every bit of the flag must be set, not just one of them.
            return Resources.Where(r => (r.State & TestSubscriptionState.SubscribedButRemoveFromProvider) == TestSubscriptionState.SubscribedButRemoveFromProvider).ToList();
        }

        public IList<IResource> GetResourcesWithUpdatesAvailable()
        {
            // Any bit of UpdateAvailable is enough here.
            return Resources.Where(r => (r.State & SubscriptionState.UpdateAvailable) != 0).ToList();
        }

        public IEnumerable<IResource> GetSyncableResourcesExceptRevoked()
        {
            // Returns a list copy, so later changes to Resources are not seen by the caller.
            return Resources.Where(r => r.ServerState != ServerSubscriptionState.Revoked).ToList();
        }

        public IList<IResource> GetApprovedResources()
        {
            return Resources.Where(r => r.ServerState == ServerSubscriptionState.Approved).ToList();
        }

        public IList<IResource> GetDeniedResources()
        {
            return Resources.Where(r => r.ServerState == ServerSubscriptionState.Denied).ToList();
        }

        public IList<IResource> GetRevokedResources()
        {
            return Resources.Where(r => r.ServerState == ServerSubscriptionState.Revoked).ToList();
        }

        public void Dispose()
        {
            // The loop runs over a copy, so it stays valid if disposing a provider changes
            // Providers. The collections are not cleared.
            foreach (IProvider provider in Providers.ToList())
            {
                provider.Dispose();
            }
        }
    }
}
