using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Obrotro.Settings.Library.Tests
{
    /// <summary>
    /// Two X servers (Xvfb) whose monitors the tests select by pointing $DISPLAY at one of them:
    /// <see cref="Single"/> has one monitor (0,0,1920,1080); <see cref="Mirrored"/> has two
    /// monitors over each other at the origin (Xinerama), (0,0,1920,1080) and (0,0,1280,1024), as
    /// a cloned projector gives.
    /// </summary>
    public sealed class XvfbDisplays : IDisposable
    {
        private readonly List<Process> servers = new List<Process>();

        public XvfbDisplays()
        {
            int first = 90 + (Process.GetCurrentProcess().Id % 400) * 2;
            Single = Start(first, "-screen 0 1920x1080x24");
            Mirrored = Start(first + 1, "+xinerama -screen 0 1920x1080x24 -screen 1 1280x1024x24");
        }

        public string Single { get; }

        public string Mirrored { get; }

        public void Use(string display)
        {
            Environment.SetEnvironmentVariable("DISPLAY", display);
        }

        public void Dispose()
        {
            foreach (Process server in servers)
            {
                if (!server.HasExited)
                {
                    server.Kill();
                }

                server.Dispose();
            }
        }

        private string Start(int number, string screens)
        {
            var server = Process.Start(new ProcessStartInfo("Xvfb", $":{number} -nolisten tcp {screens}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            server.BeginErrorReadLine();
            server.BeginOutputReadLine();
            servers.Add(server);
            for (int i = 0; i < 100 && !File.Exists($"/tmp/.X11-unix/X{number}"); i++)
            {
                Thread.Sleep(100);
            }

            return $":{number}";
        }
    }

    [CollectionDefinition("Displays")]
    public class DisplaysCollection : ICollectionFixture<XvfbDisplays>
    {
    }
}
