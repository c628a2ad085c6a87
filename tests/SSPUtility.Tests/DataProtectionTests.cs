/*
 * Checks DataProtectionHelper's start logic: it asks the updater to start the service only when
 * the service is not already running. Each test instance points DATAPROTECTION_STATE at a new temp
 * file path. Dispose deletes that file and clears the variable, so no state carries over between
 * tests.
 */
using System;
using System.IO;
using Xunit;

namespace SSPUtility.Tests
{
    /// <summary>
    /// Starting the data protection service through the updater, with the SDK stand-in.
    /// </summary>
    public class DataProtectionTests : IDisposable
    {
        private readonly string state = Path.Combine(Path.GetTempPath(), "sspu-" + Guid.NewGuid().ToString("N") + ".state");

        public DataProtectionTests()
        {
            Environment.SetEnvironmentVariable("DATAPROTECTION_STATE", state);
        }

        public void Dispose()
        {
            File.Delete(state);
            Environment.SetEnvironmentVariable("DATAPROTECTION_STATE", null);
        }

        [Fact]
        public void Start_AsksTheUpdaterOnlyWhenTheServiceIsNotRunning()
        {
            Assert.False(DataProtectionHelper.IsDataProtectionRunning());

            var first = DataProtectionHelper.StartDataProtectionSrv();
            // The first start returns code 0 with false, meaning it was not already running. The
            // second returns 0 with true, and the updater is not asked again.
            Assert.Equal((0u, false), first);
            Assert.True(DataProtectionHelper.IsDataProtectionRunning());

            var second = DataProtectionHelper.StartDataProtectionSrv();
            Assert.Equal((0u, true), second);
        }

        [Fact]
        public void Start_ReportsFailure_WhenTheUpdaterRefuses()
        {
            // state is a file path that was never created as a folder, so this path cannot be
            // written. The start then reports int.MaxValue, as a uint, with false.
            Environment.SetEnvironmentVariable("DATAPROTECTION_STATE", Path.Combine(state, "no-such-folder", "state"));

            Assert.Equal(((uint)int.MaxValue, false), DataProtectionHelper.StartDataProtectionSrv());
        }
    }
}
