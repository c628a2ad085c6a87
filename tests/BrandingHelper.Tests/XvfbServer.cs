using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace BrandingHelper.Tests
{
    /// <summary>
    /// An X server (Xvfb) of its own for the tests' Windows Forms programs, on the first free
    /// display number from one derived from this process.
    /// </summary>
    public sealed class XvfbServer : IDisposable
    {
        private readonly Process server;

        public XvfbServer()
        {
            int number = 400 + Process.GetCurrentProcess().Id % 400;
            while (File.Exists("/tmp/.X11-unix/X" + number) || File.Exists("/tmp/.X" + number + "-lock"))
            {
                number++;
            }

            server = Process.Start(new ProcessStartInfo("Xvfb", ":" + number + " -nolisten tcp -screen 0 1024x768x24")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            server.BeginErrorReadLine();
            server.BeginOutputReadLine();
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + number); i++)
            {
                Thread.Sleep(100);
            }
            Display = ":" + number;
        }

        public string Display { get; }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }
            server.Dispose();
        }
    }
}
