namespace CWAConfigManager
{
    /// <summary>
    /// Settings of the StoreFront to Workspace account migration.
    /// </summary>
    public interface ICtxAccountMigrationSetting
    {
        bool IsMigrationEnabled { get; }
        string MigrationUrl { get; }
        int RetryCount { get; }
    }
}
