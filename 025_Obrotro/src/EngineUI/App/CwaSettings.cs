using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Settings.Library;
using Microsoft.UI.Dispatching;
using Windows.Win32;
using Windows.Win32.Foundation;
using WinRT.Interop;
using WinUIEx;

namespace Obrotro.EngineUI.App
{
    #region CwaSettings

    // The Preferences dialog (CWASettings.exe) runs as a standalone process.
    // Since only one instance can exist at any time, this class tracks the
    // current process instance and ensures that it is dismissed instead of
    // allowing multiple dialogs to be shown.
    //
    // The overlay and toolbar are hidden while the dialog is active and
    // restored when it exits.
    internal static class CwaSettings
    {
        private static readonly object s_lock = new();
        private static Process? s_process;

        public static void LaunchPreferencesDialog()
        {
            LaunchPreferencesDialog(category: null);
        }

        public static void LaunchPreferencesDialogForDevices()
        {
            LaunchPreferencesDialog(category: "Devices");
        }

        /// <summary>
        /// Launches the CWASettings dialog as a separate process. A non-null <paramref name="category"/>
        /// is forwarded to CWASettings as <c>-c=&lt;category&gt;</c> so the dialog can
        /// open directly on that page (e.g. "Devices" for recording audio device selection).
        /// </summary>
        private static void LaunchPreferencesDialog(string? category)
        {
            var p = App.Parameters;
            var win = App.SessionModel?.AppWindow;

            if (p == null || win == null)
            {
                TraceError("Cannot launch Preferences dialog: parameters={0}, window={1}", p != null, win != null);
                return;
            }

            // Get the main window handle of this process as the owner window for the settings dialog.
            // The handle is passed to CWASettings.exe using the -ph parameter.

            var windowHandle = (HWND)WinUIEx.WindowExtensions.GetWindowHandle(win);

            if (windowHandle.IsNull)
            {
                TraceError("Cannot launch Preferences dialog: owner window handle is null.");
                return;
            }

            // Construct the pathname for the settings executable

            var exeFile = FileName;

            if (!File.Exists(exeFile))
            {
                MultiTraceError("Preferences dialog executable not found: {0}", exeFile);
                return;
            }

            // Compose the command-line parameters to pass to the Preferences dialog.
            // Mostly mirroring the CWASettings.exe command-line parameters that were documented in [CWAX-1775]

            var commandLine = $"-e=insession -sid={p.SessionId} -st={p.SessionType} -ph={windowHandle}";

            // Base64 of the UTF-8 bytes lets names holding spaces, quotes or non-ASCII text pass
            // as a single token; "Lab" becomes "TGFi".
            if (!string.IsNullOrEmpty(p.ConnectionName))
                commandLine += $" -sn={Convert.ToBase64String(Encoding.UTF8.GetBytes(p.ConnectionName))}";

            if (!string.IsNullOrEmpty(category))
                commandLine += $" -c={category}";

            // Create a new process instance

            var process = new Process
            {
                StartInfo = new ProcessStartInfo(exeFile, commandLine),
                EnableRaisingEvents = true
            };

            // This event handler will be called when the preferences dialog exits.

            process.Exited += (_, _) => OnProcessExited(process, win);

            // The new process is built outside the lock and discarded here when a dialog is
            // already open, so at most one dialog is ever tracked and a second request leaves the
            // first on screen.
            lock (s_lock)
            {
                if (s_process != null)
                {
                    TraceInformation("Preferences dialog already open (pid {0}); ignoring launch request.", s_process.Id);
                    process.Dispose();
                    return;
                }

                // The overlay and toolbar are locked before Start so the user cannot act on the
                // session window in the gap before the dialog appears; the catch block undoes both
                // if the launch fails.
                win.ShowOverlay();
                win.DisableToolbar();

                try
                {
                    TraceInformation("Executing process: {0} {1}", exeFile, commandLine);

                    if (!process.Start())
                        throw new InvalidOperationException("Process.Start returned false.");

                    // Recorded only after a successful Start, so a failed launch leaves s_process
                    // null and the next request can try again.
                    s_process = process;

                    TraceInformation("Preferences dialog started (pid {0}).", process.Id);

                    // Grants the child the right to take the foreground from this process; a
                    // failure only means the dialog may open behind the session window, so it is
                    // traced rather than treated as an error.
                    if (!PInvoke.AllowSetForegroundWindow((uint)process.Id))
                        TraceWarning("AllowSetForegroundWindow failed for pid {0}: error={1}", process.Id, Marshal.GetLastWin32Error());
                }
                catch (Exception ex)
                {
                    MultiTraceError("Error launching process: {0} {1} --> {2}", exeFile, commandLine, ex.Message);

                    // An explicitly disposed Process should never raise Exited.

                    process.Dispose();
                    win.HideOverlay();
                    win.EnableToolbar();
                }
            }
        }

