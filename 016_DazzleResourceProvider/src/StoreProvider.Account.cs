namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// The store's account values that the account module (018) reads and writes: its
    /// configuration service (GACS) endpoints and whether it is a cloud account, kept under the
    /// names the store information (UtilityDotNet.StoreInfo) reads them by.
    /// </summary>
    public partial class StoreProvider
    {
        public override string GetPublicGACSSettingsEndpoint() => Get("PublicGACSEndpoint") ?? string.Empty;

        public override void SetPublicGACSSettingsEndpoint(string url) => Set("PublicGACSEndpoint", url);

        public override string GetPrivateGACSSettingsEndpoint() => Get("PrivateGACSEndpoint") ?? string.Empty;

        public override void SetPrivateGACSSettingsEndpoint(string url) => Set("PrivateGACSEndpoint", url);

        /// <summary>
        /// Value isCloudAccount; null when the store does not say.
        /// </summary>
        public override bool? IsCloudAccount() => GetBool("isCloudAccount");

        /// <summary>
        /// The provider reads value isCloudAccount (IsCloudAccount); the store information that the
        /// settings flow reads names it cloudAccount.
        /// </summary>
        public void SetCloudAccount(bool isCloudAccount)
        {
            Set("isCloudAccount", isCloudAccount.ToString());
            Set("cloudAccount", isCloudAccount.ToString());
        }
    }
}
