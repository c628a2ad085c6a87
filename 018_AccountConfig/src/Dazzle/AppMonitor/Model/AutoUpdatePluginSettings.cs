namespace Dazzle.AppMonitor.Model
{
    /// <summary>
    /// A plugin that settings ask to keep installed, with the rule that detects it
    /// ("UpgradeCode:{code}" or "RegKey:hive:path:value").
    /// </summary>
    public class AutoUpdatePluginSettings
    {
        public string PluginName { get; set; }
        public PluginSettings PluginSettings { get; set; }
    }

    public class PluginSettings
    {
        public string DetectRule { get; set; }
    }
}
