namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// What an ICA launcher needs to prepare a launch: the ICA content and where it comes from.
    /// </summary>
    public class LauncherContext
    {
        public string Content { get; set; }
        public string CmdLine { get; set; }
        public string StoreURL { get; set; }
        public string StoreSR { get; set; }
        public string Username { get; set; }
        public string LaunchTime { get; set; }
        /// <summary>
        /// The folder the ICA file is written to.
        /// </summary>
        public string FileLocation { get; set; }
        public string IsCloudStore { get; set; }
        public bool IsCallFromStorebrowse { get; set; }
        public string LaunchCancelUrl { get; set; }
        public string OriginalIcaContent { get; set; }
    }
}
