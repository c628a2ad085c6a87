/*
 * Resets per-user client settings by deleting two registry subtrees. For a per-machine reset it
 * also runs the configuration tool with an import-and-replace command inside a named control
 * block, and GetIcaConfPath probes a fixed list of install locations for that tool.
 */
using System;
using Dazzle;
using Microsoft.Win32;
using System.IO;
using Dazzle.Install;
using Dazzle.Logger;
using System.Diagnostics;

namespace Cleanup
{
	public static class ICAActions
	{
        public static void ResetICAConfig(bool perMachine)
        {
            using (RegistryKey st = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro", true))
            {
                RegUtils.DeleteSubKeyTree(st, @"ICA Client", false);
                RegUtils.DeleteSubKeyTree(st, @"Program Neighborhood Agent", false);
            }

            if (perMachine)
            {
                Control.RunBlock("icaconf", "IcaConf to reset configuration", () =>
                    {
                        string icaConf = GetIcaConfPath();

                        // GetIcaConfPath can return a path that does not exist, so the tool only
                        // runs when the file is really there; otherwise the block ends silently.
                        if (!File.Exists(icaConf))
                        {
                            return;
                        }

                        ProcessStartInfo psi = new ProcessStartInfo(icaConf, "import --replace -f -all Configuration");
                        psi.CreateNoWindow = true;
                        psi.RedirectStandardError = psi.RedirectStandardOutput = true;
                        psi.UseShellExecute = false;
                        Process proc = Process.Start(psi);
                        // Both redirected streams are drained asynchronously so the child cannot
                        // stall on a full pipe while WaitForExit blocks. No handlers are attached,
                        // so the output is discarded, and the exit code is not checked.
                        proc.BeginOutputReadLine();
                        proc.BeginErrorReadLine();
                        proc.WaitForExit();
                    });
            }
        }

        /// <summary>
        /// Returns the first candidate that exists, in this order: the Program Files folder, the
        /// same path with Program Files (x86) substituted, two fixed drive-C paths, then
        /// local-app-data locations. The final candidate is returned without an existence check.
        /// </summary>
        private static string GetIcaConfPath()
        {
            string icaConf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Obrotro\ICA Client\IcaConf.exe");

            if (File.Exists(icaConf))
            {
                return icaConf;
            }

            // Example: C:\Program Files\...\IcaConf.exe becomes C:\Program Files
            // (x86)\...\IcaConf.exe.
            icaConf = icaConf.Replace("Program Files", "Program Files (x86)");

            if (File.Exists(icaConf))
            {
                return icaConf;
            }

            icaConf = @"C:\program files (x86)\obrotro\ica client\icaconf.exe";

            if (File.Exists(icaConf))
            {
                return icaConf;
            }

            icaConf = @"C:\program files\obrotro\ica client\icaconf.exe";

            if (File.Exists(icaConf))
            {
                return icaConf;
            }

            icaConf = Utils.ExpandEnvironmentVariables(@"C:\%localappdata%\Obrotro\ICA Client\icaconf.exe");

            if (File.Exists(icaConf))
            {
                return icaConf;
            }

            icaConf = Utils.ExpandEnvironmentVariables(@"C:\%localappdata%\Obrotro\Program Files\ICA Client\icaconf.exe");

            if (File.Exists(icaConf))
            {
                return icaConf;
            }

            icaConf = Utils.ExpandEnvironmentVariables(@"C:\%localappdata%\Obrotro\Program Files (x86)\ICA Client\icaconf.exe");

            if (File.Exists(icaConf))
            {
                return icaConf;
            }

            icaConf = Utils.ExpandEnvironmentVariables(@"C:\%localappdata%\Program Files\Obrotro\Receiver\icaconf.exe");

            if (File.Exists(icaConf))
            {
                return icaConf;
            }

            icaConf = Utils.ExpandEnvironmentVariables(@"C:\%localappdata%\Program Files (x86)\Obrotro\Receiver\icaconf.exe");
            return icaConf;
        }
	}
}
