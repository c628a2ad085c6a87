using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Dazzle.Logger;
using Microsoft.Win32;

namespace Dazzle.LaunchUtils.Utils
{
    /// <summary>
    /// Helpers of the ICA launch: where ICA files go, what an ICA file names, launch time stamps.
    /// </summary>
    public static class LaunchUtility
    {
        private const string TelemetryKey = @"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\LaunchTelemetry";

        /// <summary>
        /// Set while a reconnect to existing sessions is under way; cleared when a session
        /// connects, or when the reconnect fails or is cancelled.
        /// </summary>
        public static bool ReconnectionInProgress { get; set; }

        /// <summary>
        /// The folder of the store browse launch under way (-launch store resource folder), empty
        /// when none: a reconnect during that launch writes its ICA file there (GetIcaFilePath).
        /// </summary>
        public static string StoreBrowseFolder { get; set; }

        /// <summary>
        /// The folder an ICA file is written to: the launch command line when it names a folder,
        /// otherwise the ICA file cache folder.
        /// </summary>
        public static string GetIcaFilePath(string cmdLine)
        {
            if (!string.IsNullOrWhiteSpace(cmdLine) && Path.IsPathRooted(cmdLine.Trim()) && !File.Exists(cmdLine.Trim()))
            {
                return cmdLine.Trim();
            }
            return Config.GetIcaFileCacheDirectory();
        }

        /// <summary>
        /// The application an ICA file launches: the first name under [ApplicationServers], or an
        /// empty string.
        /// </summary>
        public static string GetInternalNameFromICAFileContent(string icaContent)
        {
            bool inServers = false;
            foreach (string raw in (icaContent ?? string.Empty).Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    inServers = string.Equals(line, "[ApplicationServers]", StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (inServers && eq > 0)
                {
                    return line.Substring(0, eq).Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Records the time of a launch step (e.g. IFDT: ICA file downloaded, IFET: ICA file handed
        /// to the engine) as milliseconds since the Unix epoch, for the engine's launch telemetry.
        /// </summary>
        public static void SaveTimeStampForTelemetry(string name)
        {
            try
            {
                long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                Registry.SetValue(TelemetryKey, name, now.ToString());
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "Failed to save the launch time stamp {0}", name);
            }
        }

        public static void logIcaError(string error)
        {
            Tracer.Launch.Error(error);
            Tracer.Launch.AOLogUserActivityError($"{Config.SupportabilityPrefix}{Config.SupportabilityLaunch} {error}");
        }

        /// <summary>
        /// Lets the engine's connection process bring its windows to the front.
        /// </summary>
        public static void AllowSetForegroundWindowToWfcrun32()
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName("wfcrun32"))
                {
                    AllowSetForegroundWindow(process.Id);
                }
            }
            catch (Exception e)
            {
                Tracer.Launch.Trace("AllowSetForegroundWindow not done: {0}", e.Message);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int processId);
    }
}
