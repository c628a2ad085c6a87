// Stand-in for the session engine: the part of the native engine that hosts the redirection manager.
// It creates the Controller, registers the interop callbacks through IInteropCallback (as native
// function pointers), adds the managers, registers their event handlers and settings callbacks, and
// plays the virtual channels' side of each manager's named pipe.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Controller;
using Obrotro.RedirectionManager.Manager.ArtificialMonitorLayout;
using Obrotro.RedirectionManager.Manager.Common;
using Obrotro.RedirectionManager.Manager.Display;
using Obrotro.RedirectionManager.Manager.Security;
using Obrotro.RedirectionManager.Manager.WC;

namespace RedirectionManagerHost
{
    public sealed class SessionEngine : IDisposable
    {
        readonly List<Delegate> keepAlive = new List<Delegate>();
        readonly Dictionary<string, VirtualChannel> channels = new Dictionary<string, VirtualChannel>();
        readonly Dictionary<ManagerCategory, object> stored = new Dictionary<ManagerCategory, object>();
        readonly List<string> events = new List<string>();

        public SessionEngine(int sessionId, Action<string> log)
        {
            SessionId = sessionId;
            Log = log ?? (s => { });
            // The session's main window as the engine reports it (there is no window here: a handle value
            // that identifies the session, as the managers' singleton events use it).
            MainWindow = 0x10000 + sessionId;
            Usb = Add(new UsbChannel(Log));
            Input = Add(new InputChannel(Log));
            Ime = Add(new ImeChannel(Log));
            Webcam = Add(new WebcamChannel(Log));
            Prompt = new InsertPrompt(Log);

            var callbacks = new InteropCallback();
            Register(callbacks, InteropCallbackFunction.GetGlobalChannelNumber, new InteropCallback.Delegate_for_GetGlobalChannelNumber(GetGlobalChannelNumber));
            Register(callbacks, InteropCallbackFunction.CreateChannelComms, new InteropCallback.Delegate_for_CreateChannelComms(CreateChannelComms));
            Register(callbacks, InteropCallbackFunction.WaitForUIShowup, new InteropCallback.Delegate_for_WaitForUIShowup(id => true));
            Register(callbacks, InteropCallbackFunction.StartOrEndSeamlessModalMode, new InteropCallback.Delegate_for_StartOrEndSeamlessModalMode(ModalMode));
            Register(callbacks, InteropCallbackFunction.GetSessionMainWindow, new InteropCallback.Delegate_for_GetSessionMainWindow(id => id == SessionId ? MainWindow : 0));

            Controller = new Controller();
            Controller.Initialize(callbacks, IntPtr.Zero);
        }

        public int SessionId { get; }

        /// <summary>The engine's USB insertion prompt.</summary>
        public InsertPrompt Prompt { get; }

        public long MainWindow { get; }

        public IController Controller { get; }

        public UsbChannel Usb { get; }

        public InputChannel Input { get; }

        public ImeChannel Ime { get; }

        public WebcamChannel Webcam { get; }

        public Action<string> Log { get; }

        /// <summary>The manager events received so far ("USB active", "USB stopped"...).</summary>
        public IList<string> Events
        {
            get { lock (events) return events.ToArray(); }
        }

