using System.Collections.Generic;
using Dazzle.Model;
using LaunchUtils.Launcher;

namespace Dazzle.LaunchUtils.Launcher
{
    /// <summary>
    /// Fetches a resource's ICA file, prepares it and hands it to the session engine.
    /// </summary>
    public interface IICALauncher
    {
        /// <summary>
        /// Fetches the ICA file, retrying while the resource is being readied. Returns the content
        /// to launch; originalIcaFile is the content as the store sent it.
        /// </summary>
        string GetICAFileRetryLoop(IICAProvider provider, IcaFetchContext context, out string launchedFrom, out string originalIcaFile);

        /// <summary>
        /// Writes the ICA file of the launch into the context's file location.
        /// </summary>
        void PrepareICA(LauncherContext context);

        /// <summary>
        /// The connection lease arguments to fall back on (null when there are none).
        /// </summary>
        void SetCLArgsForFallback(Dictionary<string, string> clLaunchArgs);

        bool IsAzureADLogonType();

        string GetValueFromICA(string key);

        string GetAzureDeviceId();

        /// <summary>
        /// Hands the prepared ICA file to the session engine. Returns the session id (0 when none).
        /// </summary>
        int Launch(string launchedFrom, string transactionId, IResource optResource = null);
    }
}
