/*
 * Tests the telemetry lines that MultiMonitorEventLogger and TelemetryHelper.LogEvent write to the
 * sink file. The constructor points the ICATELEMETRY_SINK environment variable at a unique temp
 * file and sets App.Parameters, whose TransactionId "tx-42" comes back as sessionId in each event.
 * Each test logs one or more events and reads the file back with one JSON object per line, in the
 * order logged. Dispose deletes the file.
 */
using System;
using System.IO;
using Obrotro.EngineUI.App;
using Obrotro.IcaTelemetry;
using Obrotro.Settings.Library;
using Xunit;

namespace Obrotro.EngineUI.App.Tests
{
    /// <summary>
    /// The multi-monitor telemetry events as the telemetry service (stubs/ICATelemetryWrapper)
    /// records them in its sink file.
    /// </summary>
    public class MultiMonitorEventLoggerTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps one test's lines out of another's file.
        /// </summary>
        private readonly string sink = Path.Combine(Path.GetTempPath(), "telemetry-" + Guid.NewGuid().ToString("N") + ".jsonl");

        public MultiMonitorEventLoggerTests()
        {
            // The variable is process-wide, so the most recently built test instance decides where
            // all events go.
            Environment.SetEnvironmentVariable("ICATELEMETRY_SINK", sink);
            App.Parameters = new AppParameters { TransactionId = "tx-42" };
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file was never written, as in a test that logs
            // nothing.
            File.Delete(sink);
        }

        /// <summary>
        /// An empty array when nothing was logged lets count and Single checks run without a file.
        /// </summary>
        private string[] Events() => File.Exists(sink) ? File.ReadAllLines(sink) : new string[0];

        [Fact]
        public void PnpEvent_ReportsTheCountsAndWhetherAMonitorWasPluggedInOrOut()
        {
            MultiMonitorEventLogger.LogMultiMonitorPnpEventToTap(1, 2);
            // Going from 1 to 2 monitors is reported as "In"; equal counts, 2 and 2, are reported
            // as "Out", so only a growing count counts as plugged in.
            MultiMonitorEventLogger.LogMultiMonitorPnpEventToTap(2, 2);

            Assert.Equal(new[]
            {
                "{\"domain\":\"domain\",\"type\":\"Feature.AppExperience.MultiMonitor.PnP\",\"properties\":{\"sessionId\":\"tx-42\",\"originCount\":\"1\",\"currentCount\":\"2\",\"plugInOrOut\":\"In\"}}",
                "{\"domain\":\"domain\",\"type\":\"Feature.AppExperience.MultiMonitor.PnP\",\"properties\":{\"sessionId\":\"tx-42\",\"originCount\":\"2\",\"currentCount\":\"2\",\"plugInOrOut\":\"Out\"}}",
            }, Events());
        }

        [Fact]
        public void DesktopModeEvent_AddsTheBoundsAndTheFullscreenButton()
        {
            // All numbers and the bool are written as strings, and FullscreenOnAllDisplays is
            // named "MultiMonitor.ExtendToAll".
            MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(3, 2, true, 3840, 1080, FullscreenMode.FullscreenOnAllDisplays);

            Assert.Equal(
                "{\"domain\":\"domain\",\"type\":\"Feature.AppExperience.MultiMonitor\",\"properties\":{\"sessionId\":\"tx-42\",\"displayCount\":\"3\",\"usedCount\":\"2\",\"isFullScreen\":\"true\",\"boundRectWidth\":\"3840\",\"boundRectHeight\":\"1080\",\"fullScreenButton\":\"MultiMonitor.ExtendToAll\"}}",
                Assert.Single(Events()));
        }

        [Fact]
        public void DesktopModeEvent_NamesEachSingleMode_AndLeavesOutCombinedModesAndMissingValues()
        {
            MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(2, 1, false);
            MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(2, 1, true, fullscreenMode: FullscreenMode.FullscreenOnIntersectedDisplays);
            MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(2, 2, true, boundRectHeight: 900, fullscreenMode: FullscreenMode.CustomLayout);
            // Trace: the first call has no optional values, so only four properties are written;
            // IntersectedDisplays alone is named "MultiMonitor.Fullscreen"; the third passes a
            // height without a width, so only boundRectHeight appears; the combined flags match no
            // single name, so no button is written.
            MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(2, 2, true, fullscreenMode: FullscreenMode.FullscreenOnIntersectedDisplays | FullscreenMode.CustomLayout);

            string[] events = Events();
            Assert.Equal(4, events.Length);
            Assert.EndsWith("\"properties\":{\"sessionId\":\"tx-42\",\"displayCount\":\"2\",\"usedCount\":\"1\",\"isFullScreen\":\"false\"}}", events[0]);
            Assert.EndsWith("\"isFullScreen\":\"true\",\"fullScreenButton\":\"MultiMonitor.Fullscreen\"}}", events[1]);
            Assert.EndsWith("\"isFullScreen\":\"true\",\"boundRectHeight\":\"900\",\"fullScreenButton\":\"MultiMonitor.CustomLayout\"}}", events[2]);
            Assert.EndsWith("\"isFullScreen\":\"true\"}}", events[3]);
        }

        [Fact]
        public void LogEvent_SendsNothingWhenNamesAndValuesDoNotPair()
        {
            Assert.Equal(TelemetryError.TELEMETRY_ERROR_FAILURE, TelemetryHelper.LogEvent(new[] { "a", "b" }, new[] { "1" }, "domain"));
            Assert.Equal(TelemetryError.TELEMETRY_ERROR_SUCCESS, TelemetryHelper.LogEvent(new string[0], new string[0], "d", "t"));
            Assert.Equal("{\"domain\":\"d\",\"type\":\"t\",\"properties\":{}}", Assert.Single(Events()));
        }
    }
}
