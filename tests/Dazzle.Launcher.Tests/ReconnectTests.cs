/*
 * Checks the reconnect step that Program.Launch runs before an ICA launch, in two ways. One is a
 * StoreProvider subclass that returns a fixed ReconnectStatus. The other is the fixture's store
 * server given a sessions.json with a disconnected session. Results are read from the
 * LaunchResult, the ICA files the session engine received, and the ICA file left in the output
 * folder. One test sets SESSIONNAME and PUBLISHEDNAME and clears them afterwards, since
 * environment variables are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Xunit;

namespace Dazzle.Launcher.Tests
{
    /// <summary>
    /// Before an ICA launch the program's reconnect action asks the store to reconnect the
    /// user's sessions; its answer decides whether the launch goes on.
    /// </summary>
    public class ReconnectTests
    {
        /// <summary>
        /// Built over the registry key of the fixture's store. ReconnectUserSessions ignores every
        /// argument and returns the status given to the constructor.
        /// </summary>
        private sealed class ReconnectingStore : StoreProvider
        {
            private readonly ReconnectStatus status;

            public ReconnectingStore(IGlobalState state, RegistryKey key, ReconnectStatus status)
                : base(state, key, new StoreProviderFactory())
            {
                this.status = status;
            }

            public override ReconnectStatus ReconnectUserSessions(bool allowCredUi, string appToLookFor, Window owner = null, Func<string, string, string, string, bool?, uint> Show = null,
                Action<uint, string, uint, string, bool> UpdateLaunchBox = null, Action<string, string, string, string, string, string> NotifyLaunchError = null,
                Action<string, string, string> SetLaunchErrorCode = null, Action<string, string> AddBreadCrumb = null, bool isBackgroundSilentLaunch = false,
                bool isExplicitRefresh = false, SessionLaunchEvent sessionLaunchEvent = null, SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = null)
            {
                return status;
            }
        }

        /// <summary>
        /// Cancel and InteractiveError stop the launch before any ICA file is handed over.
        /// SilentFailure lets the ICA launch go on. Success_AppFound reports LaunchSuccess without
        /// a new ICA launch.
        /// </summary>
        [Theory]
        [InlineData(ReconnectStatus.Cancel, LaunchResult.Cancelled, false)]
        [InlineData(ReconnectStatus.InteractiveError, LaunchResult.FailedOther, false)]
        [InlineData(ReconnectStatus.SilentFailure, LaunchResult.LaunchSuccess, true)]
        [InlineData(ReconnectStatus.Success_AppFound, LaunchResult.LaunchSuccess, false)]
        public void ReconnectAnswerDecidesTheLaunch(ReconnectStatus answer, LaunchResult expected, bool launched)
        {
            // The key is opened read-only under SitesKey by the store's ID; the inner using
            // disposes it before the fixture.
            using (var fixture = new LaunchFixture())
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StoreProviderFactory.SitesKey + "\\" + fixture.Store.ID))
            {
                var store = new ReconnectingStore(fixture.State, key, answer);

                LaunchResult result = Program.Launch(fixture.State, store, "Editor", fixture.IcaFolder, Program.LaunchSwitch);

                Assert.Equal(expected, result);
                // launched is true only when the engine received exactly one ICA file.
                Assert.Equal(launched, fixture.ReceivedIcaFiles().Length == 1);
            }
        }

        [Fact]
        public void LaunchWhoseIcaFileConnectsToTheAppOfTheCurrentSessionIsAborted()
        {
            // Cleared in the finally, because environment variables outlive the test within the
            // process.
            Environment.SetEnvironmentVariable("SESSIONNAME", "ICA-TCP#1");
            Environment.SetEnvironmentVariable("PUBLISHEDNAME", "Notes");
            try
            {
                using (var fixture = new LaunchFixture())
                {
                    // Every Editor in the ICA text becomes Notes, including InitialProgram=#Notes,
                    // so the ICA file names the application given in PUBLISHEDNAME. The launch is
                    // expected to stop with LaunchedApplicationCurrentSession and hand nothing to
                    // the engine.
                    File.WriteAllText(Path.Combine(fixture.StoreFolder, "ica", "Editor.ica"), fixture.EditorIca.Replace("Editor", "Notes"));

                    LaunchResult result = Program.Launch(fixture.State, fixture.Store, "Editor", fixture.IcaFolder, Program.LaunchSwitch);

                    Assert.Equal(LaunchResult.LaunchedApplicationCurrentSession, result);
                    Assert.Empty(fixture.ReceivedIcaFiles());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SESSIONNAME", null);
                Environment.SetEnvironmentVariable("PUBLISHEDNAME", null);
            }
        }

        /// <summary>
        /// Writes a sessions.json listing s1 running Other and s2 running Editor, plus s2's
        /// reconnect ICA file, and returns that ICA text.
        /// </summary>
        private static string WriteSessions(LaunchFixture fixture)
        {
            // Only the title differs from the launch ICA, which is enough for the assertions to
            // tell which of the two the engine got.
            string reconnectIca = fixture.EditorIca.Replace("Title=Editor", "Title=Editor (reconnected)");
            Directory.CreateDirectory(Path.Combine(fixture.StoreFolder, "sessions"));
            File.WriteAllText(Path.Combine(fixture.StoreFolder, "sessions.json"),
                "{ \"sessions\": [ { \"id\": \"s1\", \"applications\": [ \"Other\" ] }, { \"id\": \"s2\", \"applications\": [ \"Editor\" ] } ] }");
            File.WriteAllText(Path.Combine(fixture.StoreFolder, "sessions", "s2.ica"), reconnectIca);
            return reconnectIca;
        }

        [Fact]
        public void LaunchOfAnAppWithADisconnectedSessionReconnectsThatSession()
        {
            using (var fixture = new LaunchFixture())
            {
                string reconnectIca = WriteSessions(fixture);

                LaunchResult result = Program.Launch(fixture.State, fixture.Store, "Editor", fixture.IcaFolder, Program.LaunchSwitch);

                Assert.Equal(LaunchResult.LaunchSuccess, result);
                // Only the reconnect ICA reaches the engine, not the store's launch ICA, and it is
                // also the one ICA file saved in the folder.
                Assert.Equal(new[] { reconnectIca }, fixture.ReceivedIcaFiles());
                Assert.Equal(reconnectIca, File.ReadAllText(Directory.GetFiles(fixture.IcaFolder, "*.ica").Single()));
            }
        }

        [Fact]
        public void StoreAnswersAppFoundOnlyForAnAppInADisconnectedSessionAndFailsSilentlyWhenDown()
        {
            using (var fixture = new LaunchFixture())
            {
                string reconnectIca = WriteSessions(fixture);

                // Desk is in no listed session, so the answer is Success and nothing is
                // reconnected.
                Assert.Equal(ReconnectStatus.Success, Program.Reconnect(fixture.Store, "Desk", null, null, null, null, null, null, null));
                Assert.Empty(fixture.ReceivedIcaFiles());
                // Editor runs in s2, so the answer is Success_AppFound and s2's ICA file is handed
                // to the engine.
                Assert.Equal(ReconnectStatus.Success_AppFound, Program.Reconnect(fixture.Store, "Editor", null, null, null, null, null, null, null));
                Assert.Equal(new[] { reconnectIca }, fixture.ReceivedIcaFiles());

                // With the server down the reconnect fails silently, and the engine keeps the
                // single file from the Editor reconnect.
                fixture.StopServer();
                Assert.Equal(ReconnectStatus.SilentFailure, Program.Reconnect(fixture.Store, "Editor", null, null, null, null, null, null, null));
                Assert.Single(fixture.ReceivedIcaFiles());
            }
        }
    }
}
