/*
 * Declares the launch operations a launch mode provides, each returning a LaunchResult: launching
 * via an ICA file, launching via a connection lease, reconnecting on CL expiry, and checking for
 * missing software.
 */
using System;
using System.Collections.Generic;
using Dazzle.Model;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;

namespace Dazzle.Launcher
{
    public interface ILaunchMode
    {
        /// <summary>
        /// The last three parameters are optional, so callers may omit the icon path, the
        /// store-browse flag and the argument dictionary, which then default to null, false and
        /// null.
        /// </summary>
        LaunchResult LaunchViaICAFile(IProvider store, IGlobalState state, string resourceId, string obrotroId, string cmdline, Program.ReconnectAction icaReconnectAction, IResource optResource, bool isRequestForPreLaunch, string strJasonLaunchParam, bool isVprefer, string transactionId, string resourceName, LaunchProgressUI launchProgressUI, uint launchId, bool isIcaFileTobeSaved, string iconPath = null, bool isCallFromStorebrowse = false, Dictionary<string, string> clArguments = null);
        /// <summary>
        /// The callback receives an IProvider to act on.
        /// </summary>
        LaunchResult ReconnectToWorkspaceOnCLExpired(IProvider store, Action<IProvider> postCLExpired);
        LaunchResult LaunchViaConnectionLease(IProvider store, string obrotroId, Dictionary<string, string> clLaunchArgs, IGlobalState state, LaunchProgressUI launchProgressUI, uint launchId, IResource optResource);
        LaunchResult CheckForMissingSoftware();
    }
}
