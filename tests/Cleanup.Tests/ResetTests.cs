using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TestSupport;
using Xunit;

namespace Cleanup.Tests
{
    /// <summary>
    /// The program's reset (Dazzle -cleanup) run in a sandboxed home on what a user of the
    /// program leaves behind.
    /// </summary>
    public class ResetTests
    {
        private const string Dazzle = @"Software\Obrotro\Dazzle";
        private const string Site = @"Software\Obrotro\Dazzle\Sites\store1";
        private const string Receiver = @"Software\Obrotro\Receiver";
        private const string IcaClient = @"Software\Obrotro\ICA Client";
        private const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        private static readonly string DazzleExe = Sandbox.BuiltFile("003_DazzleLauncher", "Dazzle.exe");

        /// <summary>
        /// Paths of the files Seed writes. The first test sorts them into those a reset removes and
        /// those it keeps.
        /// </summary>
        private sealed class UserState
        {
            public string Cache, Image, SelfServiceData, SelfServiceProgram, ReceiverData, AuthManData, AuthManProgram, Backup, Stub, RoamingSettings, StubShortcut, OtherShortcut;
        }

        /// <summary>
        /// Seeding again writes the same state over what is there, which ACleanupIdRunsOnce relies
        /// on.
        /// </summary>
        private static UserState Seed(Sandbox box)
        {
            box.SetValue(false, Dazzle, "CurrentAccount", "store1");
            box.SetValue(false, Dazzle, "FirstRunInstallDate", "2026-01-01");
            box.SetValue(false, Site, "LastTelemetryLaunchTriggeredTime", "2026-01-02");
            box.SetValue(false, Dazzle + @"\SecurityKey", "Key", "k");
            box.SetValue(false, Receiver, "EnableX1FTU", 1);
            box.SetValue(false, IcaClient, "Version", "1");
            box.SetValue(false, @"Software\Obrotro\Program Neighborhood Agent", "Version", "1");
            // An Uninstall entry with an ObrotroID belongs to the program. The "Other" entry
            // without one must stay.
            box.SetValue(false, Uninstall + @"\store1.App1", "ObrotroID", "store1.App1");
            box.SetValue(false, Uninstall + @"\Other", "DisplayName", "Other");
            // .dzl points at DazzleDefaultFTA.dzl and carries DazzleFTAChoice, and the reset
            // removes both. .txt is an unrelated association that must keep its value.
            box.SetValue(false, @"Software\Classes\.dzl", "", "DazzleDefaultFTA.dzl");
            box.SetValue(false, @"Software\Classes\.dzl", "DazzleFTAChoice", "1");
            box.CreateKey(false, @"Software\Classes\DazzleDefaultFTA.dzl");
            box.CreateKey(false, @"Software\Classes\Dazzle.App1");
            box.SetValue(false, @"Software\Classes\.txt", "", "txtfile");
            box.SetValue(false, @"Software\Other", "Keep", "1");

            string local = box.LocalAppData, roaming = box.AppData;
            // Under local Obrotro, the Receiver folder and the Program Files folders of
            // SelfService and AuthManager must survive, while their siblings go. The roaming
            // settings sit under lower-case "obrotro/dazzle" and must still be removed.
            var s = new UserState
            {
                Cache = box.WriteFile(Path.Combine(local, "Obrotro", "Dazzle", "Cache", "store1.xml")),
                Image = box.WriteFile(Path.Combine(local, "Obrotro", "Dazzle", "Images", "app1.png")),
                SelfServiceData = box.WriteFile(Path.Combine(local, "Obrotro", "SelfService", "data.xml")),
                SelfServiceProgram = box.WriteFile(Path.Combine(local, "Obrotro", "SelfService", "Program Files", "SelfService.exe")),
                ReceiverData = box.WriteFile(Path.Combine(local, "Obrotro", "Receiver", "receiver.log")),
                AuthManData = box.WriteFile(Path.Combine(local, "Obrotro", "AuthManager", "Data", "tokens.dat")),
                AuthManProgram = box.WriteFile(Path.Combine(local, "Obrotro", "AuthManager", "Program Files", "AuthManSvr.exe")),
                Backup = box.WriteFile(Path.Combine(roaming, "Obrotro", "SelfService", "Backup-1.xml")),
                Stub = box.WriteFile(Path.Combine(roaming, "Obrotro", "SelfService", "App1.exe")),
                RoamingSettings = box.WriteFile(Path.Combine(roaming, "obrotro", "dazzle", "settings.json")),
            };
            // A shortcut to the program's stub is removed. One to another target must stay.
            s.StubShortcut = Shortcut.Write(Path.Combine(box.Home, "Desktop", "App1.lnk"), s.Stub);
            s.OtherShortcut = Shortcut.Write(Path.Combine(box.Home, "Desktop", "Other.lnk"), "/usr/bin/other");
            return s;
        }

