namespace Dazzle.Install.Env
{
    /// <summary>
    /// A store app installed for the user, as its uninstall entry describes it.
    /// </summary>
    public class InstalledApp
    {
        public string ObrotroId { get; set; }
        public string DisplayName { get; set; }
        public string CTX_DisplayName { get; set; }
        public string DisplayIcon { get; set; }
    }
}
