using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccountConfig.Tests
{
    /// <summary>The store server and configuration service stand-ins, started as programs on free ports.</summary>
    public sealed class StandIns : IDisposable
    {
        private readonly Process store;
        private readonly Process config;

        public StandIns()
        {
            StorePort = Loopback.FreePort();
            ConfigPort = Loopback.FreePort();
            store = Start("StoreServer", StorePort);
            config = Start("ConfigService", ConfigPort);
        }

        public int StorePort { get; }
        public int ConfigPort { get; }
        public string StoreUrl => "http://127.0.0.1:" + StorePort + "/stores/demo/";
        public string ConfigUrl => "http://127.0.0.1:" + ConfigPort + "/";

        private static Process Start(string name, int port)
        {
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs", name, "bin/Debug", name + ".exe"));
            var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            });
            Loopback.WaitForPort(port, name);
            return process;
        }


        public void Dispose()
        {
            foreach (var process in new[] { store, config })
            {
                try
                {
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}
