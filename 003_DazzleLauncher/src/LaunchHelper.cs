using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.BaseClassLibrary.Win32;
using Dazzle.Logger;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Launch Helper methods
    /// </summary>
    public class LaunchHelper
    {
        /// <summary>
        /// To pipe name for guid of desktop launch in quick realm
        /// </summary>
        public const string QuickDesktopLaunchPipeName = "QuickDesktopLaunch-28f001fa-bd64-48cf-a570-ffb9e439d714";
        /// <summary>
        /// This method is used to check if quick desktop has launched or it is in process of launching
        /// </summary>
        /// <param name="serviceRecordId"> ServiceRecord Id </param>
        /// <param name="resourceName"> Resource Name </param>
        /// <returns>returns bool result</returns>
        public virtual bool ConnectToNamePipeServerAndShowDesktop(string serviceRecordId, string resourceName)
        {
            NamedPipeClientStream? pipeClient = null;
            try
            {
                // Each service record and resource pair gets its own pipe, e.g.
                // "<prefix>/sr1/Finance Desktop". A launch already running for that pair is found
                // only if its server uses the same name.
                var pipeName = $"{QuickDesktopLaunchPipeName}/{serviceRecordId}/{resourceName}";
                // Identification lets the server identify this client but not impersonate it.
                // (net48 has no PipeOptions.CurrentUserOnly.)
                pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Identification, HandleInheritability.None);
                // Waits at most 100 ms. If no server is listening, this throws, and the catch
                // turns that into false.
                pipeClient.Connect(100);
                return pipeClient.IsConnected; // true if connected to existing launch
            }
            catch (Exception ex)
            {
                Tracer.Launch.Trace($"Exception in connecting to the named pipe - {ex}");
                return false; // either no existing launch, or another user session of QD is already launching
            }
            finally { pipeClient?.Dispose(); }
        }
        /// <summary>
        /// This method is used to check if url is valid.
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>returns bool result</returns>
        public virtual bool CheckSchemaForUri(string url)
        {
            bool isValidUri = false;
            if (Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri? uriResult))
            {
                if ((uriResult.Scheme == "http") || (uriResult.Scheme == "https"))
                {
                    isValidUri = true;
                    return isValidUri;
                }
            }

            Tracer.Launch.Trace(TraceKind.Error, $"URL is not http or https");
            return isValidUri;
        }

        /// <summary>
        /// The method is used to check for the valid CA Client based on the Launchmethod
        /// </summary>
        /// <returns>returns Launch result</returns>
        public virtual LaunchResult CheckForMissingSoftware()
        {
            // Either condition alone counts as missing software: launch method None, or no client
            // executable at the configured path.
            if (Config.ICALaunchMethod == ICALaunchMethod.None || !File.Exists(Config.ObrotroICAPath))
            {
                Tracer.Launch.CallCompletedWithError("ICAClient not avaiable");
                return LaunchResult.MissingPendingSoftware;
            }

            return LaunchResult.Success;
        }

        /// <summary>
        /// This method is used to check if desktop window has already launched.
        /// </summary>
        /// <param name="displayName">display name</param>
        /// <returns>returns boolean result</returns>
        public virtual bool IsDesktopAlreadyLaunched(string displayName)
        {
            // FindWindow needs an exact title match, e.g. "Finance" + " - " + viewer window name.
            // IntPtr.Zero means no such window exists.
            string windowName = displayName + " - " + Config.DesktopViewerWindowName;
            return !(NativeMethods.FindWindow(null, windowName) == IntPtr.Zero);
        }
    }
}
