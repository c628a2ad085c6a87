using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.LaunchUtils.CCM;
using Xunit;

namespace Dazzle.Launcher.Tests
{
    /// <summary>
    /// The session manager's commands and events as the launcher uses them: sessions opened by a
    /// launch are disconnected by the providers' command, and the end of a persistent ICA
    /// session (its session event) restarts it.
    /// </summary>
    public class SessionManagerTests
    {
        private static string[] Sessions(LaunchFixture fixture)
        {
            return Directory.GetFiles(Path.Combine(fixture.CcmStateDir, "sessions"), "*.session");
        }

        [Fact]
        public void DisconnectAllSessionsDisconnectsTheLaunchedSession()
        {
            using (var fixture = new LaunchFixture())
            {
                Assert.Equal(LaunchResult.LaunchSuccess, Program.Launch(fixture.State, fixture.Store, "Editor", fixture.IcaFolder, string.Empty));

                Assert.Equal(0, CCM.DisconnectAllSessions(Config.ObrotroICAPath));
                Assert.Contains("State=Disconnected", File.ReadAllText(Sessions(fixture).Single()));
            }
        }

        [Fact]
        public void EndedPersistentSessionIsStartedAgain()
        {
            using (var fixture = new LaunchFixture())
            {
                fixture.SetConfig("PersistentICAEnabled", 1);
                fixture.SetConfig("PersistICAConfiguredApp", "Editor");
                Assert.Equal(LaunchResult.LaunchSuccess, Program.Launch(fixture.State, fixture.Store, "Editor", fixture.IcaFolder, string.Empty));
                string first = Sessions(fixture).Single();
                int session = int.Parse(Path.GetFileNameWithoutExtension(first));

                // The session ends once the session manager has reported it (its events).
                var connection = CCM.GetConnection(Config.ObrotroICAPath);
                for (int i = 0; i < 50 && connection.sessionIDFromSessionEvent != session; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(0, connection.CCMLogoffSession(session));

                // The restart hands the ICA file to the engine again, which opens a new session.
                for (int i = 0; i < 50 && !Sessions(fixture).Any(f => f != first); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(2, fixture.ReceivedIcaFiles().Length);
                Assert.NotEqual(first, Sessions(fixture).Single());
            }
        }
    }
}
