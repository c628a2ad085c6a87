using System;
using System.Linq;
using System.Drawing;
using Microsoft.Win32;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Maintains saved settings for a given ICA/HDX session, including saved window layout information for detached mode.
    /// </summary>    
    public partial class PerDesktopSettings
    {
        private object dummyLock = new object();
        /// <summary>
        /// Writes to a shared config file are serialized across instances by this static lock;
        /// without a file path, only this instance's lock is taken. This lock object is separate
        /// from the one in GlobalSettings.
        /// </summary>
        private static object globalConfigFileLock = new object();
        private readonly string uniqueId;
        private readonly string configFilePath;

        private FullscreenMode? _multiMonitorFullscreenMode;
        private FullscreenMode? _internalFullscreenMode;
        private MultiMonitorCustomLayout _multiMonitorCustomLayout;
        private bool _multiMonitorCustomLayoutChanged;

        public PerDesktopSettings(string uniqueId)
        {
            this.uniqueId = uniqueId;
            configFilePath = (string)RegistryDataStore.registryValueFallback(new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine }, @"Software\Obrotro\XenDesktop\DesktopViewer\", "ConfigFilePath");
            // An empty path is treated as no path, as in GlobalSettings.
            if (configFilePath != null && configFilePath.Length == 0)
            {
                configFilePath = null;
            }
            DataStore store = DataStore.Create(uniqueId, configFilePath, false);

            LoadMonitorLayoutFromRegistry();

            WindowedBounds = (Rectangle?)store.GetSetting("WindowedBounds", typeof(Rectangle));
            SessionSize = (Size?)store.GetSetting("SessionSize", typeof(Size));
            InternalWindowState = (InternalWindowStates?)EnumValueFromText((string)store.GetSetting("InternalWindowState")
                ,typeof(InternalWindowStates));

            ForceFullScreenStartup = (bool?)store.GetSetting("ForceFullscreen", typeof(bool));
            // MultiMonitor_FullscreenMode is preferred. FullscreenMode is used only when the first
            // key is missing or not a valid name, and Commit writes only the first key.
            _multiMonitorFullscreenMode = (FullscreenMode?)EnumValueFromText(
                (string)store.GetSetting("MultiMonitor_FullscreenMode"),
                typeof(FullscreenMode)) ??
                    (FullscreenMode?)EnumValueFromText((string)store.GetSetting("FullscreenMode"),
                    typeof(FullscreenMode));
            _internalFullscreenMode = (FullscreenMode?)EnumValueFromText((string)store.GetSetting("InternalFullscreenMode"),
                typeof(FullscreenMode));
            LoadMultiMonitorCustomLayout();

            DPI = (int?)store.GetSetting("DPI", typeof(int));
            store.Commit();
        }

        /// <summary>
        /// Case-insensitive parse. Null, empty or unknown names return null, because Enum.Parse
        /// reports them as ArgumentException or as ArgumentNullException, which derives from it. A
        /// numeric string parses even when no member has that value.
        /// </summary>
        private object EnumValueFromText(string enumTextValue, Type enumType)
        {
            try
            {
                return Enum.Parse(enumType, enumTextValue, true);
            }
            catch (ArgumentException)
            {
            }

            return null;
        }

        /// <summary>
        /// Writes every non-null value. A null property leaves the stored value as it was, so
        /// values cannot be cleared here.
        /// </summary>
        public void Commit()
        {
            lock (configFilePath != null ? globalConfigFileLock : dummyLock)
            {
                DataStore store = DataStore.Create(uniqueId, configFilePath, true);
                if (WindowedBounds != null)
                    store.SetSetting("WindowedBounds", (Rectangle)WindowedBounds);
                if (SessionSize != null)
                    store.SetSetting("SessionSize", (Size)SessionSize);
                if (InternalWindowState != null)
                    store.SetSetting("InternalWindowState", ((InternalWindowStates)InternalWindowState).ToString());
                if (_internalFullscreenMode != null)
                    store.SetSetting("InternalFullscreenMode", ((FullscreenMode)_internalFullscreenMode).ToString());
                if (_multiMonitorFullscreenMode != null)
                    store.SetSetting("MultiMonitor_FullscreenMode", ((FullscreenMode)_multiMonitorFullscreenMode).ToString());
                if (DPI != null)
                    store.SetSetting("DPI", (int)DPI);
                // The custom layout is written only after its setter ran, and the flag is cleared
                // inside the lock once the layout is written.
                if (_multiMonitorCustomLayoutChanged)
                {
                    SaveMultiMonitorCustomLayout(store);
                    _multiMonitorCustomLayoutChanged = false;
                }
                store.Commit();
            }

            // The test monitor layout goes to the registry outside the file lock, after the data
            // store commit.
            if (artificialMonitorLayout_Changed)
            {
                SaveMonitorLayoutToRegistry();
                artificialMonitorLayout_Changed = false;
            }
        }
       
        /// <summary>
        /// Get/set the setting for how the fullscreen session is sized when the session is spread
        /// across multiple monitors.
        /// This setting only applies when MultiMonitor is used with Fullscreen mode.
        /// </summary>
        public FullscreenMode MultiMonitorFullscreenMode
        {
            get
            {
                // Missing or unparsable values read as FullscreenOnIntersectedDisplays.
                return _multiMonitorFullscreenMode ?? FullscreenMode.FullscreenOnIntersectedDisplays;
            }
            set
            {
                _multiMonitorFullscreenMode = value;
            }
        }

        public FullscreenMode InternalFullscreenMode
        {
            get
            {
                    return _internalFullscreenMode ??
                            FullscreenMode.FullscreenOnIntersectedDisplays;
            }
            set
            {
                _internalFullscreenMode = value;
            }
        }
                
        /// <summary>
        /// The last known windowed size of the Desktop Viewer window.        
        /// </summary>
        public Rectangle? WindowedBounds { get; set; }
        /// <summary>
        /// The optimal initial session size for this particular desktop.
        /// Initial sessions sizes are app enumrated from the server in "low" resolution, which can result in a jarring experience when
        /// high-res initial sessions are supported and/or when using dynamic desktop resizing.     
        /// </summary>
        public Size? SessionSize { get; set; }
        /// <summary>
        /// The window state (fullscreen or windowed) for internal windowed mode.
        /// </summary>
        public InternalWindowStates? InternalWindowState { get; set; }
       
        /// <summary>
        /// Custom, per-app setting for whether or not to force Desktop Viewer windowed sizes larger than any single monitor into
        /// full screen on startup (window appears off-screen, but is interacted with like any other full screen window).
        /// Useful for cases where application windows don't resize to fit Desktop Viewer properly.
        /// </summary>
        public bool? ForceFullScreenStartup { get; private set; }

        /// <summary>
        /// Stores the DPI for the multiple monitor layout used when the Virtual Channel is attached.
        /// When launching multiple ICA sessions, the same DPI setting must be used to prevent monitor configuration conflicts 
        /// </summary>
        public int? DPI { get; set; }

        public MultiMonitorCustomLayout MultiMonitorCustomLayout
        {
            get
            {
                // Reads reload from the store unless the setter stored a value not yet committed.
                if (!_multiMonitorCustomLayoutChanged)
                    LoadMultiMonitorCustomLayout();
                return _multiMonitorCustomLayout;
            }
            set
            {
                _multiMonitorCustomLayout = value;
                _multiMonitorCustomLayoutChanged = true;
            }
        }

        #region Save/Load Custom XL Layout
        private void SaveMultiMonitorCustomLayout(DataStore store)
        {
            // An Empty layout is saved as an empty string, which the loader maps back to Empty.
            string customLayoutString = (_multiMonitorCustomLayout != MultiMonitorCustomLayout.Empty) ?
                    _multiMonitorCustomLayout.ToString() :
                    String.Empty;

            store.SetSetting("MultiMonitor_CustomLayout", customLayoutString);
        }

        private void LoadMultiMonitorCustomLayout(DataStore store = null)
        {
            // Opens its own read store when none is passed, and always commits the store in
            // finally.
            store = store ?? DataStore.Create(uniqueId, configFilePath, false);
            try
            {
                string customLayoutString = (string)store.GetSetting("MultiMonitor_CustomLayout");
                _multiMonitorCustomLayout =
                    string.IsNullOrEmpty(customLayoutString) ?
                        MultiMonitorCustomLayout.Empty :
                        MultiMonitorCustomLayout.Parse(customLayoutString);
            }
            catch (Exception e)
            {
                // Parse failures are logged and leave Empty rather than propagating.
                TraceModule<MyTraceModuleInstaller>.TraceError("Error loading multi-monitor custom layout. {0}", e.Message);
                _multiMonitorCustomLayout = MultiMonitorCustomLayout.Empty;
            }
            finally
            {
                if(store != null)
                {
                    store.Commit();
                }
            }
        }
        #endregion
    }
}
