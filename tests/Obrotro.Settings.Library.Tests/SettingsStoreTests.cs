/*
 * Tests global, per-desktop and per-session viewer settings by writing through one instance and
 * reading back through a fresh one. Everything is stored under the DesktopViewer key, or in a
 * config file when ConfigFilePath names one. Each test instance gets its own desktop id, and
 * Dispose removes that subkey and the global values the tests write.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Obrotro.Settings.Library;
using Xunit;

namespace Obrotro.Settings.Library.Tests
{
    /// <summary>
    /// Global, per-desktop and per-session settings written and read back through the registry.
    /// </summary>
    public class SettingsStoreTests : IDisposable
    {
        private const string ViewerKey = @"Software\Obrotro\XenDesktop\DesktopViewer";
        /// <summary>
        /// The GUID in "N" form gives every test its own desktop subkey, so tests never see each
        /// other's values.
        /// </summary>
        private readonly string desktopId = "test-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // Passing false means a test that wrote nothing under its subkey does not throw here.
            Registry.CurrentUser.DeleteSubKeyTree(ViewerKey + @"\" + desktopId, false);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ViewerKey, true))
            {
                // These values sit directly under the viewer key rather than the desktop subkey,
                // so they are deleted one by one.
                foreach (string name in new[] { "DisableDisconnectWarning", "DisableICOFocusFix", "PreventAlwaysOnTopWindowPopover", "MonitorTable", "MonitorTable_Monitor[0]", "MonitorTable_Monitor[1]" })
                {
                    key?.DeleteValue(name, false);
                }
            }
        }

        [Fact]
        public void GlobalSettings_AreWrittenAndReadBack()
        {
            var settings = new GlobalSettings();
            // DisableICOFocusFix is expected to read as true before anything is written.
            Assert.True(settings.DisableICOFocusFix);

            settings.DisableDisconnectWarning = true;
            settings.PreventAlwaysOnTopWindowPopover = GlobalSettings.PREVENT_ALWAYS_ON_TOP_WINDOW_POPOVER_VALUE_ENABLED;

            // There is no Commit call here, so global settings must be persisted as each property
            // is set.
            var reread = new GlobalSettings();
            Assert.True(reread.DisableDisconnectWarning);
            Assert.Equal(GlobalSettings.PREVENT_ALWAYS_ON_TOP_WINDOW_POPOVER_VALUE_ENABLED, reread.PreventAlwaysOnTopWindowPopover);
            // The default survives the writes to the other values.
            Assert.True(reread.DisableICOFocusFix);
        }

        [Fact]
        public void PerDesktopSettings_AreCommittedAndReadBack()
        {
            var settings = new PerDesktopSettings(desktopId);
            // With nothing stored, the bounds are null and the fullscreen mode takes its default.
            Assert.Null(settings.WindowedBounds);
            Assert.Equal(FullscreenMode.FullscreenOnIntersectedDisplays, settings.MultiMonitorFullscreenMode);

            // A negative x, a window on a display left of the origin, must round-trip unchanged.
            settings.WindowedBounds = new Rectangle(-1920, 10, 1280, 720);
            settings.SessionSize = new Size(2560, 1440);
            settings.InternalWindowState = InternalWindowStates.MinimizedFromMaximized;
            settings.MultiMonitorFullscreenMode = FullscreenMode.CustomLayout;
            settings.DPI = 144;
            // Per-desktop values are only expected to persist after Commit.
            settings.Commit();

            var reread = new PerDesktopSettings(desktopId);
            Assert.Equal(new Rectangle(-1920, 10, 1280, 720), reread.WindowedBounds);
            Assert.Equal(new Size(2560, 1440), reread.SessionSize);
            Assert.Equal(InternalWindowStates.MinimizedFromMaximized, reread.InternalWindowState);
            Assert.Equal(FullscreenMode.CustomLayout, reread.MultiMonitorFullscreenMode);
            Assert.Equal(144, reread.DPI);
        }

        [Fact]
        public void PerDesktopSettings_GoToTheConfigFileTheAdministratorNames()
        {
            string configFile = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N") + ".xml");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ViewerKey))
            {
                // ConfigFilePath in the viewer key sends per-desktop settings to that XML file
                // instead of the registry.
                key.SetValue("ConfigFilePath", configFile);
            }

            try
            {
                var settings = new PerDesktopSettings(desktopId);
                settings.SessionSize = new Size(1600, 900);
                settings.InternalWindowState = InternalWindowStates.Windowed;
                settings.Commit();

                Assert.Equal(new Size(1600, 900), new PerDesktopSettings(desktopId).SessionSize);
                Assert.Contains("1600,900", File.ReadAllText(configFile));
                // The size is in the file and not in the desktop subkey, which shows the file
                // replaced the registry.
                Assert.Null(Registry.CurrentUser.OpenSubKey(ViewerKey + @"\" + desktopId)?.GetValue("SessionSize"));
            }
            finally
            {
                // Runs in finally, so a failed assertion cannot leave the redirect in place for
                // later tests.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ViewerKey, true))
                {
                    key.DeleteValue("ConfigFilePath", false);
                }

                File.Delete(configFile);
            }
        }

        [Fact]
        public void PerDesktopSettings_ReadTheOlderFullscreenModeName_AndIgnoreUnknownText()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ViewerKey + @"\" + desktopId))
            {
                // The lowercase older value name must still be read as FullscreenOnAllDisplays.
                key.SetValue("FullscreenMode", "fullscreenonalldisplays");
                key.SetValue("InternalFullscreenMode", "NoSuchMode");
                key.SetValue("InternalWindowState", "");
            }

            var settings = new PerDesktopSettings(desktopId);
            Assert.Equal(FullscreenMode.FullscreenOnAllDisplays, settings.MultiMonitorFullscreenMode);
            // Text that matches no mode falls back to the default, and empty text reads as null.
            Assert.Equal(FullscreenMode.FullscreenOnIntersectedDisplays, settings.InternalFullscreenMode);
            Assert.Null(settings.InternalWindowState);

            // Commit writes the preferred name, which then wins over the older one.
            settings.MultiMonitorFullscreenMode = FullscreenMode.CustomLayout;
            settings.Commit();
            Assert.Equal(FullscreenMode.CustomLayout, new PerDesktopSettings(desktopId).MultiMonitorFullscreenMode);
        }

        [Fact]
        public void ArtificialMonitorLayout_IsSavedAndLoaded_AndABadTableFallsBackToOneMonitor()
        {
            var settings = new PerDesktopSettings(desktopId);
            // Two side-by-side halves with DPI 96 and 144, with the second monitor (index 1) as
            // primary.
            settings.ArtificialMonitorLayout = new ArtificialMonitorLayout(
                new[] { new ArtificialMonitor(new RectangleF(0, 0, 0.5f, 1), 96), new ArtificialMonitor(new RectangleF(0.5f, 0, 0.5f, 1), 144) },
                1,
                true);
            settings.Commit();

            ArtificialMonitorLayout loaded = new PerDesktopSettings(desktopId).ArtificialMonitorLayout;
            Assert.True(loaded.SetLayout);
            Assert.Equal(2, loaded.ArtificialMonitorCount);
            Assert.Equal(1, loaded.PrimaryMonitor);
            Assert.Equal(new RectangleF(0.5f, 0, 0.5f, 1), loaded.ArtificialMonitors[1].LayoutRect);
            Assert.Equal(144f, loaded.ArtificialMonitors[1].DPI);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ViewerKey, true))
            {
                // Replaces monitor 1 with a rectangle that starts at -5 and spans 100, outside the
                // 0–1 fractions used above.
                key.SetValue("MonitorTable_Monitor[1]", "{-5,0,100,100}:{-5,0,100,100}:{96}");
            }

            // One bad entry rejects the whole table: the layout falls back to a single monitor
            // with SetLayout false.
            ArtificialMonitorLayout fallback = new PerDesktopSettings(desktopId).ArtificialMonitorLayout;
            Assert.False(fallback.SetLayout);
            Assert.Equal(1, fallback.ArtificialMonitorCount);
        }

        [Fact]
        public void DesktopSettings_StoreTheSessionsModesAndToolbar()
        {
            // A session id and desktop id together select where DesktopSettings stores its values.
            var settings = new DesktopSettings(4242, desktopId);
            Assert.Equal(DesktopMode.Windowed, settings.DesktopMode);
            Assert.Equal(DisplayMode.ChangingResolution, settings.DisplayMode);
            Assert.Null(settings.Toolbar_Fullscreen_Position);

            settings.DesktopMode = DesktopMode.Fullscreen;
            settings.Toolbar_Fullscreen_DockPosition = DockPosition.Left;
            settings.Toolbar_Windowed_Container = new Rectangle(5, 6, 700, 80);
            settings.MultiMonitor_NotificationAction = "Extend";
            // Setting null after "Extend" does not erase the stored action, as the reread shows.
            settings.MultiMonitor_NotificationAction = null;

            var reread = new DesktopSettings(4242, desktopId);
            Assert.Equal(DesktopMode.Fullscreen, reread.DesktopMode);
            Assert.Equal(DockPosition.Left, reread.Toolbar_Fullscreen_DockPosition);
            Assert.Equal(new Rectangle(5, 6, 700, 80), reread.Toolbar_Windowed_Container);
            Assert.Equal("Extend", reread.MultiMonitor_NotificationAction);

            // Clearing through the other instance is seen by the first one, so reads go back to
            // storage each time instead of using a cached value.
            reread.Toolbar_Windowed_Container = null;
            Assert.Null(settings.Toolbar_Windowed_Container);
        }

        [Fact]
        public void DesktopSettings_TellAnotherInstanceOfTheSessionThatTheDisplayModeChanged()
        {
            // Two instances with the same session and desktop ids stand for two instances of one
            // session.
            var listener = new DesktopSettings(4343, desktopId);
            var writer = new DesktopSettings(4343, desktopId);
            // The handler may run on another thread, so a reset event tells the test when it has
            // fired.
            var received = new ManualResetEventSlim();
            DisplayMode seen = DisplayMode.Unknown;
            DesktopSettings.SettingsChangedEventHandler<DisplayMode> handler = (sender, args) =>
            {
                seen = args.Value;
                received.Set();
            };

            listener.DisplayModeChanged += handler;
            try
            {
                writer.DisplayMode = DisplayMode.ActualSize;
                Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(DisplayMode.ActualSize, seen);
            }
            finally
            {
                // The handler is removed in finally so it does not outlive the test.
                listener.DisplayModeChanged -= handler;
            }
        }

        [Fact]
        public void DesktopSettings_WithoutSessionOrUniqueId_KeepDefaultsAndIgnoreWrites()
        {
            // Session 0 with a null id has nowhere to store values, so the write is dropped and
            // the default remains.
            var settings = new DesktopSettings(0, null);
            settings.DesktopMode = DesktopMode.Fullscreen;
            Assert.Equal(DesktopMode.Windowed, settings.DesktopMode);

            // With no event to wait on, a listener hears nothing (it is not called over and over).
            int calls = 0;
            // Interlocked keeps the count correct if the handler fires on another thread.
            DesktopSettings.SettingsChangedEventHandler<DesktopMode> handler = (sender, args) => Interlocked.Increment(ref calls);
            settings.DesktopModeChanged += handler;
            // Waiting 300 ms gives any repeated firing time to show up in the count.
            Thread.Sleep(300);
            settings.DesktopModeChanged -= handler;
            Assert.Equal(0, calls);
        }
    }
}
