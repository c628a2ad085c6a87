using Microsoft.Win32;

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

        public override bool? IsCloudAccount() => GetBool("cloudAccount");

        public void SetCloudAccount(bool isCloudAccount) => Set("cloudAccount", isCloudAccount.ToString());

        /// <summary>
        /// A property of the store, kept by the receiver under its service record
        /// (Software\Obrotro\Receiver\SR\Store\&lt;id&gt;\Properties); empty when it has none.
        /// </summary>
        public override string GetProperty(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Receiver\SR\Store\" + ServiceRecordId + @"\Properties"))
            {
                return key?.GetValue(name)?.ToString() ?? string.Empty;
            }
        }
    }
}
