namespace Obrotro.EngineUI.App;

using System.Collections.Generic;
using System.Globalization;
using Obrotro.IcaTelemetry;
using Obrotro.Settings.Library;

public static class MultiMonitorEventLogger
{
    // CDF Event Keys
    private static readonly string[] MultiMonitorPnpEventKeys =
    {
        "sessionId",
        "originCount",
        "currentCount",
        "plugInOrOut"
    };

    /// <summary>
    /// Order must match the first four values built in LogMultiMonitorDesktopModeChangeEventToTap.
    /// </summary>
    private static readonly string[] MultiMonitorDesktopModeChangeEventKeys =
    {
        "sessionId",
        "displayCount",
        "usedCount",
        "isFullScreen"
    };

    /// <summary>
    /// Send the CDF event when the Multi Monitor PnP event.
    /// </summary>
    public static void LogMultiMonitorPnpEventToTap(int oldDisplayCount, int newDisplayCount)
    {
        // Values must stay in the same order as MultiMonitorPnpEventKeys, since keys and values
        // are paired by position. Equal counts are reported as "Out", e.g. 2 to 2.
        TelemetryHelper.LogEvent(
            MultiMonitorPnpEventKeys,
            new[]
            {
                App.Parameters.TransactionId,
                oldDisplayCount.ToString(CultureInfo.InvariantCulture),
                newDisplayCount.ToString(CultureInfo.InvariantCulture),
                (newDisplayCount > oldDisplayCount ? "In" : "Out")
            },
            "domain",
            "Feature.AppExperience.MultiMonitor.PnP");
    }

    /// <summary>
    /// Logs multi-monitor desktop mode change event to TAP (Telemetry and Analytics Platform).
    /// Captures screen dimensions and fullscreen button configuration during display changes.
    /// </summary>
    /// <param name="displayCount">Number of available monitors detected.</param>
    /// <param name="usedCount">Number of monitors actually used by the session.</param>
    /// <param name="isFullScreen">True if session is in fullscreen mode, false otherwise.</param>
    /// <param name="boundRectWidth">Optional width of the session window's bounding rectangle.</param>
    /// <param name="boundRectHeight">Optional height of the session window's bounding rectangle.</param>
    /// <param name="fullscreenMode">Optional fullscreen mode configuration: <see cref="FullscreenMode"/>. 
    /// FullscreenMode.FullscreenOnIntersectedDisplays → "MultiMonitor.Fullscreen"
    /// FullscreenMode.FullscreenOnAllDisplays → "MultiMonitor.ExtendToAll"
    /// FullscreenMode.CustomLayout → "MultiMonitor.CustomLayout"
    /// Any other value → no value logged</param>
    public static void LogMultiMonitorDesktopModeChangeEventToTap(
        int displayCount,
        int usedCount,
        bool isFullScreen,
        int? boundRectWidth = null,
        int? boundRectHeight = null,
        FullscreenMode? fullscreenMode = null)
    {
        // The key list is copied so optional keys can be appended without altering the shared
        // static array.
        var keys = new List<string>(MultiMonitorDesktopModeChangeEventKeys);
        var values = new List<string>
        {
            App.Parameters.TransactionId,
            displayCount.ToString(CultureInfo.InvariantCulture),
            usedCount.ToString(CultureInfo.InvariantCulture),
            isFullScreen.ToString().ToLowerInvariant()
        };

        // Each optional key is added together with its value, which keeps the two lists the same
        // length and aligned.
        if (boundRectWidth.HasValue)
        {
            keys.Add("boundRectWidth");
            values.Add(boundRectWidth.Value.ToString(CultureInfo.InvariantCulture));
        }

        if (boundRectHeight.HasValue)
        {
            keys.Add("boundRectHeight");
            values.Add(boundRectHeight.Value.ToString(CultureInfo.InvariantCulture));
        }

        if (fullscreenMode.HasValue)
        {
            // Unmapped modes map to an empty string, which the check below drops, so no
            // fullScreenButton key is sent for them.
            string fullscreenButton = fullscreenMode.Value switch
            {
                FullscreenMode.FullscreenOnIntersectedDisplays => "MultiMonitor.Fullscreen",
                FullscreenMode.FullscreenOnAllDisplays => "MultiMonitor.ExtendToAll",
                FullscreenMode.CustomLayout => "MultiMonitor.CustomLayout",
                _ => ""
            };

            if (!string.IsNullOrEmpty(fullscreenButton))
            {
                keys.Add("fullScreenButton");
                values.Add(fullscreenButton);
            }
        }

        // With no optional arguments only the four base pairs are sent, for example sessionId,
        // displayCount "2", usedCount "1" and isFullScreen "false".
        TelemetryHelper.LogEvent(
            keys.ToArray(),
            values.ToArray(),
            "domain",
            "Feature.AppExperience.MultiMonitor");
    }
}
