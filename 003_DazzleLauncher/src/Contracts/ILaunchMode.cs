#region Using directives

using Dazzle.BaseClassLibrary;
using Dazzle.Model;
using Dazzle.Launcher.Models;
using Dazzle.LaunchUtils;
using LaunchUtils.Launcher;
using System;

using System.Collections.Generic;
using SessionLaunchEvent = Dazzle.BaseClassLibrary.SessionLaunchEvent;

#endregion

namespace Dazzle.Launcher.Contracts
{
    public interface ILaunchMode
    {
        /// <summary>
        /// It launches via connection lease.After Getting the information about the supported
        ///launch type of resource.
        /// </summary>
        /// <param name="clLauncher">CL launcher object</param>
        /// <param name="launchArgs">The arguments to be used to launch resource</param>
        /// <param name="clLaunchArgs">The connection lease arguments which are required for CL launches</param>
        SessionLaunchEvent.LaunchResult LaunchViaConnectionLease(CLLauncher clLauncher, BaseLaunchArgs launchArgs, Dictionary<string, string> clLaunchArgs);

        /// <summary>
        /// It launches via ICA file.If the Connection lease lauuch fail, it will do the PersistentIcaLauch
        /// </summary>
        /// <param name="clArguments">The connection lease arguments which are required for CL launches</param>
        SessionLaunchEvent.LaunchResult LaunchViaICAFile(LaunchArgs launchArgs, Dictionary<string, string>? clArguments = null);
        /// <summary>
        /// Used when the connection lease has expired; postCLExpired receives the store to act on
        /// afterwards.
        /// </summary>
        SessionLaunchEvent.LaunchResult ReconnectToWorkspaceOnCLExpired(IProvider store, Action<IProvider> postCLExpired);
    }
}
