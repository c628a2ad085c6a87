/*
 * Tests drive each redirection manager through a SessionEngine, which holds a Controller for one
 * session id and the engine-side ends of the managers' channels (Usb, Ime, Input, Webcam, Prompt).
 * Start makes an engine with a new session id and adds managers by category. A test takes a
 * manager from Controller.GetManager, calls it, and checks the engine-side state, polling with
 * Eventually, WaitActive or WaitOpen where a change has to travel over a pipe. The using block
 * disposes each engine. Settings objects are wrapped with Set and read with Get, and the last test
 * checks AccessSettings' bit packing without an engine.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.ArtificialMonitorLayout;
using Obrotro.RedirectionManager.Manager.Display;
using Obrotro.RedirectionManager.Manager.Input;
using Obrotro.RedirectionManager.Manager.LocalIME;
using Obrotro.RedirectionManager.Manager.Security;
using Obrotro.RedirectionManager.Manager.Usb;
using RedirectionManagerHost;
using Xunit;

namespace Obrotro.RedirectionManager.Tests
{
    /// <summary>
    /// Each job as the session engine (the example in stubs/RedirectionManagerHost) drives it: the
    /// Controller, the managers and their named pipes to the engine's virtual channels.
    /// </summary>
    public class RedirectionManagerTests
    {
        /// <summary>
        /// Interlocked.Increment makes the first id 101 and gives every engine in the run its own
        /// id.
        /// </summary>
        static int nextSession = 100;

        static SessionEngine Start(params ManagerCategory[] categories)
        {
            var engine = new SessionEngine(Interlocked.Increment(ref nextSession), null);
            foreach (ManagerCategory category in categories)
            {
                engine.AddManager(category);
            }
            return engine;
        }

        /// <summary>
        /// SpinUntil returns false after 10 seconds, so Assert.True fails instead of the test
        /// hanging.
        /// </summary>
        static bool Eventually(Func<bool> condition) => SpinWait.SpinUntil(condition, 10000);

        static IUsbManager StartUsb(SessionEngine engine)
        {
            engine.AddManager(ManagerCategory.USB);
            // The manager is returned only after the engine reports USB active, so the test's
            // first call follows activation.
            Assert.True(engine.WaitActive(ManagerCategory.USB));
            return (IUsbManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.USB);
        }

        /// <summary>
        /// Each call lists afresh, so it sees the current connection status; Single throws if the
        /// id is missing or appears twice.
        /// </summary>
        static UsbDevice Listed(IUsbManager usb, string id) => usb.ListDevices().Cast<UsbDevice>().Single(d => d.DeviceId == id);

        [Fact]
        public void Controller_AddsGetsAndRemovesManagers_WithTheirEvents()
        {
            using (SessionEngine engine = Start(ManagerCategory.USB, ManagerCategory.LocalIME, ManagerCategory.Display))
            {
                IController controller = engine.Controller;
                Assert.IsType<DisplayManager>(controller.GetManager(engine.SessionId, ManagerCategory.Display));
                // A session id the Controller doesn't hold gets null, not another session's
                // manager.
                Assert.Null(controller.GetManager(engine.SessionId + 1, ManagerCategory.Display));
                Assert.True(engine.WaitActive(ManagerCategory.USB));
                Assert.True(engine.WaitActive(ManagerCategory.LocalIME));
                Assert.Contains("USB active", engine.Events);

                controller.RemoveManager(engine.SessionId, ManagerCategory.USB);
                Assert.Null(controller.GetManager(engine.SessionId, ManagerCategory.USB));
                // Removal is checked without polling: the manager is gone and "USB stopped" is
                // logged by the time RemoveManager returns.
                Assert.Contains("USB stopped", engine.Events);

                // RemoveAll clears the two remaining categories at once.
                controller.RemoveAll();
                Assert.Null(controller.GetManager(engine.SessionId, ManagerCategory.LocalIME));
                Assert.Null(controller.GetManager(engine.SessionId, ManagerCategory.Display));
                Assert.Contains("LocalIME stopped", engine.Events);
            }
        }

        [Fact]
        public void Usb_ListsAttachesAndReleasesDevices()
        {
            using (SessionEngine engine = Start())
            {
                IUsbManager usb = StartUsb(engine);
                usb.StoreSettings(Settings(UsbInsertionAction.Ignore, UsbInsertionAction.Ignore));
                // Plugging only after the engine shows Ignore keeps the devices from being
                // connected or prompted under the earlier setting.
                Assert.True(Eventually(() => engine.Usb.NewDevices == "Ignore"));
                engine.Usb.Plug(new HostUsbDevice { Id = "1-4", Name = "Smart Card Reader" });
                engine.Usb.Plug(new HostUsbDevice { Id = "1-2", Name = "Keyboard" });

                // Devices come back ordered by id: plugged as 1-4 then 1-2, listed as 1-2 then
                // 1-4.
                Assert.Equal(new[] { "1-2", "1-4" }, usb.ListDevices().Cast<UsbDevice>().Select(d => d.DeviceId));
                Assert.False(usb.AreDevicesAttached());

                usb.AttachDevice(Listed(usb, "1-4"));
                Assert.True(Eventually(() => engine.Usb.Find("1-4").Connection == "ThisSession"));
                // Once the engine shows the attach, a fresh listing reports ThisSession and
                // AreDevicesAttached turns true.
                Assert.Equal(UsbDeviceConnectionStatus.ThisSession, Listed(usb, "1-4").ConnectionStatus);
                Assert.True(usb.AreDevicesAttached());

                usb.SetRedirectionMode(Listed(usb, "1-4"), false);
                // Passing false clears the device's Generic flag on the engine side.
                Assert.True(Eventually(() => !engine.Usb.Find("1-4").Generic));

                usb.ReleaseDevice(Listed(usb, "1-4"));
                // Releasing returns the device to Local, and with none attached AreDevicesAttached
                // is false again.
                Assert.True(Eventually(() => engine.Usb.Find("1-4").Connection == "Local"));
                Assert.False(usb.AreDevicesAttached());

                // The engine's last device unplugged: its list is empty.
                engine.Usb.Unplug("1-2");
                engine.Usb.Unplug("1-4");
                // The empty list is read at once, with no polling, after the unplugs.
                Assert.Empty(usb.ListDevices());
            }
        }

        [Fact]
        public void Usb_AutoConnectMode_IsStoredAndConnectsNewDevices()
        {
            using (SessionEngine engine = Start())
            {
                IUsbManager usb = StartUsb(engine);
                Assert.True(usb.StoreSettings(Settings(UsbInsertionAction.Always, UsbInsertionAction.Ask)));

                // Get returns both actions as stored, new and existing devices kept apart.
                UsbSettingsData read = usb.RetrieveSettings().Get();
                Assert.Equal(UsbInsertionAction.Always, read.NewDevices);
                Assert.Equal(UsbInsertionAction.Ask, read.ExistingDevices);

                engine.Usb.Plug(new HostUsbDevice { Id = "2-1", Name = "Scanner" });
                // With Always for new devices, the fresh device is connected as soon as it is
                // listed, and Prompt.Shown stays 0.
                Assert.Equal(UsbDeviceConnectionStatus.ThisSession, Listed(usb, "2-1").ConnectionStatus);
                Assert.Equal(0, engine.Prompt.Shown);
            }
        }

        [Fact]
        public void Usb_InsertList_IsPromptedAndAnsweredBack()
        {
            using (SessionEngine engine = Start())
            {
                IUsbManager usb = StartUsb(engine);
                engine.Usb.Plug(new HostUsbDevice { Id = "3-1", Name = "Token" });
                // No settings were stored here, and the plug leads to exactly one prompt.
                Assert.True(Eventually(() => engine.Prompt.Shown == 1));

                UsbDevice[] inserts = usb.GetInsertList().Cast<UsbDevice>().ToArray();
                Assert.Equal("Token", Assert.Single(inserts).DisplayName);
                inserts[0].Attach = true;
                // The answer goes back in two steps: SetInsertList keeps the edited entries with
                // Attach set, SendInsertList sends them; afterwards GetInsertList is null.
                usb.SetInsertList(inserts);
                usb.SendInsertList();

                Assert.True(Eventually(() => engine.Usb.Find("3-1").Connection == "ThisSession"));
                Assert.Null(usb.GetInsertList());
            }
        }

        [Fact]
        public void Usb_ReconnectsAfterTheChannelDrops()
        {
            using (SessionEngine engine = Start())
            {
                IUsbManager usb = StartUsb(engine);
                engine.Usb.Plug(new HostUsbDevice { Id = "4-1", Name = "Pen" });

                // Closing the engine's end of the channel makes the manager log "USB inactive" and
                // then come back active, still listing the device plugged before the drop.
                engine.Usb.Close();

                Assert.True(Eventually(() => engine.Events.Contains("USB inactive")));
                Assert.True(engine.WaitActive(ManagerCategory.USB));
                Assert.Equal("Pen", Listed(usb, "4-1").DisplayName);
            }
        }

        [Fact]
        public void Input_RelativeMouseSettings_AreStoredAndRead()
        {
            using (SessionEngine engine = Start(ManagerCategory.Input))
            {
                // Input is waited on with WaitOpen on its channel rather than WaitActive.
                Assert.True(engine.WaitOpen(engine.Input));
                // Host support is reported apart from the user's choice: with HostSupported false,
                // the engine still gets EnableRelativeMouse true, but RelativeMouseSupportedByHost
                // reads false.
                engine.Input.HostSupported = false;
                var input = (IInputManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.Input);
                var settings = new InputSettings();
                settings.Set(new RelativeMouseSettings { RelativeMouseEnabledByUser = true, ScaleMouseInput = true });

                Assert.True(input.StoreSettings(settings));
                RelativeMouseSettings read = input.RetrieveSettings().Get();

                Assert.True(engine.Input.EnableRelativeMouse);
                Assert.True(read.RelativeMouseEnabledByUser);
                Assert.True(read.ScaleMouseInput);
                Assert.False(read.ConstrainToWindow);
                Assert.False(read.RelativeMouseSupportedByHost);
                Assert.True(read.RelativeMouseSuppportedByFeature);
            }
        }

        [Fact]
        public void LocalIme_ModeIsStoredAndRead()
        {
            using (SessionEngine engine = Start(ManagerCategory.LocalIME))
            {
                Assert.True(engine.WaitActive(ManagerCategory.LocalIME));
                var ime = (ILocalIMEManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.LocalIME);
                var settings = new LocalIMESettings();
                settings.Set(new LocalIMESettingsData { IMEMode = LocalIMEMode.Buffered });

                Assert.True(ime.StoreSettings(settings));
                LocalIMESettingsData read = ime.RetrieveSettings().Get();

                // The mode reaches the engine as the text "Buffered", and IMEPageShownMode reads
                // Yes without being set.
                Assert.Equal("Buffered", engine.Ime.Mode);
                Assert.Equal(LocalIMEMode.Buffered, read.IMEMode);
                Assert.Equal(IMEPageShownMode.Yes, read.IMEPageShownMode);
            }
        }

        [Fact]
        public void LocalIme_ReplyWithAnUnknownMode_DoesNotBlockLaterRetrieves()
        {
            using (SessionEngine engine = Start(ManagerCategory.LocalIME))
            {
                Assert.True(engine.WaitActive(ManagerCategory.LocalIME));
                var ime = (ILocalIMEManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.LocalIME);
                // Lowercase "buffered" is not a mode the manager knows.
                engine.Ime.Mode = "buffered";

                // RetrieveSettings runs on its own task so that a blocked call fails the test
                // after 15 seconds instead of hanging it.
                Assert.True(Task.Run(() => ime.RetrieveSettings()).Wait(15000));

                engine.Ime.Mode = "Seamless";
                Assert.True(engine.WaitActive(ManagerCategory.LocalIME));
                // After the engine goes back to "Seamless" and is active again, a later retrieve
                // returns Seamless.
                Assert.Equal(LocalIMEMode.Seamless, ime.RetrieveSettings().Get().IMEMode);
            }
        }

        [Fact]
        public void Webcam_BackgroundEffect_IsSetAndRead()
        {
            using (SessionEngine engine = Start(ManagerCategory.WC))
            {
                Assert.True(engine.WaitOpen(engine.Webcam));
                var webcam = (IWCManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.WC);
                Assert.False(webcam.GetBEffectEnable());

                // The change is seen both by GetBEffectEnable and on the engine right after the
                // call, with no polling.
                webcam.SetBEffectEnable(true);

                Assert.True(webcam.GetBEffectEnable());
                Assert.True(engine.Webcam.BackgroundEffect);
            }
        }

        [Fact]
        public void Display_Settings_GoThroughTheHostCallbacks()
        {
            using (SessionEngine engine = Start(ManagerCategory.Display))
            {
                var display = (IDisplayManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.Display);
                // Display starts at ActualSize, and ScaleToFit is read back after StoreSettings.
                Assert.Equal(DisplayMode.ActualSize, display.RetrieveSettings().Get().displayMode);
                var settings = new DisplaySettings();
                settings.Set(new DisplaySettingsData { displayMode = DisplayMode.ScaleToFit });

                Assert.True(display.StoreSettings(settings));

                Assert.Equal(DisplayMode.ScaleToFit, display.RetrieveSettings().Get().displayMode);
            }
        }

        [Fact]
        public void MonitorLayout_Settings_GoThroughTheHostCallbacks()
        {
            using (SessionEngine engine = Start(ManagerCategory.ArtificialMonitorLayout))
            {
                var layout = (IArtificialMonitorLayoutManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.ArtificialMonitorLayout);
                Assert.Equal(1, layout.RetrieveSettings().Get().ArtificialMonitorLayout.ArtificialMonitorCount);
                // Two monitors: 1920 by 1080 at DPI 96 at the origin, and 2560 by 1440 at DPI 144
                // starting at x 1920; the layout makes index 1 the primary.
                var monitors = new[] { new ArtificialMonitor(new RectangleF(0, 0, 1920, 1080), 96), new ArtificialMonitor(new RectangleF(1920, 0, 2560, 1440), 144) };
                var settings = new ArtificialMonitorLayoutSettings();
                settings.Set(new ArtificialMonitorLayoutSettingsData { ArtificialMonitorLayout = new ArtificialMonitorLayout(monitors, 1, true) });

                Assert.True(layout.StoreSettings(settings));

                ArtificialMonitorLayout read = layout.RetrieveSettings().Get().ArtificialMonitorLayout;
                Assert.Equal(2, read.ArtificialMonitorCount);
                Assert.Equal(1, read.PrimaryMonitor);
                Assert.Equal(144, read.ArtificialMonitors[1].DPI);
            }
        }

        [Fact]
        public void Access_Settings_GoThroughTheHostCallbacks()
        {
            // Each access category keeps its own setting: storing Read_Write for files leaves
            // audio at None.
            using (SessionEngine engine = Start(ManagerCategory.FileAccess, ManagerCategory.AudioAccess, ManagerCategory.TWAINAccess))
            {
                var file = (IAccessManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.FileAccess);
                var audio = (IAccessManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.AudioAccess);
                var settings = new AccessSettings { securitySetting = AccessSettings.icoSecuritySetting.Read_Write, Remember = true };

                Assert.True(file.StoreSettings(settings));

                // Access settings are cast directly, not unwrapped with Get as the other managers'
                // are.
                var read = (AccessSettings)file.RetrieveSettings();
                Assert.Equal(AccessSettings.icoSecuritySetting.Read_Write, read.securitySetting);
                Assert.True(read.Remember);
                Assert.Equal(AccessSettings.icoSecuritySetting.None, ((AccessSettings)audio.RetrieveSettings()).securitySetting);
            }
        }

        [Fact]
        public void PipeFraming_CarriesNonAsciiPayloadsBothWays()
        {
            using (SessionEngine engine = Start())
            {
                engine.Ime.LearnMoreUrl = "http://127.0.0.1/aide/clé-für-日本語";
                engine.AddManager(ManagerCategory.LocalIME);
                IUsbManager usb = StartUsb(engine);
                Assert.True(engine.WaitActive(ManagerCategory.LocalIME));

                // manager -> channel: the size header must count the UTF-8 bytes of the id
                engine.Usb.Plug(new HostUsbDevice { Id = "Gerät-ü€", Name = "Lecteur à puce" });
                // A UsbDevice built with only DeviceId is enough to attach; "Gerät-ü€" is 8
                // characters but 12 UTF-8 bytes, since ä and ü take two bytes each and € takes
                // three.
                usb.AttachDevice(new UsbDevice { DeviceId = "Gerät-ü€" });
                Assert.True(Eventually(() => engine.Usb.Find("Gerät-ü€").Connection == "ThisSession"));

                // channel -> manager
                var ime = (ILocalIMEManager)engine.Controller.GetManager(engine.SessionId, ManagerCategory.LocalIME);
                // Non-ASCII text set on the engine arrives unchanged in the manager's settings and
                // device names.
                Assert.Equal("http://127.0.0.1/aide/clé-für-日本語", ime.RetrieveSettings().Get().LearnMoreURL);
                Assert.Equal("Lecteur à puce", Listed(usb, "Gerät-ü€").DisplayName);
            }
        }

        [Fact]
        public void AccessSettings_PacksSettingAndRememberAndUnpacksTheFlags()
        {
            var settings = new AccessSettings { securitySetting = AccessSettings.icoSecuritySetting.Read, Remember = true };
            // Read with Remember packs to 5: Remember is 4, leaving 1 for Read.
            Assert.Equal(5, settings.GetAbsoluteValue());

            // Read back, 8 and 16 together clear Enabled and AllowPerisit, 4 sets Remember and 2
            // selects Read_Write.
            var disabled = new AccessSettings(8 | 16 | 4 | 2);
            Assert.False(disabled.Enabled);
            Assert.False(disabled.AllowPerisit);
            Assert.True(disabled.Remember);
            Assert.Equal(AccessSettings.icoSecuritySetting.Read_Write, disabled.securitySetting);
            // Enabled and AllowPerisit come from the host; only the user's choice is packed back.
            Assert.Equal(6, disabled.GetAbsoluteValue());

            // Zero leaves both host flags on, Remember off and the setting at Prompt.
            var plain = new AccessSettings(0);
            Assert.True(plain.Enabled);
            Assert.True(plain.AllowPerisit);
            Assert.False(plain.Remember);
            Assert.Equal(AccessSettings.icoSecuritySetting.Prompt, plain.securitySetting);
        }

        /// <summary>
        /// Wraps the pair of insertion actions for StoreSettings.
        /// </summary>
        static UsbSettings Settings(UsbInsertionAction newDevices, UsbInsertionAction existing)
        {
            var settings = new UsbSettings();
            settings.Set(new UsbSettingsData { NewDevices = newDevices, ExistingDevices = existing });
            return settings;
        }
    }
}
