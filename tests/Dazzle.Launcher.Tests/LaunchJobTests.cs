/*
 * Runs Program.Launch end to end against a LaunchFixture whose store server is running, passing
 * the LaunchSwitch command and the fixture's ICA output folder. Each test checks the returned
 * LaunchResult together with the traces the launch leaves. These are the ICA files the session
 * engine received, the session files under CcmStateDir/sessions, and the files written to the
 * output folder. The lease tests set the lease root folder and the store and user GUIDs, and lay
 * out the lease folder as leases/store-guid/user-guid.
 */
using System;
using System.IO;
using System.Linq;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Xunit;

namespace Dazzle.Launcher.Tests
{
    /// <summary>
    /// The launch job as the program's start runs it (-launch store resource folder): the store
    /// stand-in hands out the ICA file, the session engine stand-in receives it and opens a
    /// session with the session-manager stand-in.
    /// </summary>
    public class LaunchJobTests
    {
        /// <summary>
        /// The engine is expected to receive the store's Editor.ica unchanged and to open exactly
        /// one session.
        /// </summary>
        [Fact]
        public void IcaLaunchHandsTheStoresIcaFileToTheEngine()
        {
            using (var fixture = new LaunchFixture())
            {
                LaunchResult result = Program.Launch(fixture.State, fixture.Store, "Editor", fixture.IcaFolder, Program.LaunchSwitch);

                Assert.Equal(LaunchResult.LaunchSuccess, result);
                Assert.Equal(new[] { fixture.EditorIca }, fixture.ReceivedIcaFiles());
                Assert.Single(Directory.GetFiles(Path.Combine(fixture.CcmStateDir, "sessions"), "*.session"));
            }
        }

        /// <summary>
        /// Gone is listed in resources.json but has no ICA file in the store folder, so the launch
        /// reports ResourceUnavailable and the engine receives nothing.
        /// </summary>
        [Fact]
        public void ResourceTheStoreNoLongerHasIsReportedUnavailable()
        {
            using (var fixture = new LaunchFixture())
            {
                LaunchResult result = Program.Launch(fixture.State, fixture.Store, "Gone", fixture.IcaFolder, Program.LaunchSwitch);

                Assert.Equal(LaunchResult.ResourceUnavailable, result);
                Assert.Empty(fixture.ReceivedIcaFiles());
            }
        }

