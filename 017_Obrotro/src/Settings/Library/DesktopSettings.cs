/*
 * Exposes per-session desktop settings as typed properties over a store keyed by a unique id, and
 * raises cross-process change events for two of them. Each constructor records the session id, and
 * optionally the unique id, then calls Initialize. Initialize looks up the unique id from the
 * session when none was given, builds the store and opens two named events whose names end in the
 * session id. Setting DesktopMode or DisplayMode writes the store and then signals that setting's
 * event. The event's add accessor starts a background thread that waits for the signal, resets it
 * and calls the handlers with a freshly read value.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Tracing = Obrotro.Diagnostics.Tracing;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Both members are required, so every change notification must set the setting's name and its
    /// new value when it is created.
    /// </summary>
    public class SettingsChangedEventArgs<T> : System.EventArgs
    {
        public required string Name;
        public required T Value;
    }

    /// <summary>
    /// If Initialize returns early, the store and both event handles stay null. Every accessor uses
    /// null-conditional calls, so such an instance returns defaults or null and quietly drops
    /// writes.
    /// </summary>
    public class DesktopSettings
    {
        /// <summary>
        /// Either passed to the constructor or fetched from the session in Initialize; it is the
        /// argument the store is built from.
        /// </summary>
        public string UniqueId { get; private set; }
        /// <summary>
        /// Part of both event names, so settings objects for the same session share events. Zero
        /// together with an empty unique id makes Initialize give up.
        /// </summary>
        uint _ccmSessionId;

        /// <summary>
        /// With a non-empty uniqueId, Initialize skips the session lookup and uses this id
        /// directly.
        /// </summary>
        public DesktopSettings(uint ccmSessionid, string uniqueId)
        {
            this._ccmSessionId = ccmSessionid;
            UniqueId = uniqueId;
            this.Initialize();
        }

        /// <summary>
        /// Leaves UniqueId null, so Initialize has to fetch it from the session; a session id of 0
        /// therefore leaves the instance uninitialized.
        /// </summary>
        public DesktopSettings(uint ccmSessionId)
        {
            this._ccmSessionId = ccmSessionId;
            this.Initialize();
        }

        /// <summary>
        /// Runs once from each constructor. The unique id must be resolved before the store is
        /// built; an early return leaves _store and both event handles null.
        /// </summary>
        void Initialize() {
            // With neither identifier there is nothing to look up and nothing to name the store
            // with.
            if ((_ccmSessionId == 0) && string.IsNullOrEmpty(UniqueId)) {
                Tracing.TraceModule<MyTraceModuleInstaller>.TraceError("Impossible to initialize settings store.");
                return;
            }           

            if (string.IsNullOrEmpty(UniqueId))
            {
                // The out value is not trusted as-is: an empty or null result is caught by the
                // check that follows.
                CCM.ClientLibrary.CcmSdk.GetIcaProfileString(_ccmSessionId, CCMIcaProfileStringOption.UniqueId, out var uniqueId);
                UniqueId = uniqueId;
            }

            // Reached when the lookup gave nothing, for example a session whose profile has no
            // unique id; the store is then never created.
            if (String.IsNullOrEmpty(UniqueId)) {
                Tracing.TraceModule<MyTraceModuleInstaller>.TraceWarning("Unable to initialize settings store: [CcmSessionId: {0}]", _ccmSessionId);
                return;
            }
               
            Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("Initializing settings store: [UniqueId: {0}]", UniqueId);

            this._store = new RegistryDataStore2(UniqueId);

            // Session 3, for example, gives an event name ending in ".DesktopMode.3". Every
            // process that builds settings for session 3 opens the same named kernel event, while
            // other sessions get separate ones.
            string EVENT_DesktopMode = $@"Obrotro.Settings.DesktopMode.{_ccmSessionId}";
            // Manual-reset, so each Set releases every waiting listener across all processes; a
            // listener resets the event once it is awake.
            this._desktopModeChanged_GlobalEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, EVENT_DesktopMode);
            Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("Created global event: {0}", EVENT_DesktopMode);

            string EVENT_DisplayMode = $@"Obrotro.Settings.DisplaySetting.{_ccmSessionId}";
            // Same pattern under a ".DisplaySetting." name; the handle goes into the field that
            // the DisplayModeChanged listener waits on.
            this._displayModeChnaged_GlobalEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, EVENT_DisplayMode);
            Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("Created global event: {0}", EVENT_DisplayMode);
        }


        #region DesktopMode


        /// <summary>
        /// Null when Initialize returned early; each accessor reaches it through ?., so reads fall
        /// back and writes do nothing.
        /// </summary>
        private RegistryDataStore2? _store;


        /// <summary>
        /// Named event, signalled by the DesktopMode setter of any instance for the same session in
        /// any process.
        /// </summary>
        EventWaitHandle? _desktopModeChanged_GlobalEventHandle = null;
        /// <summary>
        /// Handlers always receive a null sender; the args carry the setting name and the value
        /// read back from the store after the signal.
        /// </summary>
        public delegate void SettingsChangedEventHandler<T>(object sender, SettingsChangedEventArgs<T> args);
        /// <summary>
        /// Multicast backing field. The listener loop runs while it is non-null, so removing the
        /// last handler ends the loop after its next wake-up.
        /// </summary>
        SettingsChangedEventHandler<DesktopMode>? _desktopModeChanged = null;
        /// <summary>
        /// Holds the listener once add has started it; add starts a new thread only while this is
        /// null.
        /// </summary>
        Thread? _desktopModeChanged_Thread = null;

        public event SettingsChangedEventHandler<DesktopMode> DesktopModeChanged
        {
            // Synchronized makes add and remove take one lock on this instance, so changes to the
            // handler list and the thread field cannot interleave.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._desktopModeChanged += value;

                // A new listener thread is started only when no thread reference is held, so
                // several subscriptions share one thread.
                if (this._desktopModeChanged_Thread != null) return;
                // Loop body: wait for a signal, reset, then notify with the value read from the
                // store, repeating while any handler remains.
                this._desktopModeChanged_Thread = new Thread(() =>
                {
                    while (this._desktopModeChanged != null)
                    {
                        // Without the event (the store did not initialize) there is nothing to wait on.
                        if (this._desktopModeChanged_GlobalEventHandle == null) {
                            Tracing.TraceModule<MyTraceModuleInstaller>.TraceError("Required handle is null, error!");
                            return;
                        }

                        Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("Waiting for DesktopMode to change.");

                        // Blocks until any process sets the named event, for example this or
                        // another instance's DesktopMode setter.
                        this._desktopModeChanged_GlobalEventHandle?.WaitOne();
                        // The event is manual-reset, so without this Reset it would stay signalled
                        // and the loop would keep firing without a new change.
                        this._desktopModeChanged_GlobalEventHandle.Reset();

                        Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("DesktopMode has change.");

                        // The value is read from the store here rather than carried by the signal,
                        // so handlers see the latest stored mode even when several Sets led to one
                        // wake-up.
                        this._desktopModeChanged?.Invoke(null, new SettingsChangedEventArgs<DesktopMode>()
                        {
                            Name = "DesktopMode",
                            Value = this.DesktopMode
                        });


                    }
                });

                // A background thread, so a listener blocked in WaitOne does not keep the process
                // alive.
                this._desktopModeChanged_Thread.IsBackground = true;
                this._desktopModeChanged_Thread.Start();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                // When the last handler goes, only the thread reference is dropped. The running
                // thread exits on its own once it wakes and finds no handlers.
                this._desktopModeChanged -= value;

                if (this._desktopModeChanged == null)
                {
                    this._desktopModeChanged_Thread = null;
                }
            }
        }

        /// <summary>
        /// Stored as the text name of the enum member.
        /// </summary>
        public DesktopMode DesktopMode
        {
            get
            {
                // Windowed is returned when there is no store, the value is absent or empty, or it
                // does not parse; the parse ignores case.
                DesktopMode desktopMode = DesktopMode.Windowed;
                string? mode = (string?)this._store?.GetSetting("DesktopMode");
                if (String.IsNullOrEmpty(mode)) return desktopMode;
                if (!Enum.TryParse<DesktopMode>(mode, true, out var result)) return desktopMode;
                return result;
            }

            set
            {
                // The write comes before the signal, so a woken listener reads the new value. The
                // event is signalled even when the mode did not change.
                this._store?.SetSetting("DesktopMode", value.ToString(), Microsoft.Win32.RegistryValueKind.String);
                this._desktopModeChanged_GlobalEventHandle?.Set();
            }
        }

        #endregion DesktopMode

        #region DisplayMode

        /// <summary>
        /// Returned by the DisplayMode getter whenever nothing valid is stored.
        /// </summary>
        const DisplayMode DEFAULT_DisplayMode = DisplayMode.ChangingResolution;

        EventWaitHandle? _displayModeChnaged_GlobalEventHandle = null;
        /// <summary>
        /// Static and auto-reset: one event shared by every instance, and each Set releases a
        /// single waiting thread before resetting itself.
        /// </summary>
        static EventWaitHandle _cancelHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        SettingsChangedEventHandler<DisplayMode>? _displayModeChanged = null;
        Thread? _displayModeChanged_Thread = null;

        public event SettingsChangedEventHandler<DisplayMode> DisplayModeChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._displayModeChanged += value;

                // As for DesktopModeChanged, a second thread is started only when no thread
                // reference is held.
                if (this._displayModeChanged_Thread == null)
                {
                    this._displayModeChanged_Thread = new Thread(() =>
                    {
                        while (this._displayModeChanged != null)
                        {

                            // Both handles are checked because WaitAny needs each one. The
                            // DisplayMode handle is null when Initialize returned early.
                            if (this._displayModeChnaged_GlobalEventHandle == null || _cancelHandle == null) {
                                Tracing.TraceModule<MyTraceModuleInstaller>.TraceError("Rquired handles are null, error!");
                                return;
                            }

                            Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("Waiting for DisplayMode to change.");

                            // Wakes on either handle and ignores which one fired. After a cancel
                            // from the last remove, the handler list is null, so the ?.Invoke
                            // below does nothing and the while test ends the thread.
                            WaitHandle.WaitAny(new WaitHandle[] { this._displayModeChnaged_GlobalEventHandle, _cancelHandle });
                            // Only the named event needs a manual reset; the cancel event resets
                            // itself.
                            this._displayModeChnaged_GlobalEventHandle.Reset();

                            Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("DisplayMode has changed.");

                            // Name is the store key "DisplaySetting", not the property name.
                            this._displayModeChanged?.Invoke(null, new SettingsChangedEventArgs<DisplayMode>()
                            {
                                Name = "DisplaySetting",
                                Value = this.DisplayMode
                            });


                        }
                    });

                    this._displayModeChanged_Thread.IsBackground = true;
                    this._displayModeChanged_Thread.Start();
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._displayModeChanged -= value;

                if (this._displayModeChanged == null)
                {
                    // Releases a waiting listener so it sees the empty handler list and exits,
                    // instead of blocking until the next DisplayMode signal.
                    _cancelHandle?.Set();
                    this._displayModeChanged_Thread = null;
                }
            }
        }

        /// <summary>
        /// Same name-text storage as DesktopMode. Here "as string" turns a stored non-string value
        /// into null, which yields the default instead of a cast exception.
        /// </summary>
        public DisplayMode DisplayMode
        {
            get
            {
                string? displayMode = this._store?.GetSetting("DisplaySetting") as string;
                if (String.IsNullOrEmpty(displayMode)) return DEFAULT_DisplayMode;
                if (!Enum.TryParse<DisplayMode>(displayMode, true, out var result)) return DEFAULT_DisplayMode;
                return result;
            }
            set
            {
                // Write then signal, in the same order as the DesktopMode setter and for the same
                // reason.
                this._store?.SetSetting("DisplaySetting", value.ToString(), Microsoft.Win32.RegistryValueKind.String);
                this._displayModeChnaged_GlobalEventHandle?.Set();
            }
        }
        #endregion DisplayMode

        #region Settings

        /// <summary>
        /// A raw string with no default. Assigning null is ignored, so a stored value can be
        /// replaced but not cleared through this property.
        /// </summary>
        public String? MultiMonitor_NotificationAction {
            get {
                return (String?)this._store?.GetSetting("MultiMonitor_NotificationAction");
            }
            set {
                if (value != null)
                {
                    this._store?.SetSetting("MultiMonitor_NotificationAction", value, Microsoft.Win32.RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// Horizontal when nothing stored parses as an Orientation name; the parse ignores case.
        /// </summary>
        public Orientation Toolbar_Fullscreen_Orientation
        {
            get
            {
                Orientation orientation = Orientation.Horizontal;
                String? value = (String?)this._store?.GetSetting("Toolbar_Fullscreen_Orientation");
                if (String.IsNullOrEmpty(value)) return orientation;
                if (!Enum.TryParse<Orientation>(value, true, out var result)) return orientation;
                return result;
            }
            set
            {
                this._store?.SetSetting("Toolbar_Fullscreen_Orientation", value, Microsoft.Win32.RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Top when the stored text is missing, empty or not a DockPosition name.
        /// </summary>
        public DockPosition Toolbar_Fullscreen_DockPosition
        {
            get
            {
                DockPosition position = DockPosition.Top;
                String? value = (String?)this._store?.GetSetting("Toolbar_Fullscreen_DockPosition");
                if (String.IsNullOrEmpty(value)) return position;
                if (!Enum.TryParse<DockPosition>(value, true, out var result)) return position;
                return result;
            }
            set
            {
                this._store?.SetSetting("Toolbar_Fullscreen_DockPosition", value, Microsoft.Win32.RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Stored as two DWORD values; a point is returned only when both are present, so a missing
        /// half gives null.
        /// </summary>
        public Point? Toolbar_Fullscreen_Position {
            get {
                int? x = (int?)this._store?.GetSetting("Toolbar_Fullscreen_Position_X");
                int? y = (int?)this._store?.GetSetting("Toolbar_Fullscreen_Position_Y");
                Point? point = null;
                if (x.HasValue && y.HasValue) point = new Point(x.Value, y.Value);
                return point;
            }
            set
            {
                // Assigning null deletes both values rather than writing zeros, so the getter
                // reports null again.
                if (value.HasValue)
                {
                    this._store?.SetSetting("Toolbar_Fullscreen_Position_X", value.Value.X, Microsoft.Win32.RegistryValueKind.DWord);
                    this._store?.SetSetting("Toolbar_Fullscreen_Position_Y", value.Value.Y, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else {
                    this._store?.DeleteSetting("Toolbar_Fullscreen_Position_X");
                    this._store?.DeleteSetting("Toolbar_Fullscreen_Position_Y");
                }
            }
        }

        /// <summary>
        /// Four DWORD values, and any missing one makes the getter return null. X=10, Y=20, W=300,
        /// H=40 reads back as a rectangle at (10,20) sized 300 by 40.
        /// </summary>
        public Rectangle? Toolbar_Fullscreen_Container
        {
            get
            {
                int? x = (int?)this._store?.GetSetting("Toolbar_Fullscreen_Container_X");
                int? y = (int?)this._store?.GetSetting("Toolbar_Fullscreen_Container_Y");
                int? w = (int?)this._store?.GetSetting("Toolbar_Fullscreen_Container_W");
                int? h = (int?)this._store?.GetSetting("Toolbar_Fullscreen_Container_H");
                Rectangle? rect = null;
                if (x.HasValue && y.HasValue && w.HasValue && h.HasValue) rect = new Rectangle(x.Value, y.Value, w.Value, h.Value);
                return rect;
            }
            set
            {
                // Null removes all four values together, so no partial rectangle is left behind.
                if (value.HasValue)
                {
                    this._store?.SetSetting("Toolbar_Fullscreen_Container_X", value.Value.X, Microsoft.Win32.RegistryValueKind.DWord);
                    this._store?.SetSetting("Toolbar_Fullscreen_Container_Y", value.Value.Y, Microsoft.Win32.RegistryValueKind.DWord);
                    this._store?.SetSetting("Toolbar_Fullscreen_Container_W", value.Value.Width, Microsoft.Win32.RegistryValueKind.DWord);
                    this._store?.SetSetting("Toolbar_Fullscreen_Container_H", value.Value.Height, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    this._store?.DeleteSetting("Toolbar_Fullscreen_Container_X");
                    this._store?.DeleteSetting("Toolbar_Fullscreen_Container_Y");
                    this._store?.DeleteSetting("Toolbar_Fullscreen_Container_W");
                    this._store?.DeleteSetting("Toolbar_Fullscreen_Container_H");
                }
            }
        }

        /// <summary>
        /// Collapsed is the fallback, so the full-screen toolbar counts as hidden until a parseable
        /// Visibility is stored.
        /// </summary>
        public Visibility Toolbar_Fullscreen_Visibility
        {
            get
            {
                Visibility visibility = Visibility.Collapsed;
                String? value = (String?)this._store?.GetSetting("Toolbar_Fullscreen_Visibility");
                if (String.IsNullOrEmpty(value)) return visibility;
                if (!Enum.TryParse<Visibility>(value, true, out var result)) return visibility;
                return result;
            }
            set
            {
                this._store?.SetSetting("Toolbar_Fullscreen_Visibility", value, Microsoft.Win32.RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Mirrors the full-screen toolbar settings under Windowed keys, so each desktop mode keeps
        /// its own toolbar layout.
        /// </summary>
        public Orientation Toolbar_Windowed_Orientation
        {
            get
            {
                Orientation orientation = Orientation.Horizontal;
                String? value = (String?)this._store?.GetSetting("Toolbar_Windowed_Orientation");
                if (String.IsNullOrEmpty(value)) return orientation;
                if (!Enum.TryParse<Orientation>(value, true, out var result)) return orientation;
                return result;
            }
            set
            {
                this._store?.SetSetting("Toolbar_Windowed_Orientation", value, Microsoft.Win32.RegistryValueKind.String);
            }
        }

        public DockPosition Toolbar_Windowed_DockPosition
        {
            get
            {
                DockPosition position = DockPosition.Top;
                String? value = (String?)this._store?.GetSetting("Toolbar_Windowed_DockPosition");
                if (String.IsNullOrEmpty(value)) return position;
                if (!Enum.TryParse<DockPosition>(value, true, out var result)) return position;
                return result;
            }
            set
            {
                this._store?.SetSetting("Toolbar_Windowed_DockPosition", value, Microsoft.Win32.RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Same two-value scheme as the full-screen position: both halves or null.
        /// </summary>
        public Point? Toolbar_Windowed_Position
        {
            get
            {
                int? x = (int?)this._store?.GetSetting("Toolbar_Windowed_Position_X");
                int? y = (int?)this._store?.GetSetting("Toolbar_Windowed_Position_Y");
                Point? point = null;
                if (x.HasValue && y.HasValue) point = new Point(x.Value, y.Value);
                return point;
            }
            set
            {
                if (value.HasValue)
                {
                    this._store?.SetSetting("Toolbar_Windowed_Position_X", value.Value.X, Microsoft.Win32.RegistryValueKind.DWord);
                    this._store?.SetSetting("Toolbar_Windowed_Position_Y", value.Value.Y, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    this._store?.DeleteSetting("Toolbar_Windowed_Position_X");
                    this._store?.DeleteSetting("Toolbar_Windowed_Position_Y");
                }
            }
        }

        /// <summary>
        /// Same four-value scheme as the full-screen container; any missing part gives null.
        /// </summary>
        public Rectangle? Toolbar_Windowed_Container
        {
            get
            {
                int? x = (int?)this._store?.GetSetting("Toolbar_Windowed_Container_X");
                int? y = (int?)this._store?.GetSetting("Toolbar_Windowed_Container_Y");
                int? w = (int?)this._store?.GetSetting("Toolbar_Windowed_Container_W");
                int? h = (int?)this._store?.GetSetting("Toolbar_Windowed_Container_H");
                Rectangle? rect = null;
                if (x.HasValue && y.HasValue && w.HasValue && h.HasValue) rect = new Rectangle(x.Value, y.Value, w.Value, h.Value);
                return rect;
            }
            set
            {
                if (value.HasValue)
                {
                    this._store?.SetSetting("Toolbar_Windowed_Container_X", value.Value.X, Microsoft.Win32.RegistryValueKind.DWord);
                    this._store?.SetSetting("Toolbar_Windowed_Container_Y", value.Value.Y, Microsoft.Win32.RegistryValueKind.DWord);
                    this._store?.SetSetting("Toolbar_Windowed_Container_W", value.Value.Width, Microsoft.Win32.RegistryValueKind.DWord);
                    this._store?.SetSetting("Toolbar_Windowed_Container_H", value.Value.Height, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    this._store?.DeleteSetting("Toolbar_Windowed_Container_X");
                    this._store?.DeleteSetting("Toolbar_Windowed_Container_Y");
                    this._store?.DeleteSetting("Toolbar_Windowed_Container_W");
                    this._store?.DeleteSetting("Toolbar_Windowed_Container_H");
                }
            }
        }

        /// <summary>
        /// Collapsed by default, as for the full-screen toolbar.
        /// </summary>
        public Visibility Toolbar_Windowed_Visibility
        {
            get
            {
                Visibility visibility = Visibility.Collapsed;
                String? value = (String?)this._store?.GetSetting("Toolbar_Windowed_Visibility");
                if (String.IsNullOrEmpty(value)) return visibility;
                if (!Enum.TryParse<Visibility>(value, true, out var result)) return visibility;
                return result;
            }
            set
            {
                this._store?.SetSetting("Toolbar_Windowed_Visibility", value, Microsoft.Win32.RegistryValueKind.String);
            }
        }

        #endregion Settings
    }
}
