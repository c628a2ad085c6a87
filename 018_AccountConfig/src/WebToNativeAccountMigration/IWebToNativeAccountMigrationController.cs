using Dazzle.Model;

namespace AccountConfig.WebToNativeAccountMigration
{
    /// <summary>
    /// Moves an account that the user has in the web client into the native program.
    /// </summary>
    public interface IWebToNativeAccountMigrationController
    {
        IProvider GetProvider(IGlobalState state, string storeUrl, string gatewayUrl);

        bool MigrateAccountFromWebToNative(IGlobalState state, string storeUrl, string gatewayUrl);
    }
}
