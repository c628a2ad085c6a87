/*
 * Decides whether the current store should be moved to the migration URL and starts that move. A
 * host comparison (SameHost) drives every decision: the offer applies only when migration is
 * enabled, a URL is set, the current store is on a different host, and no existing store is
 * already on the URL's host. StartAccountMigrationWorkFlow must run first, because it records the
 * current store that AddNewWSAccount later migrates. The account controller adds the new account
 * in the background, and its completion comes back through the static event, matched by request
 * id. Skips are counted in the registry and compared with the setting's retry count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccountConfig;
using Analytics;
using CWAConfigManager;
using Dazzle.BaseClassLibrary;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;

namespace AccountMigration
{
    /// <summary>
    /// Moves the user from a StoreFront store to the Workspace address that the migration setting
    /// names: the new account is added through the account controller, and the user may skip the
    /// offer (the skip count is kept in Software\Obrotro\Dazzle\AccountMigration).
    /// </summary>
    public class AccountMigrationController : IAccountMigrationController
    {
        /// <summary>
        /// Registry key under the current user that holds the SkipCount value, shared by
        /// SkipWSMigration and the SkipCount getter.
        /// </summary>
        public const string MigrationKey = @"Software\Obrotro\Dazzle\AccountMigration";

        /// <summary>Raised by the account controller with an AddAccountStatus when an add requested here finishes.</summary>
        public static EventHandler onAddAccountWithoutUiComplete;

        /// <summary>
        /// Performs the background account add and shows the onboarding screen.
        /// </summary>
        private readonly IAccountConfigController controller;
        private readonly IHostIndexControls hostIndexControl;
        private readonly ICtxAnalytics analytics;
        /// <summary>
        /// Can be replaced through SetAccountMigrationSetting, so each check reads whatever setting
        /// is current at that moment.
        /// </summary>
        private ICtxAccountMigrationSetting setting;
        private IProvider currentProvider;
        /// <summary>
        /// Request id of the add started here, or null when none is pending; OnAddAccountComplete
        /// compares incoming statuses against it.
        /// </summary>
        private string pendingRequestId;

        public AccountMigrationController(IAccountConfigController controller, IHostIndexControls hostIndexControl, ICtxAccountMigrationSetting setting, ICtxAnalytics analytics)
        {
            this.controller = controller;
            this.hostIndexControl = hostIndexControl;
            this.setting = setting;
            this.analytics = analytics;
            // Subscribes to a static event, so completions for every add raised through it reach
            // this handler and are filtered by request id.
            onAddAccountWithoutUiComplete += OnAddAccountComplete;
        }

        public void SetAccountMigrationSetting(ICtxAccountMigrationSetting ctxAccountMigrationSetting)
        {
            setting = ctxAccountMigrationSetting;
        }

        public bool IsWSMigrationRequired(IProvider p, string url)
        {
            // True only when a store is given and it sits on the same host as url; an unparsable
            // address on either side gives false.
            return setting.IsMigrationEnabled && p != null && SameHost(p.ConfigURL, url);
        }

        public string CheckAndReturnNewWorkspaceUrl(IProvider p)
        {
            string url = setting.MigrationUrl;
            // Returns null when migration is off, no URL is configured, there is no store, or the
            // store is already on the URL's host; otherwise returns the configured URL.
            if (!setting.IsMigrationEnabled || string.IsNullOrWhiteSpace(url) || p == null || SameHost(p.ConfigURL, url))
            {
                return null;
            }
            return url;
        }

        public bool IsStoreValid(IProvider p, ref double noOfDaysValid)
        {
            // noOfDaysValid is only read, never changed; the result is true for any store with a
            // positive day count.
            return p != null && noOfDaysValid > 0;
        }

        public IProvider GetProviderToSwitch(IList<IProvider> providers, string newWSUrl)
        {
            // Picks the first store on the same host as the new URL; gives null for a null list or
            // when there is no match.
            return providers?.FirstOrDefault(p => SameHost(p.ConfigURL, newWSUrl));
        }

        public bool CheckValidityAndDeleteOldStore(IList<IProvider> providerList, IProvider currentProvider, IProvider providerToDelete)
        {
            // Refuses to remove the active store (compared by reference) or a store that is not in
            // the list; removes it only from the list passed in.
            if (providerList == null || providerToDelete == null || providerToDelete == currentProvider || !providerList.Contains(providerToDelete))
            {
                return false;
            }
            providerList.Remove(providerToDelete);
            return true;
        }

        public bool StartSFToWSMigration(IProvider p)
        {
            // A null URL covers a null store as well, so AddNewWSAccount does nothing if
            // StartAccountMigrationWorkFlow has not set the current store.
            string newUrl = CheckAndReturnNewWorkspaceUrl(p);
            if (newUrl == null)
            {
                return false;
            }
            Tracer.AccountConfig.Trace("Migrating store {0} to {1}", p.ConfigURL, newUrl);
            pendingRequestId = controller.AddAccountWithoutUI(newUrl, "false");
            return true;
        }

        public void StartAccountMigrationWorkFlow(IList<IProvider> providers, IProvider currentProvider)
        {
            // Stored for AddNewWSAccount even when no screen is shown.
            this.currentProvider = currentProvider;
            if (IsMigrationOnboardingScreenRequired(currentProvider, providers))
            {
                controller.StartAccountMigrationFlow(SkipCount.ToString());
            }
        }

        public void AddNewWSAccount()
        {
            StartSFToWSMigration(currentProvider);
        }

        public void SkipWSMigration()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(MigrationKey))
            {
                // Reads the current count and writes back one more; CreateSubKey creates the key
                // on the first skip.
                key.SetValue("SkipCount", SkipCount + 1);
            }
        }

        public bool IsMigrationOnboardingScreenRequired(IProvider currentProvider, IList<IProvider> providers)
        {
            string newUrl = CheckAndReturnNewWorkspaceUrl(currentProvider);
            // Example with a retry count of 3: after two skips the screen still shows, and after
            // the third (SkipCount 3) it no longer does.
            return newUrl != null && GetProviderToSwitch(providers, newUrl) == null && SkipCount < setting.RetryCount;
        }

        public void SendGAEventForSwitchStore(string configUrl)
        {
            analytics?.LogEvent("AccountMigration", "SwitchStore", configUrl);
        }

        private void OnAddAccountComplete(object sender, EventArgs e)
        {
            // Ignores statuses for other requests and any status that arrives when no add is
            // pending.
            if (e is AddAccountStatus status && status.requestId == pendingRequestId)
            {
                Tracer.AccountConfig.Trace("Account migration add finished: {0}", status.isSuccess);
                pendingRequestId = null;
            }
        }

        private static int SkipCount
        {
            get
            {
                using (var key = Registry.CurrentUser.OpenSubKey(MigrationKey))
                {
                    // Gives 0 when the key or value is missing, or when the stored value is not an
                    // integer.
                    return key?.GetValue("SkipCount") is int n ? n : 0;
                }
            }
        }

        private static bool SameHost(string a, string b)
        {
            // Both addresses must parse as absolute URIs, and null counts as unparsable; only the
            // hosts are compared, ignoring case, so scheme, port and path can differ.
            return Uri.TryCreate(a ?? string.Empty, UriKind.Absolute, out var ua) && Uri.TryCreate(b ?? string.Empty, UriKind.Absolute, out var ub)
                && string.Equals(ua.Host, ub.Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}
