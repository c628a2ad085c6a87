using System;

namespace LaunchUtils.Launcher
{
    /// <summary>
    /// What an ICA launcher needs to fetch the ICA file of a resource from its store.
    /// </summary>
    public class IcaFetchContext
    {
        public string StrJasonLaunchParam { get; set; }
        /// <summary>
        /// The resource's launch id at the store.
        /// </summary>
        public string LaunchUrl { get; set; }
        public bool IsRequestForPreLaunch { get; set; }
        public string TransactionId { get; set; }
        public uint LaunchId { get; set; }
        /// <summary>
        /// Updates the progress UI: launch box id, message, progress count, details, cancel button enabled.
        /// </summary>
        public Action<uint, string, uint, string, bool> UpdateLaunchBox { get; set; }
        public Func<bool> IsLaunchCancelled { get; set; }
    }
}