        /// <summary>Adds the manager of a category and hooks its events and settings callbacks.</summary>
        public IManager AddManager(ManagerCategory category)
        {
            Controller.AddManager(SessionId, category);
            IManager manager = Controller.GetManager(SessionId, category);
            if (manager == null)
            {
                return null;
            }

            var statusChanged = new RedirectionManagerBase.Delegate_for_OnStatusChanged(id => Event($"{category} {(manager.IsActive() ? "active" : "inactive")}"));
            var stopped = new RedirectionManagerBase.Delegate_for_OnStopped(id => Event($"{category} stopped"));
            manager.RegisterEventHandler(ManagerEventHandler.OnStatusChanged, Pointer(statusChanged));
            manager.RegisterEventHandler(ManagerEventHandler.OnStopped, Pointer(stopped));

            switch (manager)
            {
                case IUsbManager usb:
                    usb.RegisterUSBInsertNotification(Prompt, IntPtr.Zero);
                    break;
                case DisplayManager display:
                    // The display and layout callbacks go by native function pointer, as the engine registers them.
                    display.RegisterCallback(SettingsCallbackFunction.Get, Pointer(new DisplayManager.Delegate_for_RetrieveSettings(id =>
                    {
                        var settings = new DisplaySettings();
                        if (stored.ContainsKey(category))
                        {
                            settings.Set(Stored<DisplaySettingsData>(category));
                        }
                        return settings;
                    })));
                    display.RegisterCallback(SettingsCallbackFunction.Set, Pointer(new DisplayManager.Delegate_for_StoreSettings((id, s) => Store(category, s.Get()))));
                    break;
                case ArtificialMonitorLayoutManager layout:
                    layout.RegisterCallback(SettingsCallbackFunction.Get, Pointer(new ArtificialMonitorLayoutManager.Delegate_for_RetrieveSettings(id =>
                    {
                        var settings = new ArtificialMonitorLayoutSettings();
                        if (stored.ContainsKey(category))
                        {
                            settings.Set(Stored<ArtificialMonitorLayoutSettingsData>(category));
                        }
                        return settings;
                    })));
                    layout.RegisterCallback(SettingsCallbackFunction.Set, Pointer(new ArtificialMonitorLayoutManager.Delegate_for_StoreSettings((id, s) => Store(category, s.Get()))));
                    break;
                case WCManager webcam:
                    webcam.RegisterCallback(SettingsCallbackFunction.Get, new WCManager.Delegate_for_RetrieveSettings(id =>
                    {
                        var settings = new WCSettings();
                        if (stored.ContainsKey(category))
                        {
                            settings.Set(Stored<WCSettingsData>(category));
                        }
                        return settings;
                    }));
                    webcam.RegisterCallback(SettingsCallbackFunction.Set, new WCManager.Delegate_for_StoreSettings((id, s) => Store(category, s.Get())));
                    break;
                case FileAccessManager file:
                    file.RegisterCallback(SettingsCallbackFunction.Get, new FileAccessManager.Delegate_for_RetrieveSettings(id => RetrieveAccess(category)));
                    file.RegisterCallback(SettingsCallbackFunction.Set, new FileAccessManager.Delegate_for_StoreSettings((id, s) => Store(category, s.GetAbsoluteValue())));
                    break;
                case AudioAccessManager audio:
                    audio.RegisterCallback(SettingsCallbackFunction.Get, new AudioAccessManager.Delegate_for_RetrieveSettings(id => RetrieveAccess(category)));
                    audio.RegisterCallback(SettingsCallbackFunction.Set, new AudioAccessManager.Delegate_for_StoreSettings((id, s) => Store(category, s.GetAbsoluteValue())));
                    break;
                case TWAINAccessManager twain:
                    twain.RegisterCallback(SettingsCallbackFunction.Get, new TWAINAccessManager.Delegate_for_RetrieveSettings(id => RetrieveAccess(category)));
                    twain.RegisterCallback(SettingsCallbackFunction.Set, new TWAINAccessManager.Delegate_for_StoreSettings((id, s) => Store(category, s.GetAbsoluteValue())));
                    break;
            }

            return manager;
        }

        public void RemoveManager(ManagerCategory category) => Controller.RemoveManager(SessionId, category);

        /// <summary>Waits until the manager of a category reports itself active (its channel is up).</summary>
        public bool WaitActive(ManagerCategory category, int timeoutMilliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.UtcNow < end)
            {
                if (Controller.GetManager(SessionId, category)?.IsActive() == true)
                {
                    return true;
                }
                System.Threading.Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>Waits until the engine's end of a channel is open.</summary>
        public bool WaitOpen(VirtualChannel channel, int timeoutMilliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!channel.IsOpen && DateTime.UtcNow < end)
            {
                System.Threading.Thread.Sleep(50);
            }
            return channel.IsOpen;
        }

        public void Dispose()
        {
            Controller.RemoveAll();
            foreach (VirtualChannel channel in channels.Values)
            {
                channel.Close();
            }
        }

        T Add<T>(T channel) where T : VirtualChannel
        {
            channels.Add(channel.Name, channel);
            return channel;
        }

        void Register(InteropCallback callbacks, InteropCallbackFunction code, Delegate function)
        {
            ((IInteropCallback)callbacks).RegisterCallback(code, Pointer(function));
        }

        /// <summary>A native function pointer for the callback, kept alive as long as the engine.</summary>
        IntPtr Pointer(Delegate function)
        {
            keepAlive.Add(function);
            return Marshal.GetFunctionPointerForDelegate(function);
        }

        int GetGlobalChannelNumber(int sessionUniqueId, string channelName)
        {
            int number = 1;
            foreach (string name in channels.Keys)
            {
                if (sessionUniqueId == SessionId && name == channelName)
                {
                    return number;
                }
                number++;
            }
            return 0;
        }

        bool CreateChannelComms(int sessionUniqueId, string channelName, string pipeName)
        {
            return sessionUniqueId == SessionId && channels.TryGetValue(channelName, out VirtualChannel channel) && channel.Open(pipeName);
        }

        bool ModalMode(int sessionUniqueId, bool start)
        {
            Log($"session {sessionUniqueId}: seamless modal mode {(start ? "on" : "off")}");
            return true;
        }

        IAccessSettings RetrieveAccess(ManagerCategory category)
        {
            // The engine keeps an access setting as its packed value.
            return stored.ContainsKey(category) ? new AccessSettings(Stored<int>(category)) : new AccessSettings();
        }

        T Stored<T>(ManagerCategory category)
        {
            lock (stored) return stored.TryGetValue(category, out object value) ? (T)value : default(T);
        }

        bool Store(ManagerCategory category, object value)
        {
            lock (stored) stored[category] = value;
            Log($"{category}: settings stored");
            return true;
        }

        void Event(string text)
        {
            lock (events) events.Add(text);
            Log("event: " + text);
        }
    }
}