        [Fact]
        public void ResetWithAllStepsRemovesTheProgramsStateAndKeepsTheProtectedFolders()
        {
            using (var box = new Sandbox())
            {
                UserState s = Seed(box);

                // With neither -run nor -norun, every step runs.
                var (exit, output) = box.Run(DazzleExe, "-cleanup");

                Assert.True(exit == 0, output);
                Assert.Contains("Cleanup done", output);
                // Stores, program settings and client keys.
                Assert.False(box.HasKey(false, Dazzle), output);
                Assert.False(box.HasKey(false, Receiver));
                Assert.False(box.HasKey(false, IcaClient));
                Assert.False(box.HasKey(false, @"Software\Obrotro\Program Neighborhood Agent"));
                // The program's apps and file type associations, and nothing else.
                Assert.False(box.HasKey(false, Uninstall + @"\store1.App1"));
                Assert.True(box.HasKey(false, Uninstall + @"\Other"));
                Assert.False(box.HasKey(false, @"Software\Classes\DazzleDefaultFTA.dzl"));
                Assert.False(box.HasKey(false, @"Software\Classes\Dazzle.App1"));
                Assert.Null(box.GetValue(false, @"Software\Classes\.dzl", "DazzleFTAChoice"));
                Assert.Equal("txtfile", box.GetValue(false, @"Software\Classes\.txt", ""));
                Assert.Equal("1", box.GetValue(false, @"Software\Other", "Keep"));
                // Cache and files.
                foreach (string gone in new[] { s.Cache, s.Image, s.SelfServiceData, s.AuthManData, s.Backup, s.Stub, s.RoamingSettings, s.StubShortcut })
                {
                    Assert.False(File.Exists(gone), gone);
                }
                // Protected folders, and a shortcut that is not the program's.
                foreach (string kept in new[] { s.SelfServiceProgram, s.ReceiverData, s.AuthManProgram, s.OtherShortcut })
                {
                    Assert.True(File.Exists(kept), kept);
                }
            }
        }

        [Fact]
        public void ResetRemovesTheStoresTheProgramAddedAndTheirCache()
        {
            using (var box = new Sandbox())
            {
                string data = Path.Combine(box.Root, "data");
                box.WriteFile(Path.Combine(data, "demo", "resources.json"), "{ \"resources\": [ { \"id\": \"Notepad\", \"name\": \"Notepad\", \"type\": \"Application\" } ] }");
                // Port 0 gets a free port from the system. The listener is stopped so StoreServer
                // can bind that port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                using (Process server = Process.Start(new ProcessStartInfo("mono", "\"" + Sandbox.BuiltFile("stubs/StoreServer", "StoreServer.exe") + "\" --port " + port + " --data \"" + data + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    try
                    {
                        // Waits for the server's first line, so it is up before the store is
                        // added.
                        server.StandardOutput.ReadLine();
                        Assert.Equal(0, box.Run(DazzleExe, "-addstore Demo http://127.0.0.1:" + port + "/stores/demo/").ExitCode);
                        var (exit, output) = box.Run(DazzleExe, "-refresh");
                        Assert.True(exit == 0 && output.Contains("refreshed from the store"), output);
                        string cache = Path.Combine(box.LocalAppData, "Obrotro", "Dazzle", "Cache", "demo_Cache.xml");
                        Assert.True(File.Exists(cache));
                        Assert.True(box.HasKey(false, Dazzle + @"\Sites\demo"));

                        (exit, output) = box.Run(DazzleExe, "-cleanup");

                        Assert.True(exit == 0, output);
                        Assert.False(box.HasKey(false, Dazzle + @"\Sites\demo"));
                        Assert.False(File.Exists(cache));
                        // After the reset, a refresh no longer knows the store.
                        Assert.DoesNotContain("Store demo", box.Run(DazzleExe, "-refresh").Output);
                    }
                    finally
                    {
                        // Kill sits in finally so a failed assert doesn't leave the server
                        // running.
                        server.Kill();
                        server.WaitForExit();
                    }
                }
            }
        }

