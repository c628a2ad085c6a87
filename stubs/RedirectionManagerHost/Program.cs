// Stand-in for the session engine: a console that starts one session's redirection managers and
// lets the user drive them the way the engine's UI (menus, settings pages) calls them through COM.
// One command per line on standard input; "help" lists them.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Display;
using Obrotro.RedirectionManager.Manager.Input;
using Obrotro.RedirectionManager.Manager.LocalIME;
using Obrotro.RedirectionManager.Manager.Security;
using Obrotro.RedirectionManager.Manager.Usb;
using Obrotro.RedirectionManager.Manager.WC;

namespace RedirectionManagerHost
{
    public static class Program
    {
        const string Help = @"commands:
  managers                          list the managers of the session and whether they are active
  add <category> | remove <category> | removeall
  usb plug <id> <name...> | usb unplug <id>      a device is plugged into / unplugged from this machine
  usb list | usb attach <id> | usb release <id> | usb generic <id> <true|false>
  usb settings | usb settings <Always|Ask|Ignore new> <Always|Ask|Ignore existing>
  usb inserts | usb answer <id> <yes|no>... | usb send
  input | input <enable> <constrain> <scale>      (true/false each)
  ime | ime <Off|Buffered|Seamless>
  webcam | webcam <true|false>     background effect
  display | display <ScaleToFit|ActualSize|ChangingResolution>
  layout | layout <width>x<height>@<dpi>...
  access <FileAccess|AudioAccess|TWAINAccess> [<value>]
  events | quit";

        public static int Main(string[] args)
        {
            int sessionId = args.Where(a => a != "-trace").Select(int.Parse).DefaultIfEmpty(1).First();
            if (args.Contains("-trace"))
            {
                Trace.Listeners.Add(new TextWriterTraceListener(Console.Error));
            }

            using (var engine = new SessionEngine(sessionId, line => Console.WriteLine("  [engine] " + line)))
            {
                foreach (ManagerCategory category in Enum.GetValues(typeof(ManagerCategory)))
                {
                    engine.AddManager(category);
                }
                Console.WriteLine($"session {sessionId}: managers added; waiting for the channels");
                engine.WaitActive(ManagerCategory.USB);
                engine.WaitActive(ManagerCategory.LocalIME);
                Console.WriteLine(Help);

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    if (words[0] == "quit")
                    {
                        break;
                    }
                    try
                    {
                        Console.WriteLine(Run(engine, words));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("error: " + e.Message);
                    }
                }
            }
            return 0;
        }

        public static string Run(SessionEngine engine, string[] w)
        {
            IController controller = engine.Controller;
            int id = engine.SessionId;
            switch (w[0])
            {
                case "help":
                    return Help;
                case "managers":
                    return string.Join(Environment.NewLine, Enum.GetValues(typeof(ManagerCategory)).Cast<ManagerCategory>()
                        .Select(c => (c, m: controller.GetManager(id, c))).Where(x => x.m != null)
                        .Select(x => $"{x.c}: {(x.m.IsActive() ? "active" : "inactive")}"));
                case "add":
                    return engine.AddManager(Category(w[1])) != null ? "added" : "not added";
                case "remove":
                    engine.RemoveManager(Category(w[1]));
                    return "removed";
                case "removeall":
                    controller.RemoveAll();
                    return "removed all";
                case "events":
                    return string.Join(Environment.NewLine, engine.Events);
                case "usb":
                    return Usb(engine, Manager<IUsbManager>(engine, ManagerCategory.USB), w);
                case "input":
                {
                    var input = Manager<IInputManager>(engine, ManagerCategory.Input);
                    if (w.Length > 3)
                    {
                        var settings = new InputSettings();
                        settings.Set(new RelativeMouseSettings { RelativeMouseEnabledByUser = bool.Parse(w[1]), ConstrainToWindow = bool.Parse(w[2]), ScaleMouseInput = bool.Parse(w[3]) });
                        input.StoreSettings(settings);
                    }
                    RelativeMouseSettings m = input.RetrieveSettings().Get();
                    return $"relative mouse: host {m.RelativeMouseSupportedByHost}, feature {m.RelativeMouseSuppportedByFeature}, enabled {m.RelativeMouseEnabledByUser}, constrain {m.ConstrainToWindow}, scale {m.ScaleMouseInput}";
                }
                case "ime":
                {
                    var ime = Manager<ILocalIMEManager>(engine, ManagerCategory.LocalIME);
                    if (w.Length > 1)
                    {
                        var settings = new LocalIMESettings();
                        settings.Set(new LocalIMESettingsData { IMEMode = (LocalIMEMode)Enum.Parse(typeof(LocalIMEMode), w[1]) });
                        ime.StoreSettings(settings);
                    }
                    LocalIMESettingsData d = ime.RetrieveSettings().Get();
                    return $"local IME: {d.IMEMode}, page shown {d.IMEPageShownMode}, learn more {d.LearnMoreURL}";
                }
                case "webcam":
                {
                    var webcam = Manager<IWCManager>(engine, ManagerCategory.WC);
                    if (w.Length > 1)
                    {
                        webcam.SetBEffectEnable(bool.Parse(w[1]));
                    }
                    return "background effect: " + webcam.GetBEffectEnable();
                }
                case "display":
                {
                    var display = Manager<IDisplayManager>(engine, ManagerCategory.Display);
                    if (w.Length > 1)
                    {
                        var settings = new DisplaySettings();
                        settings.Set(new DisplaySettingsData { displayMode = (DisplayMode)Enum.Parse(typeof(DisplayMode), w[1]) });
                        display.StoreSettings(settings);
                    }
                    return "display mode: " + display.RetrieveSettings().Get().displayMode;
                }
                case "layout":
                {
                    var layout = Manager<IArtificialMonitorLayoutManager>(engine, ManagerCategory.ArtificialMonitorLayout);
                    if (w.Length > 1)
                    {
                        float x = 0;
                        var monitors = w.Skip(1).Select(m =>
                        {
                            string[] p = m.Split('x', '@');
                            var monitor = new ArtificialMonitor(new RectangleF(x, 0, float.Parse(p[0]), float.Parse(p[1])), float.Parse(p[2]));
                            x += float.Parse(p[0]);
                            return monitor;
                        }).ToArray();
                        var settings = new Obrotro.RedirectionManager.Manager.ArtificialMonitorLayout.ArtificialMonitorLayoutSettings();
                        settings.Set(new ArtificialMonitorLayoutSettingsData { ArtificialMonitorLayout = new ArtificialMonitorLayout(monitors, 0, true) });
                        layout.StoreSettings(settings);
                    }
                    ArtificialMonitorLayout l = layout.RetrieveSettings().Get().ArtificialMonitorLayout;
                    return $"{l.ArtificialMonitorCount} monitor(s), primary {l.PrimaryMonitor}: "
                           + string.Join(", ", l.ArtificialMonitors.Select(m => $"{m.LayoutRect} @{m.DPI}"));
                }
                case "access":
                {
                    var access = Manager<IAccessManager>(engine, Category(w[1]));
                    if (w.Length > 2)
                    {
                        access.StoreSettings(new AccessSettings(int.Parse(w[2])));
                    }
                    var a = (AccessSettings)access.RetrieveSettings();
                    return $"{w[1]}: {a.securitySetting}, remember {a.Remember}, enabled {a.Enabled}, value {a.GetAbsoluteValue()}";
                }
            }
            return "unknown command (help)";
        }

