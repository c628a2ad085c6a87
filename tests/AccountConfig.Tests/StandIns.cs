using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccountConfig.Tests
{
    /// <summary>
    /// The store server and configuration service stand-ins, started as programs on free ports, and
    /// the receiver (on its named pipe); the configuration service's CA is trusted (the user's root store, as the README's setup does) while
    /// they run.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        private readonly Process store;
        private readonly Process config;
        private readonly Process receiver;
        private readonly X509Certificate2 signingCA = new X509Certificate2(SigningCA);
        private readonly bool trustedHere;

        public StandIns()
        {
            StorePort = Loopback.FreePort();
            ConfigPort = Loopback.FreePort();
            store = Start("StoreServer", StorePort);
            config = Start("ConfigService", ConfigPort);
            receiver = Start("Receiver", 0);
            using (var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                roots.Open(OpenFlags.ReadWrite);
                trustedHere = !roots.Certificates.Contains(signingCA);
                roots.Add(signingCA);
            }
        }

        /// <summary>The configuration service's own key and certificate, and its CA's certificate.</summary>
        public static string SigningKey => StubFile("ConfigService", "data/signing.pfx");
        public static string SigningCA => StubFile("ConfigService", "data/signing-ca.cer");

        public int StorePort { get; }
        public int ConfigPort { get; }
        public string StoreUrl => "http://127.0.0.1:" + StorePort + "/stores/demo/";
        public string ConfigUrl => "http://127.0.0.1:" + ConfigPort + "/";

        /// <summary>A file of the stand-in's build output.</summary>
        public static string StubFile(string name, string file)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs", name, "bin/Debug", file));
        }

        private static Process Start(string name, int port)
        {
            string exe = StubFile(name, name + ".exe");
            var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"" + (port > 0 ? " --port " + port : string.Empty))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            });
            if (port > 0)
            {
                Loopback.WaitForPort(port, name);
            }
            return process;
        }


        public void Dispose()
        {
            if (trustedHere)
            {
                using (var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    roots.Open(OpenFlags.ReadWrite);
                    roots.Remove(signingCA);
                }
            }
            foreach (var process in new[] { store, config, receiver })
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
