using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher.Contracts;
using Dazzle.Launcher.Models;
using Dazzle.Model;
using System;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Information about a launch or prelaunch request.
    /// </summary>
    public abstract class LaunchInfo
    {
        /// <summary>
        /// Execute a launch
        /// </summary>
        /// <param name="store">the store</param>
        /// <param name="state"> StoreFront state associated with the provider</param>
        /// <param name="launchContext">Launch context</param>
        /// <param name="optResource"> optional resource</param>
        /// <param name="launchProgressUI"> Context information during launch operation</param>
        /// <param name="launchId"> unique id for each launch</param>
        /// <param name="launchHelper">Helper class for all utilities</param>
        /// <param name="clInfo">clInfo - can be null for non ICA launches</param>
        /// <param name="iconPath">iconPath</param>
        /// <param name="storeBrowseCmd">Launch inside browser  and any additional parameters separated by commas </param>
        /// <returns>returns launch result</returns>
        internal abstract LaunchResult DoLaunch(IProvider store, IGlobalState state, LaunchContext launchContext, IResource? optResource, LaunchProgressUI launchProgressUI, uint launchId, LaunchHelper launchHelper, ICLInfo? clInfo = null, string? iconPath = null, string storeBrowseCmd = "");

        /// <summary>
        /// The default extended overload drops mode, icaReconnectAction, postCLExpired,
        /// LaunchICAOnly and ResumeICALaunch, and forwards the rest. Subclasses that use those
        /// arguments override this overload.
        /// </summary>
        internal virtual LaunchResult DoLaunch(IProvider store, IGlobalState state, ILaunchMode mode, LaunchContext launchContext, Program.ReconnectAction icaReconnectAction, Action<IProvider>? postCLExpired, IResource optResource, LaunchProgressUI launchProgressUI, uint launchId, LaunchHelper launchHelper, ICLInfo? clInfo = null, string? iconPath = null, string storeBrowseCmd = "", bool LaunchICAOnly = false, Action? ResumeICALaunch = null)
        {
            return DoLaunch(store, state, launchContext, optResource, launchProgressUI, launchId, launchHelper, clInfo, iconPath, storeBrowseCmd);
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LaunchInfo class.
        /// </summary>
        protected LaunchInfo() { }

        #endregion
    }
}
