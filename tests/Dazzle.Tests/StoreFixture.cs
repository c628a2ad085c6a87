/*
 * Prepares a temporary data folder with one store, teststore, holding a two-entry resources.json
 * plus an ICA file and an icon for Editor, and serves it by running StoreServer.exe under mono on
 * a free loopback port. The constructor only writes files and picks the port and a random store
 * name. StartServer and StopServer start and kill the process, so a test can switch between a live
 * server and its cache. Dispose stops the server, removes the registry keys, cache file and cached
 * icons of each store whose key name starts with StoreName, and deletes the data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace Dazzle.Tests
{
    /// <summary>
    /// A store stand-in (StoreServer.exe) serving a fresh data folder, and the registry and cache
    /// of the stores a test adds, removed when the test ends.
    /// </summary>
    public sealed class StoreFixture : IDisposable
    {
        /// <summary>
        /// Null until StartServer runs, and null again after StopServer.
        /// </summary>
        private Process server;

        public StoreFixture()
        {
            // A GUID in the folder name keeps each fixture's folder apart from other fixtures and
            // from leftovers of earlier runs.
            DataFolder = Path.Combine(Path.GetTempPath(), "dazzle-tests-" + Guid.NewGuid().ToString("N"));
            string store = Path.Combine(DataFolder, "teststore");
            Directory.CreateDirectory(Path.Combine(store, "ica"));
            // After C# and JSON unescaping, Editor's category reads Tools\Text, with a single
            // backslash.
            File.WriteAllText(Path.Combine(store, "resources.json"),
                "{ \"resources\": [ { \"id\": \"Editor\", \"name\": \"Editor\", \"type\": \"Application\", \"category\": \"Tools\\\\Text\" }," +
                " { \"id\": \"Desk\", \"name\": \"Full Desktop\", \"type\": \"Desktop\" } ] }");
            File.WriteAllText(Path.Combine(store, "ica", "Editor.ica"), "[WFClient]\r\nVersion=2\r\n[Editor]\r\nInitialProgram=#Editor\r\n");
            Directory.CreateDirectory(Path.Combine(store, "icons"));
            File.WriteAllBytes(Path.Combine(store, "icons", "Editor.png"), EditorIcon);
            Port = Loopback.FreePort();
            // Eight hex digits of a GUID, for example Test3f2a9c1b; Dispose finds this fixture's
            // registry keys by this prefix.
            StoreName = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// The bytes the store serves as the Editor's icon (not decoded by anyone).
        /// </summary>
        public static readonly byte[] EditorIcon = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };

        public string DataFolder { get; }

        public int Port { get; }

        public string StoreName { get; }

        public string StoreUrl => "http://127.0.0.1:" + Port + "/stores/teststore/";

        public string ResourcesFile => Path.Combine(DataFolder, "teststore", "resources.json");

        public void StartServer()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StoreServer.exe");
            // Paths are quoted so a data folder with spaces stays one argument. The same port and
            // folder are passed on every start, so a restarted server answers at the same URL with
            // the same data.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + Port + " --data \"" + DataFolder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Loopback.WaitForPort(Port, "Store server");
        }

        /// <summary>
        /// Does nothing when no server was started or it has already exited; WaitForExit makes the
        /// method return only after the process has ended.
        /// </summary>
        public void StopServer()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }

            server = null;
        }


        public void Dispose()
        {
            StopServer();
            // Only keys whose name starts with this fixture's StoreName, compared
            // case-insensitively, are removed, so the user's other stores stay in place.
            using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(ResourceProvider.StoreProviderFactory.SitesKey, true))
            {
                // sites is null when the key does not exist, and the empty array then skips the
                // loop.
                foreach (string name in sites?.GetSubKeyNames() ?? new string[0])
                {
                    if (name.StartsWith(StoreName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The site key's serviceRecordId names a second key tree and is the source
                        // of the cached icon files' prefix; when it is absent, that tree is left
                        // alone.
                        string srid = (string)sites.OpenSubKey(name)?.GetValue("serviceRecordId");
                        if (srid != null)
                        {
                            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Receiver\SR\Store\" + srid, false);
                        }

                        sites.DeleteSubKeyTree(name, false);
                        // The store's cache file is named after its site key plus _Cache.xml.
                        File.Delete(Path.Combine(Config.CacheDirectory, name + "_Cache.xml"));
                        foreach (string icon in Directory.Exists(Config.ImageCacheDir) ? Directory.GetFiles(Config.ImageCacheDir, ResourceProvider.ImageFileCache.GetKey(srid) + "_*") : new string[0])
                        {
                            File.Delete(icon);
                        }
                    }
                }
            }

            // Deleted last and recursively, after the server that read from it has been stopped.
            Directory.Delete(DataFolder, true);
        }
    }
}
