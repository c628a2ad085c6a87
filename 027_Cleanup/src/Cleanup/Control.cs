/*
 * Resets or uninstalls per-user state by running a fixed sequence of named cleanup steps, each of
 * which can be suppressed from the command line or the registry. Cleanup first raises a
 * ResetOrUninstall event. When session recording applies to the current account, it waits up to
 * five seconds for a token-cleared response over IPC and then continues whatever the outcome. It
 * then kills processes, runs the cleanup actions through RunBlock, clears virtual channel lockdown
 * values when elevated, and records any -once id. It finishes by restarting or by waiting for
 * WebView2 processes. RunBlock logs a failed step and returns false, so later steps still run.
 */
using Dazzle;
using Dazzle.Logger;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;

namespace Cleanup
{
    public static class Control
    {
        /// <summary>
        /// Read under both HKLM and HKCU by ClearLocalAppRegistrySettings.
        /// </summary>
        public const string ControlPath = @"SOFTWARE\Obrotro\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Control";

        /// <summary>
        /// incPerMachine reaches only ResetICAConfig. restart triggers RestartSSP at the end and
        /// makes the forced kill wait. waitForProcessesToExit also makes the forced kill wait, and
        /// at the end it waits for WebView2 only when restart is false.
        /// </summary>
        public static void Cleanup(bool incPerMachine, bool restart, bool waitForProcessesToExit = false)
        {
            Shared.EventManager.SendEvent("ResetOrUninstall", null, new Shared.ResetOrUninstallEventArgs(DateTime.Now));

            // Check if SRA to CWA IPC is enabled and session recording is enabled for the user. If yes, then wait for the token cleared response from SRA.
            bool isResponseReceiveSucess = false;
            // True only when the current account maps to a site with a recording setting and the
            // IPC config flag is on.
            if (IsSessionRecordingEnabled())
            {
                Tracer.Controller.Trace("Initiating pipe and wait event in case of Uninstall/reset since SRA is enabled for on prem account", Array.Empty<object>());
                AccountConfig.SessionRecording.SessionRecordingIpc isessionRecordingIpc = AccountConfig.SessionRecording.SessionRecordingIpc.GetInstance();
                isessionRecordingIpc.InitConnectionWithSraOverPipe();
                // Timeout is 5000 ms. No response leaves the flag false, which is only traced
                // before cleanup goes ahead.
                isResponseReceiveSucess = isessionRecordingIpc.WaitForTokenClearedResponse(5000);
            }
            if(!isResponseReceiveSucess)
            {
                Tracer.Controller.Trace("Token cleared response not received from SRA,going ahead with clearing of tokens/logoff", Array.Empty<object>());
            }

            FileUtils.NoteDirectoryToLeave("%LOCALAPPDATA%\\Obrotro\\AuthManager\\Program Files");
            FileUtils.NoteDirectoryToLeave("%LOCALAPPDATA%\\Obrotro\\Obrotro Receiver");
            FileUtils.NoteDirectoryToLeave("%LOCALAPPDATA%\\Obrotro\\ICA Client");
            FileUtils.NoteDirectoryToLeave("%LOCALAPPDATA%\\Obrotro\\Receiver");
            FileUtils.NoteDirectoryToLeave("%LOCALAPPDATA%\\Obrotro\\SelfService\\Program Files");
            FileUtils.NoteDirectoryToLeave("%LOCALAPPDATA%\\Program Files\\Obrotro\\Receiver");

            // The forced kill runs only if the graceful block was not suppressed and did not
            // throw.
            if (RunBlock("process", "KillProcesses_GraceFul", Actions.KillProcesses_GraceFul))
                RunBlock("process_dirty", "KillProcesses_Force", () => Actions.KillProcesses_Force(waitForProcessesToExit || restart));
            // The key pair is removed only when connection leasing is enabled in Config.
            if (Config.ConnectionLeasingEnabled)
                RunBlock("Connection Leasing", "Clean Cryptography KeyPair", SSPActions.DeleteCKeyPair);
            // The first argument of each RunBlock call is the id that -run, -norun and the
            // CleanupDisable registry value refer to.
            RunBlock("defaultfta", "SSPActions.CleanDefaultFTA", SSPActions.CleanDefaultFTA);
            RunBlock("apps", "SSPActions.RemoveSSPApps_Clean", SSPActions.RemoveSSPApps_Clean);
            RunBlock("legacy", "RemoveLegacyFiles", SSPActions.RemoveLegacyFiles);
            RunBlock("apps_dirty", "RemoveSSPApps_Dirty", SSPActions.RemoveSSPApps_Dirty);
            RunBlock("fta_dirty", "RemoveFTA_Dirty", SSPActions.RemoveFTA_Dirty);
            RunBlock("cache", "RemoveCachedData", SSPActions.RemoveCachedData);
            RunBlock("sspconfig", "Clean SSP UserConfig", SSPActions.CleanUserConfig);
            RunBlock("config", "Clean Receiver UserConfig", ReceiverCoreActions.CleanUserConfig);
            RunBlock("storage", "Clean Receiver ConfigManagerUserStorage", ReceiverCoreActions.CleanConfigManagerUserStorageAndLastUpdatedTimeForGacs);
            RunBlock("icaconfig", "ResetICAConfig", () => ICAActions.ResetICAConfig(incPerMachine));
            RunBlock("authman", "AuthMan.CleanFolders", AuthManActions.CleanFolders);
            RunBlock("shell", "UpdateShell", SSPActions.UpdateShell);
            RunBlock("telemetry", "DeleteTelemetryRegistry", Actions.DeleteTelemetryRegistry);

            // Clear the virtual channel lockdown Control key values.
            if (IsRunningAsAdmin)
                RunBlock("vclockdown", "ClearLocalAppRegistrySettings", ClearLocalAppRegistrySettings);

            // The argument after -once is stored in HKCU as ReceiverCleanUpId. If -once is the
            // last argument, the indexing throws and the catch logs it.
            try
            {
                var args = Environment.GetCommandLineArgs();
                int pos = Array.IndexOf(args, "-once");
                if (pos != -1)
                {
                    //transient apps will change args with each group policy so need to record the clean up id.
                    string value =
                        Environment.GetCommandLineArgs()[pos + 1];
                    using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro"))
                    {
                        if (key != null)
                        {
                            Tracer.CleanUp.Trace("Record cleanup id as '{0}'", value);
                            key.SetValue("ReceiverCleanUpId", value, RegistryValueKind.String);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Setting -once value");
            }

            // A restart takes precedence, so no wait for WebView2 happens when restart is true.
            if (restart)
            {
                Actions.RestartSSP();
            }
            else if(waitForProcessesToExit)
            {
                Actions.WaitForMsEdgeWebView2ProcessesToExit();
            }

        }

        /// <summary>
        /// Decides from the command line and the registry whether to run the step, then runs it.
        /// Ids match arguments exactly and case-sensitively. With args "-run apps -norun config",
        /// apps runs, config is suppressed, and unlisted ids are suppressed. With only -run, an id
        /// must appear after it. With only -norun, ids after it are suppressed and unlisted ones
        /// run. Returns true only when the action ran without throwing.
        /// </summary>
        public static bool RunBlock(string id, string name, Action action)
        {
            using (Tracer.CleanUp.Block("Call {0} ({1})", name, id))
            {
                try
                {
                    var args = Environment.GetCommandLineArgs();
                    int posRun = Array.IndexOf(args, "-run");
                    int posnoRun = Array.IndexOf(args, "-norun");
                    int pos = Array.IndexOf(args, id);
                    //-run app -norun config   # run only app
                    if (posRun > -1 && posnoRun > -1)
                    {
                        //'id' is not listed, or not before '-norun'
                        if (pos == -1 || (pos > posnoRun && (posRun < posnoRun || pos < posRun)))
                        {
                            Tracer.CleanUp.Trace("{0} Suppressed by CLI option -run", id);
                            return false;
                        }
                    }
                    else
                    {
                        if (posRun > -1)
                            if (pos < posRun)
                            {
                                Tracer.CleanUp.Trace("{0} Suppressed by CLI option -run", id);
                                return false;
                            }
                        if (posnoRun > -1)
                            if (pos > posnoRun)
                            {
                                Tracer.CleanUp.Trace("{0} Suppressed by CLI option -norun", id);
                                return false;
                            }
                    }
                    // CleanupDisable in HKLM holds space-separated ids. Padding with spaces makes
                    // matches whole-word: "apps cache" disables apps but not apps_dirty.
                    var cleanupDisable = (" " + RegUtils.GetValue(true, @"software\obrotro\dazzle", "CleanupDisable", "") + " ");
                    if (cleanupDisable.Contains(" " + id + " "))
                    {
                        Tracer.CleanUp.Trace("Suppressed by CleanupDisable registry key");
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Errors while parsing arguments or reading the registry propagate to the
                    // caller instead of being reported as a step failure.
                    throw;
                }

                try
                {
                    // An exception from the action is logged under the step name and turned into
                    // false.
                    action();
                    return true;
                }
                catch (Exception ex)
                {
                    Tracer.CleanUp.Error(ex, "Error in " + name);
                    return false;
                }
            }
        }

        /// <summary>
        /// True if HKLM holds any of the four listed product keys.
        /// </summary>
        public static bool HasPerMachineInstallOrSettings()
        {
            if (RegUtils.HasRegKey(true, @"Software\Obrotro\Dazzle"))
                return true;
            if (RegUtils.HasRegKey(true, @"Software\Obrotro\Receiever"))
                return true;
            if (RegUtils.HasRegKey(true, @"Software\Obrotro\AuthManager"))
                return true;
            if (RegUtils.HasRegKey(true, @"Software\Obrotro\ICA Client"))
                return true;
            //no plugins
            return false;
        }

        /// <summary>
        /// Checks the current token for the Administrators role. Under UAC, a non-elevated process
        /// gets false.
        /// </summary>
        public static bool IsRunningAsAdmin
        {
            get
            {
                var wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return wp.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Relaunches the entry assembly with the runas verb and blocks until it exits. It returns
        /// false only if starting fails, for example when the elevation prompt is declined. The
        /// child's exit code is not examined.
        /// </summary>
        public static bool SwitchToElevated(string args)
        {
            var psi = new ProcessStartInfo(
                 Assembly.GetEntryAssembly().Location,
                 args);
            psi.Verb = "runas";
            var proc = new Process {EnableRaisingEvents = true, StartInfo = psi};
            try
            {
                proc.Start();
            }
            catch (Exception)
            {
                return false;
            }
            proc.WaitForExit();
            return true;
        }

        /// <summary>
        /// Sets every value under ControlPath to "*", in HKLM and then in HKCU, without deleting
        /// any value. A missing key is skipped. The HKLM key is opened writable, which is why
        /// Cleanup calls this only when running as admin.
        /// </summary>
        public static void ClearLocalAppRegistrySettings()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ControlPath, true))
            {
                if (key != null)
                {
                    var names = key.GetValueNames();
                    for (int i = 0; i < names.Length; i++)
                    {
                        key.SetValue(names[i], "*");
                    }
                }
            }

            using (var key = Registry.CurrentUser.OpenSubKey(ControlPath, true))
            {
                if (key != null)
                {
                    var names = key.GetValueNames();
                    for (int i = 0; i < names.Length; i++)
                    {
                        key.SetValue(names[i], "*");
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the Dazzle key is missing or CurrentAccount is not a string.
        /// </summary>
        private static string ReadCurrentAccount()
         {


             const string dazzleKey = @"Software\Obrotro\Dazzle";
             const string currentAccountValue = "CurrentAccount";


             using (RegistryKey rootKey = Registry.CurrentUser.OpenSubKey(dazzleKey))
             {
                 if (rootKey != null)
                 {
                     return rootKey.GetValue(currentAccountValue) as string;
                 }
                 return null;
             }
         }


        /// <summary>
        /// Matches case-insensitively and returns the subkey name with its stored casing. Returns
        /// null when nothing matches or the Sites key is absent.
        /// </summary>
        public static string GetMatchingSite(string currentAccount)
        {

            const string sitesRoot = @"Software\Obrotro\Dazzle\Sites";

            using (RegistryKey siteKey = Registry.CurrentUser.OpenSubKey(sitesRoot))
            {
                if (siteKey != null)
                {
                    string[] subKeyNames = siteKey.GetSubKeyNames();
                    foreach (var subKeyName in subKeyNames)
                    {
                        if (subKeyName.Equals(currentAccount, StringComparison.OrdinalIgnoreCase))
                        {
                            return subKeyName;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Enabled when SessionRecordingPolicy is a non-empty string, or when the cloud endpoints
        /// value is present and the cloud store flag is on.
        /// </summary>
        private static bool CheckSessionRecordingEnabled(string matchingSite)
        {
           

            string siteRoot = @"Software\Obrotro\Dazzle\Sites\" + matchingSite;

            using (RegistryKey siteKey = Registry.CurrentUser.OpenSubKey(siteRoot))
            {
                if (siteKey != null)
                {
                    string srPolicyValue = siteKey.GetValue("SessionRecordingPolicy") as string;
                    string sraEndpointsKnownValue = siteKey.GetValue("sessionRecordingCloudEndpointsService") as string;

                    return !string.IsNullOrEmpty(srPolicyValue) ||
                           (!string.IsNullOrEmpty(sraEndpointsKnownValue)&& Dazzle.Config.IsCwaToSraCloudStoreEnabled);
                }
                return false;
            }
        }



        /// <summary>
        /// Both registry lookups run before the IPC flag is checked. A missing account or site
        /// returns false early.
        /// </summary>
        private static bool IsSessionRecordingEnabled()
        {
           

            string currentAccount = ReadCurrentAccount();
            if (currentAccount==null)
            {
                return false;
            }

            string matchingSite = GetMatchingSite(currentAccount);
            if (matchingSite==null)
            {
                return false;
            }


            return Dazzle.Config.IsCwaToSraIpcEnabled && CheckSessionRecordingEnabled(matchingSite);
        }



        /// <summary>
        /// The same two-step kill as Cleanup, without waiting for processes to exit. RunBlock
        /// suppression still applies, and errors it rethrows are logged here.
        /// </summary>
        internal static void KillCWAProcesses()
        {

            Tracer.CleanUp.Trace("KillCWAProcesses entry");
            try
            {
                if (RunBlock("process", "KillProcesses_GraceFul", Actions.KillProcesses_GraceFul))
                    RunBlock("process_dirty", "KillProcesses_Force", () => Actions.KillProcesses_Force(false));

            }
            catch(Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Error killing CWA processes");
            }
        }

        
    }
}