        static string Usb(SessionEngine engine, IUsbManager usb, string[] w)
        {
            switch (w.Length > 1 ? w[1] : "list")
            {
                case "plug":
                    int shown = engine.Prompt.Shown;
                    engine.Usb.Plug(new HostUsbDevice { Id = w[2], Name = string.Join(" ", w.Skip(3)) });
                    if (engine.Usb.NewDevices == "Ask")
                    {
                        SpinWait.SpinUntil(() => engine.Prompt.Shown != shown, 5000);
                    }
                    return "plugged";
                case "unplug":
                    return engine.Usb.Unplug(w[2]) ? "unplugged" : "no device " + w[2];
                case "list":
                    IUsbDevice[] devices = usb.ListDevices();
                    return devices == null ? "no list (manager inactive)" : string.Join(Environment.NewLine, devices.Cast<UsbDevice>()
                        .Select(d => $"{d.DeviceId}  {d.DisplayName}  {d.ConnectionStatus}  {(d.GUsbMode ? "generic" : "optimized")}"))
                        + Environment.NewLine + "attached: " + usb.AreDevicesAttached();
                case "attach":
                    usb.AttachDevice(Device(usb, w[2]));
                    return "attach sent";
                case "release":
                    usb.ReleaseDevice(Device(usb, w[2]));
                    return "release sent";
                case "generic":
                    usb.SetRedirectionMode(Device(usb, w[2]), bool.Parse(w[3]));
                    return "mode sent";
                case "settings":
                    if (w.Length > 3)
                    {
                        var settings = new UsbSettings();
                        settings.Set(new UsbSettingsData { NewDevices = UsbSettings.FromString(w[2]), ExistingDevices = UsbSettings.FromString(w[3]) });
                        usb.StoreSettings(settings);
                    }
                    UsbSettingsData s = usb.RetrieveSettings().Get();
                    return $"new devices: {s.NewDevices}, existing devices: {s.ExistingDevices}";
                case "inserts":
                    IUsbDevice[] inserts = usb.GetInsertList();
                    return inserts == null ? "no insert list" : string.Join(Environment.NewLine, inserts.Cast<UsbDevice>().Select(d => $"{d.DeviceId}  {d.DisplayName}  attach {d.Attach}"));
                case "answer":
                    UsbDevice[] list = (usb.GetInsertList() ?? new IUsbDevice[0]).Cast<UsbDevice>().ToArray();
                    for (int i = 2; i + 1 < w.Length; i += 2)
                    {
                        UsbDevice device = list.FirstOrDefault(d => d.DeviceId == w[i]);
                        if (device != null)
                        {
                            device.Attach = w[i + 1] == "yes";
                        }
                    }
                    usb.SetInsertList(list);
                    return "insert list set";
                case "send":
                    usb.SendInsertList();
                    return "insert list sent";
            }
            return "unknown usb command";
        }

        static IUsbDevice Device(IUsbManager usb, string id)
        {
            return usb.ListDevices()?.Cast<UsbDevice>().FirstOrDefault(d => d.DeviceId == id) ?? new UsbDevice { DeviceId = id };
        }

        /// <summary>The session's manager of a category; a command for a manager that was removed says so.</summary>
        static T Manager<T>(SessionEngine engine, ManagerCategory category) where T : class =>
            engine.Controller.GetManager(engine.SessionId, category) as T ?? throw new InvalidOperationException($"no {category} manager (add {category})");

        static ManagerCategory Category(string name) => (ManagerCategory)Enum.Parse(typeof(ManagerCategory), name, true);
    }
}
