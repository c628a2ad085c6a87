namespace AccountMigration
{
    using System.Collections.Generic;
    using CWAConfigManager;
    using Dazzle.Model;

    public interface IAccountMigrationController
    {
        /// <summary>
        /// Determines whether Workspace migration is required by comparing the provided URL with the currently stored provider's URL ignoring port.
        /// </summary>
        /// <param name="p">Current provider registered in Obrotro Workspace app.</param>
        /// <param name="url">URL entered by user for account addition.</param>
        /// <returns>True if Workspace migration is required; otherwise, false.</returns>
        bool IsWSMigrationRequired(IProvider p, string url);

        /// <summary>
        /// Returns the new Workspace url for the provider, if one applies.
        /// </summary>
        string CheckAndReturnNewWorkspaceUrl(IProvider p);

        /// <summary>
        /// noOfDaysValid is passed by ref, so the caller's value can be read and updated.
        /// </summary>
        bool IsStoreValid(IProvider p, ref double noOfDaysValid);

        IProvider GetProviderToSwitch(IList<IProvider> providers, string newWSUrl);

        /// <summary>
        /// Returns a bool; providerToDelete is checked against providerList and currentProvider
        /// before it is deleted.
        /// </summary>
        bool CheckValidityAndDeleteOldStore(IList<IProvider> providerList, IProvider currentProvider, IProvider providerToDelete);

        bool StartSFToWSMigration(IProvider p);

        /// <summary>
        /// Takes the full provider list together with the current provider.
        /// </summary>
        void StartAccountMigrationWorkFlow(IList<IProvider> providers, IProvider currentProvider);

        /// <summary>
        /// Adds New Workspace Account.
        /// </summary>
        void AddNewWSAccount();

        /// <summary>
        /// Counterpart of AddNewWSAccount for when the user declines migration.
        /// </summary>
        void SkipWSMigration();

        /// <summary>
        /// Sets up the CTXEnrollService migration and retry settings.
        /// </summary>
        /// <param name="ctxAccountMigrationSetting"></param>
        void SetAccountMigrationSetting(ICtxAccountMigrationSetting ctxAccountMigrationSetting);

        /// <summary>
        /// Determines whether the migration onboarding screen is required based on the account count and the store migration status.
        /// </summary>
        /// <param name="currentProvider">The current provider.</param>
        /// <param name="providers">The list of providers.</param>
        /// <returns>True if the onboarding screen is required; otherwise, false.</returns>
        bool IsMigrationOnboardingScreenRequired(IProvider currentProvider, IList<IProvider> providers);

        /// <summary>
        /// Sends an analytics event for the given config url when the store is switched.
        /// </summary>
        void SendGAEventForSwitchStore(string configUrl);
    }
}
