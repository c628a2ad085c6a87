/*
 * Checks when TelemetryLaunch schedules a headless lease launch and what that launch carries. A
 * LeaseStore subclass returns fixed lease properties, and the Store helper writes the registry
 * timestamps and sync status that decide the schedule. LeaseMode records the lease arguments and
 * signals when the launch runs. The pending launch is held in a private static timer, read by
 * reflection, so its state is shared across TelemetryLaunch instances and tests, and the tests
 * shorten its interval to make it fire. One test drives the whole launch command on a thread and
 * waits for it to end once the telemetry outcome is recorded; another checks how a store keeps and
 * refetches its lease properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher.Contracts;
using Dazzle.Launcher.Models;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using LaunchUtils.Launcher;
using Microsoft.Win32;
using Xunit;

namespace Dazzle.Launcher.Tests
{
    /// <summary>
    /// TelemetryLaunch's schedule: a headless lease launch is set for the store's shadow delay
    /// when the store enables it, no telemetry or lease launch happened within its interval and
    /// the last lease sync completed.
    /// </summary>
    public class TelemetryLaunchTests
    {
        /// <summary>
        /// The store as its server would describe its lease properties.
        /// </summary>
        private sealed class LeaseStore : StoreProvider
        {
            /// <summary>
            /// Handed back unchanged for every request, so each test alone decides the properties
            /// the schedule reads.
            /// </summary>
            private readonly LeasePropertiesResponseModel model;

            public LeaseStore(IGlobalState state, RegistryKey key, LeasePropertiesResponseModel model)
                : base(state, key, new StoreProviderFactory())
            {
                this.model = model;
            }

            /// <summary>
            /// Ignores the credential prompt flag, the frequency and the cached-only flag; every
            /// call yields the same model.
            /// </summary>
            public override LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, int minimumFrequencyInHours, bool cachedOnly = false)
            {
                return model;
            }
        }

        /// <summary>
        /// Launch mode that makes no connection: a lease launch stores its arguments and sets
        /// Launched, which the test waits on from another thread; ICA launches report success and
        /// reconnect reports FailedOther.
        /// </summary>
        private sealed class LeaseMode : ILaunchMode
        {
            public readonly ManualResetEventSlim Launched = new ManualResetEventSlim();
            /// <summary>
            /// Written before Launched is set, so a reader that waited on Launched sees it.
            /// </summary>
            public Dictionary<string, string> LeaseArgs;

            public LaunchResult LaunchViaConnectionLease(CLLauncher clLauncher, BaseLaunchArgs launchArgs, Dictionary<string, string> clLaunchArgs)
            {
                LeaseArgs = clLaunchArgs;
                Launched.Set();
                return LaunchResult.LaunchSuccess;
            }

            public LaunchResult LaunchViaICAFile(LaunchArgs launchArgs, Dictionary<string, string> clArguments = null) => LaunchResult.LaunchSuccess;

            public LaunchResult ReconnectToWorkspaceOnCLExpired(IProvider store, Action<IProvider> postCLExpired) => LaunchResult.FailedOther;
        }

        /// <summary>
        /// Each value other than None breaks exactly one of the schedule's conditions in Store.
        /// </summary>
        public enum Blocker { None, Disabled, RecentLeaseLaunch, RecentTelemetryLaunch, SyncFailed }

        /// <summary>
        /// Writes the store's Sites registry values and builds its lease properties with a 5-minute
        /// shadow delay and a 60-minute minimum interval. The last lease and telemetry launches are
        /// placed 90 minutes back, outside the interval, unless the blocker moves one of them to 30
        /// minutes back, inside it.
        /// </summary>
        private static IProvider Store(LaunchFixture fixture, Blocker blocker)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(StoreProviderFactory.SitesKey + "\\" + fixture.Store.ID))
            {
                // SyncFailed writes Failed in place of Completed, which blocks the schedule.
                key.SetValue("LastClSyncCycleCompletedStatus", blocker == Blocker.SyncFailed ? "Failed" : "Completed");
                // Stored as local-time text; at RecentLeaseLaunch it is 30 minutes ago, less than
                // the 60-minute interval, so no launch is scheduled.
                key.SetValue("LastLeaseLaunchTriggeredTime", DateTime.Now.AddMinutes(blocker == Blocker.RecentLeaseLaunch ? -30 : -90).ToString());
                key.SetValue("LastTelemetryLaunchTriggeredTime", DateTime.Now.AddMinutes(blocker == Blocker.RecentTelemetryLaunch ? -30 : -90).ToString());
                // Headless launch is turned off only for Disabled.
                var model = new LeasePropertiesResponseModel
                {
                    properties = new LeasePropertiesModel
                    {
                        telemetryHeadlessLaunchEnabled = blocker != Blocker.Disabled,
                        telemetryLaunchShadowDelayMins = 5,
                        telemetryLaunchMinTimeIntervalMins = 60
                    }
                };
                return new LeaseStore(fixture.State, key, model);
            }
        }

        /// <summary>
        /// Fresh lease arguments for each call, naming the resource key and a correlation id; the
        /// lease launch later receives a CL_TELEMETRY_LAUNCH entry as well.
        /// </summary>
        private static Dictionary<string, string> LeaseArgs() => new Dictionary<string, string> { { "CL_RESOURCEKEY", "EditorKey" }, { "CL_CORRELATIONID", "t-1" } };

        [Fact]
        public void LaunchIsScheduledForTheShadowDelayAndRunsOnceAsTelemetry()
        {
            using (var fixture = new LaunchFixture(false))
            {
                IProvider store = Store(fixture, Blocker.None);
                var mode = new LeaseMode();
                var telemetry = new TelemetryLaunch();
                Dictionary<string, string> args = LeaseArgs();

                // The first call schedules the launch; a second call while it is pending is
                // refused.
                Assert.True(telemetry.DoTelemetryLaunch(store, mode, "Editor", args, null));
                Assert.False(telemetry.DoTelemetryLaunch(store, mode, "Editor", LeaseArgs(), null));

                // The pending launch lives in a private static timer, reached by reflection.
                var timer = (System.Timers.Timer)typeof(TelemetryLaunch).GetField("telemetryLaunchTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // 5 minutes x 60 seconds x 1000 = 300000 ms, the shadow delay in the timer's
                // milliseconds.
                Assert.Equal(5 * 60 * 1000, timer.Interval);
                // Shortened so the launch fires within the test instead of after five minutes.
                timer.Interval = 50;
                Assert.True(mode.Launched.Wait(5000));
                // The telemetry argument carries the lease properties as JSON, shadow delay
                // included.
                Assert.Contains("\"telemetryLaunchShadowDelayMins\":5", mode.LeaseArgs["CL_TELEMETRY_LAUNCH"]);
                // After firing, the timer is stopped, so the launch runs once.
                Assert.False(timer.Enabled);
            }
        }

        /// <summary>
        /// Each blocker alone must stop the schedule, so the call returns false.
        /// </summary>
        [Theory]
        [InlineData(Blocker.Disabled)]
        [InlineData(Blocker.RecentLeaseLaunch)]
        [InlineData(Blocker.RecentTelemetryLaunch)]
        [InlineData(Blocker.SyncFailed)]
        public void NoLaunchIsScheduledWhenAConditionFails(Blocker blocker)
        {
            using (var fixture = new LaunchFixture(false))
            {
                var telemetry = new TelemetryLaunch();

                Assert.False(telemetry.DoTelemetryLaunch(Store(fixture, blocker), new LeaseMode(), "Editor", LeaseArgs(), null));
            }
        }

        [Fact]
        public void LaunchCommandSchedulesTheTelemetryLaunchThatTheStoresLeasePropertiesEnableAndEndsOnceItsOutcomeCame()
        {
            // Read before the command starts, so the finally block can stop it even when an
            // assertion fails and no later test meets a pending launch.
            var timer = (System.Timers.Timer)typeof(TelemetryLaunch).GetField("telemetryLaunchTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (var fixture = new LaunchFixture())
            {
                try
                {
                    // The lease properties the store answers with: headless launch on, 5-minute
                    // delay, 60-minute interval.
                    File.WriteAllText(Path.Combine(fixture.StoreFolder, "leaseproperties.json"),
                        "{ \"properties\": { \"telemetryHeadlessLaunchEnabled\": true, \"telemetryLaunchShadowDelayMins\": 5, \"telemetryLaunchMinTimeIntervalMins\": 60 } }");
                    string leases = Path.Combine(fixture.Root, "leases");
                    // The lease for the Editor key is placed under this root, then the store GUID,
                    // then the user GUID.
                    fixture.SetConfig("ConnectionLeaseRootFolder", leases);
                    fixture.Store.StoreGuid = "store-guid";
                    fixture.Store.UserGuid = "user-guid";
                    fixture.Store.LastClSyncCycleCompletedStatus = "Completed";
                    Directory.CreateDirectory(Path.Combine(leases, "store-guid", "user-guid"));
                    File.WriteAllText(Path.Combine(leases, "store-guid", "user-guid", "EditorKey.lease"), fixture.EditorIca);
                    // The Editor resource carries the EditorKey resource key, the
                    // IcaFallbackToLease preference and lease support, and its launch goes through
                    // the ICA file.
                    fixture.State.Resources.Add(new LocalResource(fixture.Store, "Editor", SubscriptionState.Subscribed, "Editor", "", null, null, null, null, false, false, null,
                        "EditorKey", "IcaFallbackToLease", true, "Lease", 1.0));

                    // -launch store Editor folder, as the program's start runs it.
                    int exitCode = -1;
                    // LaunchCommand is private and blocks until the telemetry outcome comes, so it
                    // is invoked by reflection on its own thread.
                    var command = new Thread(() => exitCode = (int)typeof(Program).GetMethod("LaunchCommand", BindingFlags.NonPublic | BindingFlags.Static)
                        .Invoke(null, new object[] { fixture.State, new[] { Program.LaunchSwitch, fixture.Store.ID, "Editor", fixture.IcaFolder } }));
                    command.Start();
                    // Polls up to 100 times at 100 ms, about ten seconds, for the timer to be
                    // armed with the 300000 ms delay.
                    for (int i = 0; i < 100 && !(timer.Enabled && timer.Interval == 5 * 60 * 1000); i++)
                    {
                        Thread.Sleep(100);
                    }

                    // The ICA launch happened once, with the Editor's ICA content.
                    Assert.Equal(new[] { fixture.EditorIca }, fixture.ReceivedIcaFiles());
                    Assert.True(timer.Enabled);
                    Assert.Equal(5 * 60 * 1000, timer.Interval);
                    // Still running after a second: the command waits for the pending telemetry
                    // launch.
                    Assert.False(command.Join(1000));
                    timer.Interval = 50;
                    // The headless launch opens no session: the session manager reports its outcome,
                    // and the command ends once it came.
                    Assert.True(command.Join(15000));
                    // Exit code 0 and the LastSuccessfulTelemetryLaunchTime registry value mark
                    // the outcome as a success.
                    Assert.Equal(0, exitCode);
                    Assert.NotNull(Registry.GetValue(@"HKEY_CURRENT_USER\" + StoreProviderFactory.SitesKey + @"\" + fixture.Store.ID, "LastSuccessfulTelemetryLaunchTime", null));
                }
                finally
                {
                    timer.Enabled = false;
                }
            }
        }

        [Fact]
        public void LeasePropertiesAreKeptAndAskedForAgainAfterTheirFrequency()
        {
            using (var fixture = new LaunchFixture())
            {
                IProvider store = fixture.Store;
                string file = Path.Combine(fixture.StoreFolder, "leaseproperties.json");
                // There is no leaseproperties.json yet, so there is nothing to fetch or keep, and
                // the answer is null.
                Assert.Null(store.GetLeasePropertiesResponse(false, 0));

                File.WriteAllText(file, "{ \"properties\": { \"telemetryLaunchShadowDelayMins\": 5 } }");
                // A minimum frequency of 0 hours fetches afresh and keeps the answer.
                Assert.Equal(5, store.GetLeasePropertiesResponse(false, 0).properties.telemetryLaunchShadowDelayMins);

                File.WriteAllText(file, "{ \"properties\": { \"telemetryLaunchShadowDelayMins\": 7 } }");
                // Within the 1-hour frequency the kept 5 is returned, not the new 7; cachedOnly
                // also returns the kept copy without asking.
                Assert.Equal(5, store.GetLeasePropertiesResponse(false, 1).properties.telemetryLaunchShadowDelayMins);
                Assert.Equal(5, store.GetLeasePropertiesResponse(false, 0, true).properties.telemetryLaunchShadowDelayMins);
                // Frequency 0 asks again and replaces the kept copy with 7.
                Assert.Equal(7, store.GetLeasePropertiesResponse(false, 0).properties.telemetryLaunchShadowDelayMins);

                // The store down: the kept properties stay.
                fixture.StopServer();
                Assert.Equal(7, store.GetLeasePropertiesResponse(false, 0).properties.telemetryLaunchShadowDelayMins);
            }
        }
    }
}
