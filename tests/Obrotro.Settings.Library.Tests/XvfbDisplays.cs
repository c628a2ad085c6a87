using System;
using System.Collections.Generic;
using System.Diagnostics;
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
            Single = Start("-screen 0 1920x1080x24");
            Mirrored = Start("+xinerama -screen 0 1920x1080x24 -screen 1 1280x1024x24");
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

        private string Start(string screens)
        {
            // -displayfd 1: the server picks a free display and writes its number once it accepts clients.
            var server = Process.Start(new ProcessStartInfo("Xvfb", $"-nolisten tcp -displayfd 1 {screens}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            servers.Add(server);
            server.BeginErrorReadLine();
            var number = server.StandardOutput.ReadLineAsync();
            if (!number.Wait(TimeSpan.FromSeconds(20)) || string.IsNullOrWhiteSpace(number.Result))
            {
                throw new InvalidOperationException("Xvfb did not start: " + screens);
            }

            return ":" + number.Result.Trim();
        }
    }

    [CollectionDefinition("Displays")]
    public class DisplaysCollection : ICollectionFixture<XvfbDisplays>
    {
    }
}
