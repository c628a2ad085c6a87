/*
 * Starts an executable through the shell with the given arguments when its path exists, and writes
 * each outcome (launch, missing file or exception) to the trace log instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Dazzle.Logger;

namespace Lanrora.BaseClassLibrary.Utility
{
    public class LaunchProcess
    {
        public void LaunchProcessWithArgs(string ProcessAbsolutePath, string CmdLineArgs)
        {
            try
            {
                if (File.Exists(ProcessAbsolutePath))
                {
                    Process objProcess = new Process();
                    objProcess.StartInfo.FileName = ProcessAbsolutePath;
                    objProcess.StartInfo.Arguments = CmdLineArgs;
                    // The operating system shell resolves and starts the file.
                    objProcess.StartInfo.UseShellExecute = true;
                    Tracer.BaseClassLibrary.Trace("Starting process with cmdLineArgs: " + CmdLineArgs + ".");
                    // Start returns without waiting for the process to exit, so the caller gets no
                    // exit code or output.
                    objProcess.Start();
                }
                else
                {
                    Tracer.BaseClassLibrary.Trace("Process file path does not exist: " + ProcessAbsolutePath + ".");
                }
            }
            catch (Exception ex)
            {
                Tracer.BaseClassLibrary.Trace("Exception occurred while Launching process from " + ProcessAbsolutePath + ".", ex);
            }
        }
    }
}
