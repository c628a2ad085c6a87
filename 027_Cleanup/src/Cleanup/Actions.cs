using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Dazzle;
using Dazzle.Logger;
using Microsoft.Win32;

namespace Cleanup
{
    /// <summary>
    /// Cleanup steps on the program's processes and its telemetry values.
    /// </summary>
    public static class Actions
    {
        /// <summary>
        /// The program's processes (by process name) that must not run while their files and
        /// settings are removed.
        /// </summary>
        public static readonly string[] ProcessNames = { "SelfService", "SelfServicePlugin", "Receiver", "CWASettings", "DiagnosticTool", "pnagent", "wfcrun32" };

        /// <summary>The embedded browser's processes.</summary>
        public const string MsEdgeWebView2ProcessName = "msedgewebview2";

        /// <summary>The per-store values that the telemetry launches write (see TelemetryLaunch).</summary>
        public static readonly string[] TelemetryValueNames = { "LastSuccessfulTelemetryLaunchTime", "LastFailedTelemetryLaunchTime", "LastTelemetryLaunchTriggeredTime" };

        private const int GracefulExitWaitMs = 5000;
        private const int WebView2ExitWaitMs = 10000;

        /// <summary>
        /// Asks each of the program's other processes in this session to close its main window, and
        /// waits a while for it to exit.
        /// </summary>
        public static void KillProcesses_GraceFul()
        {
            foreach (Process process in OtherProgramProcesses())
            {
                using (process)
                {
                    Tracer.CleanUp.Trace("Close {0} ({1})", process.ProcessName, process.Id);
                    if (process.CloseMainWindow())
                    {
                        process.WaitForExit(GracefulExitWaitMs);
                    }
                }
            }
        }

        /// <summary>
        /// Kills each of the program's other processes in this session that is still running, and
        /// waits for it to exit when asked.
        /// </summary>
        public static void KillProcesses_Force(bool waitForExit)
        {
            foreach (Process process in OtherProgramProcesses())
            {
                using (process)
                {
                    if (process.HasExited)
                    {
                        continue;
                    }
                    Tracer.CleanUp.Trace("Kill {0} ({1})", process.ProcessName, process.Id);
                    process.Kill();
                    if (waitForExit)
                    {
                        process.WaitForExit();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the telemetry launch values of every store key.
        /// </summary>
        public static void DeleteTelemetryRegistry()
        {
            using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Sites", true))
            {
                if (sites == null)
                {
                    return;
                }
                foreach (string site in sites.GetSubKeyNames())
                {
                    using (RegistryKey key = sites.OpenSubKey(site, true))
                    {
                        foreach (string name in TelemetryValueNames)
                        {
                            key?.DeleteValue(name, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the program again, without arguments.
        /// </summary>
        public static void RestartSSP()
        {
            string exe = Assembly.GetEntryAssembly().Location;
            Tracer.CleanUp.Trace("Restart {0}", exe);
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false });
        }

        /// <summary>
        /// Waits (a bounded time) for the embedded browser's processes of this session to exit, so
        /// that their files are free.
        /// </summary>
        public static void WaitForMsEdgeWebView2ProcessesToExit()
        {
            int sessionId = Process.GetCurrentProcess().SessionId;
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(WebView2ExitWaitMs);
            foreach (Process process in Process.GetProcessesByName(MsEdgeWebView2ProcessName).Where(p => p.SessionId == sessionId))
            {
                using (process)
                {
                    int left = (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds);
                    if (!process.WaitForExit(left))
                    {
                        Tracer.CleanUp.Trace("{0} ({1}) still running", process.ProcessName, process.Id);
                    }
                }
            }
        }

        private static Process[] OtherProgramProcesses()
        {
            Process current = Process.GetCurrentProcess();
            return ProcessNames
                .SelectMany(Process.GetProcessesByName)
                .Where(p => p.Id != current.Id && p.SessionId == current.SessionId)
                .ToArray();
        }
    }
}