        [Fact]
        public void StepsAfterNorunAreSkipped()
        {
            using (var box = new Sandbox())
            {
                UserState s = Seed(box);

                // The steps named after -norun are skipped, so the cache file and the site's key
                // stay. The other steps, such as those for the Receiver key and the stub, still
                // run.
                var (exit, output) = box.Run(DazzleExe, "-cleanup -norun cache sspconfig");

                Assert.True(exit == 0, output);
                Assert.True(File.Exists(s.Cache), output);
                Assert.True(box.HasKey(false, Site));
                Assert.False(box.HasKey(false, Receiver));
                Assert.False(File.Exists(s.Stub));
            }
        }

        [Fact]
        public void StepsListedInCleanupDisableAreSkipped()
        {
            using (var box = new Sandbox())
            {
                UserState s = Seed(box);
                // CleanupDisable lists steps to skip, separated by spaces. Per the checks below,
                // apps_dirty covers the stub and its shortcut.
                box.SetValue(true, Dazzle, "CleanupDisable", "cache apps_dirty");

                var (exit, output) = box.Run(DazzleExe, "-cleanup");

                Assert.True(exit == 0, output);
                Assert.True(File.Exists(s.Cache), output);
                Assert.True(File.Exists(s.Stub));
                Assert.True(File.Exists(s.StubShortcut));
                Assert.False(box.HasKey(false, Dazzle));
            }
        }

        [Fact]
        public void WithoutTheRightsTheUsersPartIsResetAfterOneAttemptToGainThem()
        {
            using (var box = new Sandbox())
            {
                UserState s = Seed(box);
                // Without the rights, this key must survive while the user's part (the cache) is
                // still reset.
                box.CreateKey(true, IcaClient);

                var (exit, output) = box.Run(DazzleExe, "-cleanup -run cache", asUser: true);

                Assert.True(exit == 0, output);
                // Exactly one "Cleanup done": the attempt to gain rights does not lead to a second
                // reset.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "Cleanup done"));
                Assert.False(File.Exists(s.Cache), output);
                Assert.True(box.HasKey(true, IcaClient));
            }
        }

        [Fact]
        public void ACleanupIdRunsOnce()
        {
            using (var box = new Sandbox())
            {
                Seed(box);
                // -once records the id in ReceiverCleanUpId. The same id again prints "already
                // done" and changes nothing, while a new id runs and replaces the stored one.
                var (exit, output) = box.Run(DazzleExe, "-cleanup -once policy-7");
                Assert.True(exit == 0, output);
                Assert.Equal("policy-7", box.GetValue(false, @"Software\Obrotro", "ReceiverCleanUpId"));

                // Reseeds so that any removal by the repeated run would show.
                UserState again = Seed(box);
                (exit, output) = box.Run(DazzleExe, "-cleanup -once policy-7");

                Assert.True(exit == 0, output);
                Assert.Contains("already done", output);
                Assert.True(box.HasKey(false, Dazzle));
                Assert.True(File.Exists(again.Cache));

                (exit, output) = box.Run(DazzleExe, "-cleanup -once policy-8");

                Assert.True(exit == 0, output);
                Assert.False(File.Exists(again.Cache), output);
                Assert.Equal("policy-8", box.GetValue(false, @"Software\Obrotro", "ReceiverCleanUpId"));
            }
        }
    }
}
