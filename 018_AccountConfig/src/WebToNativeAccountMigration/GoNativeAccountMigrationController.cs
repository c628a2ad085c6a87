using AccountConfig.WebToNativeAccountMigration;
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.CustomMessageBox;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Resources;
using System;
using System.Windows;

namespace AccountConfig.WebToNativeAccountMigration
{
    /// <summary>
    /// GoNativeAccountMigrationController class derives the WebToNativeMigrationController.Its functionality is to handle the 
    /// migration of accounts from Web to native.
    /// </summary>
    public class GoNativeAccountMigrationController : WebToNativeAccountMigrationController
    {
        private readonly Analytics.ICtxAnalytics _analytics;

        /// <summary>
        /// Constructor of GoNativeAccountMigrationController class.
        /// </summary>
        /// <param name="controller">AccountConfigController</param>
        /// <param name="hostIndex">IHostIndexControls</param>
        /// <param name="ctxAnalytics">ICtxAnalytics</param>
        public GoNativeAccountMigrationController(IAccountConfigController controller, IHostIndexControls hostIndex,
            Analytics.ICtxAnalytics ctxAnalytics) : base(controller, hostIndex)
        {
            _analytics = ctxAnalytics;
        }

        /// <summary>
        /// Overriding the method MigrateAccountFromWebToNative which handles the migration of a Web account to Native account.
        /// </summary>
        /// <param name="state">IGlobalState</param>
        /// <param name="storeUrl">Store URL</param>
        /// <param name="gatewayUrl">Gateway URL</param>
        /// <returns>A flag indicating whether migration is success or not</returns>
        public override bool MigrateAccountFromWebToNative(IGlobalState state, string storeUrl, string gatewayUrl)
        {
            // When the cloud flag is off, nothing is looked up, switched or added, and the caller
            // gets false.
            if (!Config.IsGoNativeForCloudEnabled)
            {
                Tracer.WebToNativeAccountMigration.Trace("Web to native migration is not enabled");
                return false;
            }

            return base.MigrateAccountFromWebToNative(state, storeUrl, gatewayUrl);
        }

        /// <summary>
        /// Overriding the method SwitchView to show the Store Dialogs when a new store is about to be added.
        /// </summary>
        protected override void SwitchView()
        {
            // Both outcomes route through here: switching to an existing store and completion of a
            // background add. The store dialogs are reopened in either case.
            showStoreDialogs?.Invoke();
        }

        /// <summary>
        /// Overriding HandleWebToNativeMigrationBlocked method to show the message box in unicode domain name
        /// </summary>
        /// <param name="punyCodeString"></param>
        protected override void HandleWebToNativeMigrationBlocked(string punyCodeString)
        {
            // The blocking message ends with a blank line and then the ASCII (punycode) form of
            // the URL, so the user sees exactly which address was rejected.
            MessageBoxProvider.ShowTopMost(CommonResource.WebToNativeMigrationBlockedMessage + Environment.NewLine + Environment.NewLine + punyCodeString, MessageBoxButton.OK, MessageBoxImage.Error, CommonResource.WebToNativeMigrationBlockedTitle);
            LogAnalyticsEvent(Analytics.CtxAnalyticsConst.LABEL_WEB_TO_NATIVE_ACCOUNT_BLOCKED);
        }

        /// <summary>
        /// Overriding HandleWebToNativeMigrationFailure method to Pop a message box before adding the new store.
        /// </summary>
        /// <param name="trustedUrl"></param>
        protected override void HandleWebToNativeMigrationFailure(string trustedUrl)
        {
            string message = CommonResource.WebToNativeMigrationFailureMessage + Environment.NewLine + Environment.NewLine + trustedUrl;
            
            // The failure text ends with the URL the user agreed to trust, not the URL actually
            // sent to the add request.
            MessageBoxProvider.Show(CommonResource.WebToNativeMigrationFailureTitle, message, MessageBoxButton.OK, MessageBoxImage.Error);
            LogAnalyticsEvent(Analytics.CtxAnalyticsConst.LABEL_WEB_TO_NATIVE_ACCOUNT_FAILED);
        }

        /// <summary>
        /// Overriding method GetUserConsent to get user consent for trusting the new store URL.
        /// </summary>
        /// <param name="urlToTrust"></param>
        /// <returns></returns>
        protected override bool GetUserConsent(string urlToTrust)
        {
            // Only OK counts as consent. Cancel or closing the box returns false and records the
            // cancelled label.
            MessageBoxResult result = MessageBoxProvider.ShowTopMost(CommonResource.WebToNativeMigrationTrustAccountMessage + Environment.NewLine + Environment.NewLine + urlToTrust, MessageBoxButton.OKCancel, MessageBoxImage.Warning, CommonResource.WebToNativeMigrationTrustAccountTitle);
            if (result == MessageBoxResult.OK)
            {
                return true;
            }
            LogAnalyticsEvent(Analytics.CtxAnalyticsConst.LABEL_WEB_TO_NATIVE_ACCOUNT_CANCELLED);
            return false;
        }

        /// <summary>
        /// Overriding LogAnalyticsEvent method to log analytics event for web to native account addition.
        /// </summary>
        /// <param name="label"></param>
        protected override void LogAnalyticsEvent(string label)
        {
            // Every migration outcome is logged with the same category and action and a value of
            // 1. Only the label tells outcomes apart.
            _analytics.LogEvent(Analytics.CtxAnalyticsConst.CATEGORY_WEB_TO_NATIVE_ACCOUNT, Analytics.CtxAnalyticsConst.ACTION_ADD_ACCOUNT_FROM_WEB_TO_NATIVE, label, 1);
        }
    }
}