        /// <summary>
        /// Event handler that will be called if and when the launch process exits.
        /// </summary>
        private static void OnProcessExited(Process process, MockWindow win)
        {
            lock (s_lock)
            {
                // Exited can still arrive after the tracked process has been replaced or cleared,
                // and only the tracked one may reset state and dispose it.
                if (!ReferenceEquals(s_process, process))
                    return; // This callback is from a previous process; ignore it

                // Stays -1 when the exit code cannot be read, which keeps the trace line below
                // valid.
                int exitCode = -1;

                try
                {
                    exitCode = process.ExitCode;
                }
                catch (InvalidOperationException) { /* exit code unavailable */ }

                TraceInformation("Preferences dialog (pid {0}) exited with code {1}.", process.Id, exitCode);

                // Cleared inside the lock so a launch racing with this exit sees either the old
                // process or none, never a disposed one.
                s_process = null;
                process.Dispose();
            }

            // Restore the UI. The event-handler executes on the process thread; we need to run on the window's UI thread.
            // Pass 'win' explicitly so we restore the correct window even if App.SessionModel is set to null.

            bool eventQueued = win.DispatcherQueue?.TryEnqueue(() =>
            {
                // Verify we're still executing within the context of the current window.
                // If the owner window was closed while the dialog was open then just return.

                if (!ReferenceEquals(App.SessionModel?.AppWindow, win))
                {
                    TraceInformation("Owner window was closed; skipping overlay and toolbar restore.");
                    return;
                }

                win.HideOverlay();
                win.EnableToolbar();
            }) ?? false;

            // Also reached when the window has no dispatcher queue, because the null result falls
            // back to false.
            if (!eventQueued)
                TraceError("Failed to queue overlay and toolbar restore.");
        }

        /// <summary>
        /// Terminates the currently tracked Preferences dialog process, if one is running.
        /// </summary>
        public static void ClosePreferencesDialog()
        {
            lock (s_lock)
            {
                if (s_process == null)
                    return;

                // Read once, because later trace calls still need the id if Handle or
                // TerminateProcess throws.
                int pid = s_process.Id;

                TraceInformation("Closing Preferences dialog (pid {0}).", pid);

                try
                {
                    // Termination is asynchronous, and the tracked process is cleared and the UI
                    // restored later by OnProcessExited, not here.
                    if (!s_process.HasExited && !PInvoke.TerminateProcess((HANDLE)s_process.Handle, 0))
                        TraceError("Failed to terminate Preferences dialog (pid {0}): error={1}", pid, Marshal.GetLastWin32Error());
                }
                catch (Exception ex)
                {
                    TraceError("Failed to terminate Preferences dialog (pid {0}): {1}", pid, ex.Message);
                }
            }
        }

        /// <summary>
        /// The pathname of the CWASettings executable
        /// </summary>
        static string FileName
        {
            get
            {
                var fileName = @"Receiver\CWASettings.exe";

                var rootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;

                // Drops the last path segment, so the executable is looked up in a Receiver folder
                // beside this module's folder: C:\A\App gives C:\A\Receiver\CWASettings.exe. An
                // empty directory leaves a path relative to the working directory.
                rootPath = string.IsNullOrEmpty(rootPath)
                    ? string.Empty
                    // Get the parent directory of the current module directory
                    : rootPath.Substring(0, rootPath.LastIndexOf('\\'));

                fileName = Path.Join(rootPath, fileName);

                return fileName;
            }
        }
    }
    #endregion CwaSettings
}
