/*
 * Tests the GlobalSettings extension methods that decide whether the toolbar offers fullscreen and
 * multi-monitor support and whether CSI notifications are on. Each test writes policy values in
 * the user and machine hives or the desktop viewer key, builds a GlobalSettings and asserts the
 * results. Dispose deletes both toolbar policy keys, the user CSI policy key and the viewer value,
 * so every test starts from the defaults.
 */
using System;
using Microsoft.Win32;
using Obrotro.Settings.Library;
using Xunit;

namespace Obrotro.EngineUI.App.Tests
{
    /// <summary>
    /// Which viewer features the toolbar offers, from the global settings and the toolbar policy.
    /// </summary>
    public class GlobalSettingsExtensionsTests : IDisposable
    {
        private const string ToolbarPolicy = @"SOFTWARE\Policies\Obrotro\ICA Client\Toolbar";
        private const string CsiPolicy = @"SOFTWARE\Policies\Obrotro\ICA Client\CSI";
        private const string ViewerKey = @"Software\Obrotro\XenDesktop\DesktopViewer";

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ToolbarPolicy, false);
            Registry.LocalMachine.DeleteSubKeyTree(ToolbarPolicy, false);
            Registry.CurrentUser.DeleteSubKeyTree(CsiPolicy, false);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ViewerKey, true))
            {
                key?.DeleteValue("UseAllMonitorsWhenMaximizing", false);
            }
        }

        [Fact]
        public void ToolbarOptionsAreOnUntilAPolicyTurnsThemOff_CsiNotificationsTheOtherWay()
        {
            // With none of the keys present, both toolbar options are on and CSI notifications are
            // off.
            var settings = new GlobalSettings();
            Assert.True(settings.IsFullscreenSupportEnabled());
            Assert.True(settings.IsMultiMonitorSupportEnabled());
            Assert.False(settings.IsCSINotificationsEnabled());

            using (RegistryKey user = Registry.CurrentUser.CreateSubKey(ToolbarPolicy))
            {
                user.SetValue("Fullscreen", "false");
                // The user policy turns each option off with a different value kind, the string
                // "false" and the DWord 0, so both kinds are read.
                user.SetValue("MultiMonitor", 0, RegistryValueKind.DWord);
            }

            using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(ToolbarPolicy))
            {
                // Machine Fullscreen 1 outweighs the user's "false", so fullscreen stays on while
                // multi-monitor, set only in the user hive, turns off.
                machine.SetValue("Fullscreen", 1, RegistryValueKind.DWord);
            }

            using (RegistryKey user = Registry.CurrentUser.CreateSubKey(CsiPolicy))
            {
                // CSI notifications go the other way: off by default and turned on by the string
                // "true".
                user.SetValue("enableCsiNotifications", "true");
            }

            settings = new GlobalSettings();
            Assert.True(settings.IsFullscreenSupportEnabled());
            Assert.False(settings.IsMultiMonitorSupportEnabled());
            Assert.True(settings.IsCSINotificationsEnabled());
        }

        [Fact]
        public void MultiMonitorSupportIsOff_WhenMaximizingAlwaysUsesAllMonitors()
        {
            using (RegistryKey viewer = Registry.CurrentUser.CreateSubKey(ViewerKey))
            {
                // A DWord of 1 here switches multi-monitor support off with no toolbar policy set.
                viewer.SetValue("UseAllMonitorsWhenMaximizing", 1, RegistryValueKind.DWord);
            }

            Assert.False(new GlobalSettings().IsMultiMonitorSupportEnabled());
            // An extension method can be called on a null reference; with this viewer value set,
            // it also returns false.
            Assert.False(((GlobalSettings)null).IsMultiMonitorSupportEnabled());
        }
    }
}
