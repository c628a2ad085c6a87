/*
 * Holds the inputs a launch carries. LaunchArgs takes a provider store, global state, resource,
 * progress UI, launch id and a LaunchContext, and packs the store-facing parts into a
 * BaseLaunchArgs, which can also be built alone with no state or UI. LaunchContext holds
 * per-launch flags and identifiers that callers set after construction.
 */
using Dazzle.Model;

namespace Dazzle.Launcher.Models
{
    /// <summary>
    /// The class represents arguments required for basic launch (without launch mode)
    /// </summary>
    public class BaseLaunchArgs
    {
        /// <summary>
        /// Stores each argument unchanged with no null checks, so a caller without UI can pass null
        /// for state and progress UI and zero for the launch id.
        /// </summary>
        public BaseLaunchArgs(IProvider store, string obrotroId, IGlobalState state, LaunchProgressUI launchProgressUI, uint launchId, IResource optResource)
        {
            this.Store = store;
            this.ObrotroId = obrotroId;
            this.State = state;
            this.LaunchProgressUI = launchProgressUI;
            this.LaunchId = launchId;
            this.OptResource = optResource;
        }
        public IProvider Store { get; set; }
        public string ObrotroId { get; set; }
        public IGlobalState State { get; set; }
        public LaunchProgressUI LaunchProgressUI { get; set; }
        public uint LaunchId { get; set; }
        public IResource OptResource { get; set; }
    }

    // This class contains launch args
    public class LaunchArgs
    {
        /// <summary>
        /// optResource and launchContext are dereferenced here, so neither may be null; ObrotroId
        /// comes from launchContext and is not a separate argument.
        /// </summary>
        public LaunchArgs(IProvider providerStore, IGlobalState globalState, string resourceId, Program.ReconnectAction icaReconnectAction, IResource optResource, bool isRequestForPreLaunch, LaunchProgressUI launchProgressUI, uint launchId, LaunchContext launchContext, string iconPath = null)
        {
            this.ResourceId = resourceId;
            this.IcaReconnectAction = icaReconnectAction;
            this.IsRequestForPreLaunch = isRequestForPreLaunch;
            this.IconPath = iconPath;
            // ResourceName is a copy of the friendly name taken now; later renames of optResource
            // are not reflected here.
            this.ResourceName = optResource.FriendlyName;
            LaunchContext = launchContext;
            // ObrotroId is read from launchContext at this moment, so setting
            // launchContext.ObrotroId afterwards leaves BaseLaunchArgs.ObrotroId unchanged.
            this.BaseLaunchArgs = new BaseLaunchArgs(providerStore, launchContext.ObrotroId, globalState, launchProgressUI, launchId, optResource);
        }
        public BaseLaunchArgs BaseLaunchArgs
        {
            get;
            set;
        }
        /// <summary>
        /// Get-only, so the context reference is fixed at construction, though its own properties
        /// stay writable.
        /// </summary>
        public LaunchContext LaunchContext { get; }
        public string ResourceId { get; set; }
        public Program.ReconnectAction IcaReconnectAction { get; set; }
        public bool IsRequestForPreLaunch { get; set; }
        public string ResourceName { get; set; }
        public string IconPath { get; set; }
        /// <summary>
        /// Not set by the constructor; it stays null until a caller assigns it.
        /// </summary>
        public string OriginalIcaContent { get; set; }
    }

    public class LaunchContext
    {
        /// <summary>
        /// TriggerFromPersistentICAHandler is not set here but is still false as the bool default,
        /// so every flag starts false.
        /// </summary>
        public LaunchContext()
        {
            Vprefer = false;
            IsCloudOffline = false;
            IsIcaFileTobeSaved = false;
            IsCallFromStorebrowse = false;
        }
        public string ObrotroId { get; set; }
        public string AppCommandLine { get; set; }
        public string StrJasonLaunchParam { get; set; }
        public string TransactionId { get; set; }
        public bool Vprefer { get; set; }
        public bool IsCloudOffline { get; set; }
        public bool IsIcaFileTobeSaved { get; set; }
        public bool IsCallFromStorebrowse { get; set; }
        public bool TriggerFromPersistentICAHandler { get; set; }
    }
}
