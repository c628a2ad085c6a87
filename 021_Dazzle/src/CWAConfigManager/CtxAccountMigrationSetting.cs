namespace CWAConfigManager
{
    /// <summary>The account migration settings as the program's settings give them.</summary>
    public class CtxAccountMigrationSetting : ICtxAccountMigrationSetting
    {
        public bool IsMigrationEnabled => Dazzle.Config.AccountMigrationEnabled;
        public string MigrationUrl => Dazzle.Config.ReadString("AccountMigrationUrl", string.Empty);
        public int RetryCount => Dazzle.Config.ReadInt("AccountMigrationRetryCount", 3);
    }
}
