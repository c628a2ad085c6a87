/*
 * Extension methods that read option flags from GlobalSettings, returning false whenever the
 * settings object or the needed section is null instead of throwing.
 */
using Obrotro.Settings.Library;

namespace Obrotro.EngineUI.App
{
    internal static class GlobalSettingsExtensions
    {
        public static bool IsFullscreenSupportEnabled(this GlobalSettings settings) =>
            settings?.Toolbar?.IsOptionEnabled("Fullscreen") == true;

        public static bool IsMultiMonitorSupportEnabled(this GlobalSettings settings)
        {
            if (settings?.Toolbar == null)
                return false;

            if (!settings.Toolbar.IsOptionEnabled("MultiMonitor"))
                return false;

            // Even with the toolbar option on, multi-monitor stays off in desktop lock mode or
            // when AlwaysUseAllMonitorsForMaximize is exactly true.
            bool enableMultiMonitor = !settings.DesktopLockMode &&
                                      settings.AlwaysUseAllMonitorsForMaximize != true;

            return enableMultiMonitor;
        }

        public static bool IsCSINotificationsEnabled(this GlobalSettings settings) =>
            settings?.CSINotification?.IsOptionEnabled("enableCsiNotifications") == true;
    }
}
