using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.Launcher.Tests
{
    /// <summary>
    /// A store stand-in (StoreServer.exe) with two ICA files (Editor, Desk) and one resource it
    /// lists without an ICA file (Gone), the program's state with that store added, and a fresh
    /// session-manager state folder (CCM_STATE_DIR) shared with the session engine stand-in.
    /// Registry keys and folders are removed when the test ends.
    /// </summary>
    public sealed class LaunchFixture : IDisposable
    {
        private const string DazzleKey = @"Software\Obrotro\Dazzle";
        private readonly Process server;

        public LaunchFixture(bool startServer = true)
        {
            Root = Path.Combine(Path.GetTempPath(), "dazzle-launch-" + Guid.NewGuid().ToString("N"));
            string store = StoreFolder = Path.Combine(Root, "data", "launchstore");
            Directory.CreateDirectory(Path.Combine(store, "ica"));
            File.WriteAllText(Path.Combine(store, "resources.json"),
                "{ \"resources\": [ { \"id\": \"Editor\", \"name\": \"Editor\", \"type\": \"Application\" }," +
                " { \"id\": \"Desk\", \"name\": \"Desk\", \"type\": \"Desktop\" }," +
                " { \"id\": \"Gone\", \"name\": \"Gone\", \"type\": \"Application\" }," +
                " { \"id\": \"Docs\", \"name\": \"Docs\", \"type\": \"Url\", \"url\": \"http://127.0.0.1/docs/start.html\" } ] }");
            EditorIca = "[WFClient]\r\nVersion=2\r\n\r\n[ApplicationServers]\r\nEditor=\r\n\r\n[Editor]\r\nAddress=127.0.0.1:1494\r\nInitialProgram=#Editor\r\nTitle=Editor\r\n";
            File.WriteAllText(Path.Combine(store, "ica", "Editor.ica"), EditorIca);
            File.WriteAllText(Path.Combine(store, "ica", "Desk.ica"), "[ApplicationServers]\r\nDesk=\r\n\r\n[Desk]\r\nInitialProgram=#Desk\r\n");

            CcmStateDir = Path.Combine(Root, "ccm");
            Environment.SetEnvironmentVariable("CCM_STATE_DIR", CcmStateDir);
            IcaFolder = Path.Combine(Root, "ica-out");

            int port = Loopback.FreePort();
            if (startServer)
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoreServer.exe");
                server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port + " --data \"" + Path.Combine(Root, "data") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });
                Loopback.WaitForPort(port, "Store server");
            }

            State = new GlobalState(new PassthroughClientHelper());
            StoreName = "Launch" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Store = Program.AddStore(State, StoreName, "http://127.0.0.1:" + port + "/stores/launchstore/");
        }

        public string Root { get; }

        /// <summary>
        /// The store stand-in's data folder of this store (resources.json, ica/, sessions.json...).
        /// </summary>
        public string StoreFolder { get; }
        public string CcmStateDir { get; }
        public string IcaFolder { get; }
        public string EditorIca { get; }
        public string StoreName { get; }
        public GlobalState State { get; }
        public IProvider Store { get; }

        /// <summary>
        /// The ICA files the session engine stand-in was handed, by session id.
        /// </summary>
        public string[] ReceivedIcaFiles()
        {
            string received = Path.Combine(CcmStateDir, "received");
            return Directory.Exists(received) ? Directory.GetFiles(received, "*.ica").Select(File.ReadAllText).ToArray() : new string[0];
        }

        /// <summary>
        /// Sets a value of HKCU\Software\Obrotro\Dazzle for this test.
        /// </summary>
        public void SetConfig(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DazzleKey))
            {
                key.SetValue(name, value);
            }
            configNames.Add(name);
        }

        private readonly System.Collections.Generic.List<string> configNames = new System.Collections.Generic.List<string>();

        /// <summary>
        /// The store's server goes down.
        /// </summary>
        public void StopServer()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }
        }



        public void Dispose()
        {
            StopServer();
            State.Dispose();
            using (RegistryKey dazzle = Registry.CurrentUser.OpenSubKey(DazzleKey, true))
            {
                foreach (string name in configNames)
                {
                    dazzle?.DeleteValue(name, false);
                }
            }
            using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(ResourceProvider.StoreProviderFactory.SitesKey, true))
            {
                foreach (string name in sites?.GetSubKeyNames() ?? new string[0])
                {
                    if (name.StartsWith(StoreName, StringComparison.OrdinalIgnoreCase))
                    {
                        string srid = (string)sites.OpenSubKey(name)?.GetValue("serviceRecordId");
                        if (srid != null)
                        {
                            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Receiver\SR\Store\" + srid, false);
                        }
                        sites.DeleteSubKeyTree(name, false);
                        File.Delete(Path.Combine(Config.CacheDirectory, name + "_Cache.xml"));
                    }
                }
            }
            // A session engine started by the test may still be writing its session: a few more tries, then the temporary folder is left.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                try
                {
                    Directory.Delete(Root, true);
                    break;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(250);
                }
            }
        }
    }
}
