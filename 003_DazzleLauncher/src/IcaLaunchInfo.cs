using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher.Contracts;
using Dazzle.Launcher.Models;
using Dazzle.Model;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Describe an ICA launch or prelaunch
    /// </summary>
    public class IcaLaunchInfo : LaunchInfo
    {
        #region Properties

        /// <summary>
        /// To get and set launch details from payload.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// To get and set prelaunch information.
        /// </summary>
        public bool IsPreLaunch { get; set; }

        /// <summary>
        /// To get and set re-launch details.
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// Defines ica file name as key.
        /// </summary>
        public string? ResourceKey { get; set; }

        /// <summary>
        /// To get and set details to launch resources in different mode.
        /// </summary>
        public string? LaunchMode { get; set; }

        #endregion

        #region Internal Methods
        /// <summary>
        /// A null store yields ResourceUnavailable without any launch attempt. Otherwise the launch
        /// runs through the extended overload with the program's launch mode (the progress UI's
        /// launch box functions), reconnect action and lease expiry action.
        /// </summary>
        internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, LaunchContext launchContext, IResource? optResource, LaunchProgressUI launchProgressUI, uint launchId, LaunchHelper launchHelper, ICLInfo? clInfo = null, string? iconPath = null, string storeBrowseCmd = "")
        {
            return (store is null) ? LaunchResult.ResourceUnavailable : DoLaunch(store, state, new Launcher.LaunchMode(Analytics.CtxAnalytics.GetAnalytics(), launchHelper, LaunchProgressUI.CreateAndShow, LaunchProgressUI.UpdateLaunchBox, LaunchProgressUI.CloseLaunchBox, LaunchProgressUI.NotifyLaunchError, LaunchProgressUI.SetLaunchErrorCode, LaunchProgressUI.AddBreadCrumb, LaunchProgressUI.Cancel), launchContext, Program.Reconnect, Program.PostCLExpired, optResource!, launchProgressUI, launchId, launchHelper, clInfo, iconPath, storeBrowseCmd);
        }

        internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, ILaunchMode mode, LaunchContext launchContext, Program.ReconnectAction icaReconnectAction, System.Action<IProvider>? postCLExpired, IResource optResource, LaunchProgressUI launchProgressUI, uint launchId, LaunchHelper launchHelper, ICLInfo? clInfo = null, string? iconPath = null, string storeBrowseCmd = "", bool LaunchICAOnly = false, System.Action? ResumeICALaunch = null)
        {
            // LaunchArgs is built before the store check below, so it is built even when the
            // result is ResourceUnavailable. Id! only silences the nullable warning; it does not
            // check Id.
            LaunchArgs launchArgs = new LaunchArgs(store, state, Id!, icaReconnectAction, optResource, IsPreLaunch, launchProgressUI, launchId, launchContext, iconPath);
            // Only this overload reaches ICARunner, passing it the launch mode, the expiry and
            // resume callbacks, and the shared analytics instance.
            return (store is null) ? LaunchResult.ResourceUnavailable : ICARunner.Launch(launchArgs, mode, postCLExpired, clInfo, Analytics.CtxAnalytics.GetAnalytics(), launchHelper, storeBrowseCmd, LaunchICAOnly, ResumeICALaunch);
        }

        #endregion
    }
}