        /// <summary>
        /// Docs is a Url resource, so the launch goes to the program set as ContentBrowserPath
        /// rather than the session engine, and it returns Success rather than LaunchSuccess.
        /// </summary>
        [Fact]
        public void WebResourceIsOpenedWithTheBrowser()
        {
            using (var fixture = new LaunchFixture())
            {
                // The browser: a script that records the URL it is given.
                string opened = Path.Combine(fixture.Root, "opened.txt");
                string browser = Path.Combine(fixture.Root, "browser.sh");
                File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
                // The script must be executable for the launcher to start it.
                System.Diagnostics.Process.Start("chmod", "+x \"" + browser + "\"").WaitForExit();
                fixture.SetConfig("ContentBrowserPath", browser);

                LaunchResult result = Program.Launch(fixture.State, fixture.Store, "Docs", fixture.IcaFolder, Program.LaunchSwitch);

                Assert.Equal(LaunchResult.Success, result);
                // The script runs on its own, so the test polls for its output up to 50 times at
                // 100 ms (about five seconds) before reading the URL.
                for (int i = 0; i < 50 && !File.Exists(opened); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal("http://127.0.0.1/docs/start.html", File.ReadAllText(opened).Trim());
                Assert.Empty(fixture.ReceivedIcaFiles());
            }
        }

        [Fact]
        public void LeaseOnlyLaunchOpensTheSessionFromTheLeaseAndFailsWithoutOne()
        {
            using (var fixture = new LaunchFixture())
            {
                string leases = Path.Combine(fixture.Root, "leases");
                // Leases are looked up under this root. The folder for the store and user GUIDs
                // set below is created empty, so the first launch finds no lease.
                fixture.SetConfig("ConnectionLeaseRootFolder", leases);
                fixture.Store.StoreGuid = "store-guid";
                fixture.Store.UserGuid = "user-guid";
                Directory.CreateDirectory(Path.Combine(leases, "store-guid", "user-guid"));
                // A LeaseOnly resource with key EditorKey is added to the state for the launch to
                // find.
                fixture.State.Resources.Add(new LocalResource(fixture.Store, "Editor", SubscriptionState.Subscribed, "Editor", "", null, null, null, null, false, false, null,
                    "EditorKey", "LeaseOnly", true, "Lease", 1.0));

                // No lease: the session manager fails the lease launch, and nothing goes on by ICA file.
                Assert.Equal(LaunchResult.ICAFileIssue, Program.Launch(fixture.State, fixture.Store, "Editor", fixture.IcaFolder, Program.LaunchSwitch));
                // Holds when the sessions folder is missing or has no session file in it.
                Assert.False(Directory.Exists(Path.Combine(fixture.CcmStateDir, "sessions")) && Directory.GetFiles(Path.Combine(fixture.CcmStateDir, "sessions"), "*.session").Any());

                // The lease file is named after the resource key and holds the Editor ICA text.
                File.WriteAllText(Path.Combine(leases, "store-guid", "user-guid", "EditorKey.lease"), fixture.EditorIca);
                LaunchResult result = Program.Launch(fixture.State, fixture.Store, "Editor", fixture.IcaFolder, Program.LaunchSwitch);

                Assert.Equal(LaunchResult.LaunchSuccess, result);
                Assert.Empty(fixture.ReceivedIcaFiles());
                // The session was opened from the lease, so the engine received no ICA file, and
                // the single session file names the resource key.
                Assert.Contains("App=EditorKey", File.ReadAllText(Directory.GetFiles(Path.Combine(fixture.CcmStateDir, "sessions"), "*.session").Single()));
            }
        }

        [Fact]
        public void LeasePreferredLaunchWithoutLeaseFallsBackToTheIcaFile()
        {
            using (var fixture = new LaunchFixture())
            {
                // The store's lease folder exists, but holds no lease for the resource: the
                // session manager fails the lease launch and the launch goes on by ICA file.
                string leases = Path.Combine(fixture.Root, "leases");
                fixture.SetConfig("ConnectionLeaseRootFolder", leases);
                fixture.Store.StoreGuid = "store-guid";
                fixture.Store.UserGuid = "user-guid";
                Directory.CreateDirectory(Path.Combine(leases, "store-guid", "user-guid"));
                var resource = new LocalResource(fixture.Store, "Editor", SubscriptionState.Subscribed, "Editor", "", null, null, null, null, false, false, null,
                    "EditorKey", "LeaseFallbackToIca", true, "Lease", 1.0);
                fixture.State.Resources.Add(resource);

                // The folder given relative to the current directory.
                string current = Environment.CurrentDirectory;
                // CurrentDirectory is process-wide, so the finally restores it whatever the launch
                // does. The folder is passed as the bare name ica-out, which means
                // fixture.IcaFolder only relative to Root.
                Environment.CurrentDirectory = fixture.Root;
                LaunchResult result;
                try
                {
                    result = Program.Launch(fixture.State, fixture.Store, "Editor", Path.GetFileName(fixture.IcaFolder), Program.LaunchSwitch);
                }
                finally
                {
                    Environment.CurrentDirectory = current;
                }

                Assert.Equal(LaunchResult.LaunchSuccess, result);
                // The lease launch failed, so the store's Editor ICA reached the engine; it is
                // also the one ICA file saved in the folder.
                Assert.Equal(new[] { fixture.EditorIca }, fixture.ReceivedIcaFiles());
                // The store browse command wrote the lease launch arguments next to the ICA file.
                Assert.Contains("\"CL_RESOURCEKEY\":\"EditorKey\"", File.ReadAllText(Path.Combine(fixture.IcaFolder, "launch.json")));
                Assert.Equal(fixture.EditorIca, File.ReadAllText(Directory.GetFiles(fixture.IcaFolder, "*.ica").Single()));
            }
        }
    }
}
