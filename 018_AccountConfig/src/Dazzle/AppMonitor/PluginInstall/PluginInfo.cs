namespace Dazzle.AppMonitor.PluginInstall
{
    /// <summary>An installed plugin: its name and version.</summary>
    public class PluginInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
