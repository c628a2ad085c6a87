/*
 * Drives ICARunner.Launch directly with a RecordingMode in place of the real launch paths, so each
 * test sees which attempts were made, in what order and with which arguments. Args builds the
 * launch arguments for the Editor resource of a LaunchFixture created without its server. Run adds
 * the CLInfo that carries the launch preference and lease support, then calls ICARunner.Launch.
 * Tests read back RecordingMode.Calls and the arguments it captured. For the store browse command
 * they also read the launch.json written to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Analytics;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher.Contracts;
using Dazzle.Launcher.Models;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using LaunchUtils.Launcher;
using Newtonsoft.Json;
using Xunit;

namespace Dazzle.Launcher.Tests
{
    /// <summary>
    /// ICARunner's choice between the ICA file launch and the connection lease launch (the
    /// resource's launch preference) and its fallback between the two, and the store browse
    /// command's launch.json. The launch mode records what it is asked to do.
    /// </summary>
    public class ICARunnerTests
    {
        /// <summary>
        /// Implements ILaunchMode without launching anything. Each method appends its name to Calls
        /// and returns a result the test set beforehand, so ICARunner's choices show up as the
        /// sequence in Calls, e.g. ica then lease for a fallback.
        /// </summary>
        private sealed class RecordingMode : ILaunchMode
        {
            /// <summary>
            /// Both results default to LaunchSuccess; a test sets IcaResult to a failure to drive
            /// the fallback path.
            /// </summary>
            public LaunchResult IcaResult = LaunchResult.LaunchSuccess;
            public LaunchResult LeaseResult = LaunchResult.LaunchSuccess;
            public readonly List<string> Calls = new List<string>();
            public Dictionary<string, string> IcaArgs;
            public Dictionary<string, string> LeaseArgs;

            public LaunchResult LaunchViaConnectionLease(CLLauncher clLauncher, BaseLaunchArgs launchArgs, Dictionary<string, string> clLaunchArgs)
            {
                Calls.Add("lease");
                // Copied into a new dictionary, so the assertion sees the arguments as they were
                // at the call even if the caller's dictionary changes afterwards.
                LeaseArgs = new Dictionary<string, string>(clLaunchArgs);
                return LeaseResult;
            }

            public LaunchResult LaunchViaICAFile(LaunchArgs launchArgs, Dictionary<string, string> clArguments = null)
            {
                Calls.Add("ica");
                // Kept by reference and left null when no lease arguments are passed, which the
                // lease-less tests check with Assert.Null.
                IcaArgs = clArguments;
                return IcaResult;
            }

            public LaunchResult ReconnectToWorkspaceOnCLExpired(IProvider store, Action<IProvider> postCLExpired)
            {
                Calls.Add("reconnect");
                return LaunchResult.FailedOther;
            }
        }

        /// <summary>
        /// The resource is built with key EditorKey. cloudOffline and folder go into the
        /// LaunchContext, where folder becomes AppCommandLine; the store browse tests expect
        /// launch.json in that folder.
        /// </summary>
        private static LaunchArgs Args(LaunchFixture fixture, bool cloudOffline = false, string folder = "")
        {
            var resource = new LocalResource(fixture.Store, "Editor", SubscriptionState.Subscribed, "Editor", "", null, null, null, null, false, false, null,
                "EditorKey", "IcaOnly", true, "Lease", 1.0);
            var context = new LaunchContext { ObrotroId = "Editor", TransactionId = Guid.NewGuid().ToString(), IsCloudOffline = cloudOffline, AppCommandLine = folder };
            return new LaunchArgs(fixture.Store, fixture.State, "Editor", Program.Reconnect, resource, false, new LaunchProgressUI("Editor"), 0, context);
        }

        /// <summary>
        /// args defaults to Args(fixture). preference, leaseSupported and icaOnly are the values
        /// the tests vary, and resume is handed to ICARunner.Launch as its last argument.
        /// </summary>
        private static LaunchResult Run(LaunchFixture fixture, RecordingMode mode, string preference, bool leaseSupported = true, LaunchArgs args = null,
            string storeBrowseCmd = "", bool icaOnly = false, Action resume = null)
        {
            // The CLInfo repeats the resource key EditorKey, which the launch.json test reads back
            // as CL_RESOURCEKEY.
            var clInfo = new CLInfo("EditorKey", preference, leaseSupported, "Lease", 1.0, "Editor");
            return ICARunner.Launch(args ?? Args(fixture), mode, null, clInfo, CtxAnalytics.GetAnalytics(), new LaunchHelper(), storeBrowseCmd, icaOnly, resume);
        }

        /// <summary>
        /// Every attempt succeeds here, so each preference gets exactly one call and the fallback
        /// preferences never reach their second launch. For example, LeaseFallbackToIca records
        /// just lease.
        /// </summary>
        [Theory]
        [InlineData("IcaOnly", "ica")]
        [InlineData("LeaseOnly", "lease")]
        [InlineData("IcaFallbackToLease", "ica")]
        [InlineData("LeaseFallbackToIca", "lease")]
        public void PreferenceChoosesTheFirstLaunch(string preference, string expectedCall)
        {
            using (var fixture = new LaunchFixture(false))
            {
                var mode = new RecordingMode();

                Assert.Equal(LaunchResult.LaunchSuccess, Run(fixture, mode, preference));
                Assert.Equal(new[] { expectedCall }, mode.Calls.ToArray());
            }
        }

        [Fact]
        public void LeaseFirstResumesTheIcaLaunchWhenTheLeaseLaunchDidNotHappen()
        {
            using (var fixture = new LaunchFixture(false))
            {
                var mode = new RecordingMode();
                int resumed = 0;

                Run(fixture, mode, "LeaseFallbackToIca", resume: () => resumed++);
                // The launch handler is looked up by the resource name Editor. Raising
                // CRDLaunchCompleted on it is expected to run the resume action exactly once.
                LaunchHandler.GetLaunchHandler("Editor").RaiseEvent(new LaunchTypeEventArgs { launchType = LaunchTypeEventArgs.LaunchTypeEvent.CRDLaunchCompleted });

                Assert.Equal(1, resumed);
            }
        }

        [Fact]
        public void IcaFailureFallsBackToLeaseAndReportsTheLeaseOutcome()
        {
            using (var fixture = new LaunchFixture(false))
            {
                var mode = new RecordingMode { IcaResult = LaunchResult.ICAFileIssue };

                LaunchResult result = Run(fixture, mode, "IcaFallbackToLease");

                Assert.Equal(LaunchResult.LaunchSuccess, result);
                Assert.Equal(new[] { "ica", "lease" }, mode.Calls.ToArray());
                // The ICA failure is passed on to the lease launch as the enum's name in
                // CL_ICAFAILUREREASON.
                Assert.Equal("ICAFileIssue", mode.LeaseArgs["CL_ICAFAILUREREASON"]);
            }
        }

        /// <summary>
        /// These failures are expected back unchanged, with no lease attempt, even though the
        /// preference allows falling back to the lease.
        /// </summary>
        [Theory]
        [InlineData(LaunchResult.ConnectivityTimeout)]
        [InlineData(LaunchResult.AppLocked)]
        public void IcaFailureThatLeaseCannotHelpIsReturnedWithoutLease(LaunchResult icaFailure)
        {
            using (var fixture = new LaunchFixture(false))
            {
                var mode = new RecordingMode { IcaResult = icaFailure };

                Assert.Equal(icaFailure, Run(fixture, mode, "IcaFallbackToLease"));
                Assert.Equal(new[] { "ica" }, mode.Calls.ToArray());
            }
        }

        /// <summary>
        /// With the cloud offline the ICA attempt is dropped and only the lease launch is recorded,
        /// although the preference puts ICA first.
        /// </summary>
        [Fact]
        public void CloudOfflineSkipsTheIcaAttempt()
        {
            using (var fixture = new LaunchFixture(false))
            {
                var mode = new RecordingMode();

                Run(fixture, mode, "IcaFallbackToLease", args: Args(fixture, cloudOffline: true));

                Assert.Equal(new[] { "lease" }, mode.Calls.ToArray());
            }
        }

        /// <summary>
        /// Two ways to rule out the lease: the CLInfo says it is unsupported, or icaOnly is set.
        /// Either way a LeaseOnly preference ends in one ICA launch with no lease arguments.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void WithoutLeaseTheIcaLaunchGetsNoLeaseArguments(bool leaseSupported, bool icaOnly)
        {
            using (var fixture = new LaunchFixture(false))
            {
                var mode = new RecordingMode();

                Run(fixture, mode, "LeaseOnly", leaseSupported, icaOnly: icaOnly);

                Assert.Equal(new[] { "ica" }, mode.Calls.ToArray());
                Assert.Null(mode.IcaArgs);
            }
        }

        [Fact]
        public void MissingSessionEngineEndsTheLaunchBeforeAnyAttempt()
        {
            using (var fixture = new LaunchFixture(false))
            {
                // Points the session engine path at a folder that does not exist. SetConfig writes
                // the value under HKCU and the fixture deletes it at Dispose.
                fixture.SetConfig("ObrotroICAPath", Path.Combine(fixture.Root, "no-engine"));
                var mode = new RecordingMode();

                Assert.Equal(LaunchResult.LaunchMissingSoftware, Run(fixture, mode, "IcaOnly"));
                Assert.Empty(mode.Calls);
            }
        }

        [Fact]
        public void StoreBrowseLaunchWritesTheLeaseArgumentsToLaunchJson()
        {
            using (var fixture = new LaunchFixture(false))
            {
                var mode = new RecordingMode { IcaResult = LaunchResult.ICAFileIssue };

                // The ICA attempt fails so the fallback runs. Yet the launch.json written for
                // -LAUNCH is expected to hold the lease arguments without CL_ICAFAILUREREASON.
                Run(fixture, mode, "IcaFallbackToLease", args: Args(fixture, folder: fixture.IcaFolder), storeBrowseCmd: "-LAUNCH");

                var written = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(fixture.IcaFolder, "launch.json")));
                Assert.Equal("EditorKey", written["CL_RESOURCEKEY"]);
                Assert.Equal("IcaFallbackToLease", written["CL_LAUNCHPREF"]);
                Assert.False(written.ContainsKey("CL_ICAFAILUREREASON"));
            }
        }

        /// <summary>
        /// With AppCommandLine empty (Args's default) the file goes to IcaFileCacheDirectory
        /// instead. This test passes -launch in lower case where the previous one passed -LAUNCH,
        /// and both expect launch.json.
        /// </summary>
        [Fact]
        public void StoreBrowseLaunchWithoutFolderWritesToTheIcaFileCache()
        {
            using (var fixture = new LaunchFixture(false))
            {
                string cache = Path.Combine(fixture.Root, "cache");
                fixture.SetConfig("IcaFileCacheDirectory", cache);

                Run(fixture, new RecordingMode(), "IcaOnly", storeBrowseCmd: "-launch");

                Assert.True(File.Exists(Path.Combine(cache, "launch.json")));
            }
        }

        /// <summary>
        /// Only the launch command writes the file: -open with the same folder leaves none.
        /// </summary>
        [Fact]
        public void OtherStoreBrowseCommandsWriteNoLaunchJson()
        {
            using (var fixture = new LaunchFixture(false))
            {
                Run(fixture, new RecordingMode(), "IcaOnly", args: Args(fixture, folder: fixture.IcaFolder), storeBrowseCmd: "-open");

                Assert.False(File.Exists(Path.Combine(fixture.IcaFolder, "launch.json")));
            }
        }
    }
}
