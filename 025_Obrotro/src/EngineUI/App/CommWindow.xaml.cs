/*
 * Backs an invisible window that links this UI process with the session window through registered
 * window messages, and forwards each message to App.SessionModel and its toolbar window.
 * Construction starts a handshake loop that posts UI2ENG_Started every second until the session
 * answers with ENG2UI_Started. That answer stores the internal session handle, initializes the
 * model, reports the toolbar window back, and starts a 500 ms loop that keeps the toolbar window
 * matched to the session window. When the session starts closing, both loops are stopped through
 * shared volatile flags, and a lock lets any running sync pass finish first. Separately, session
 * state events from the CCM SDK suspend and restore toolbar interaction while modern
 * authentication is in progress.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using WinRT;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

using WinUIEx;
using WinUIEx.Messaging;
using Obrotro.CCM.ClientLibrary;
using Obrotro.Diagnostics.Tracing;
using Obrotro.DesktopViewer.Utilities;
using Obrotro.EngineUI.App.Models;
using Obrotro.Settings.Library;
using Obrotro.Utilities;
using Obrotro.Utility;

using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

using DesktopMode = Obrotro.Settings.Library.DesktopMode;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using Size = Windows.Foundation.Size;

namespace Obrotro.EngineUI.App;

/// <summary>
/// Specifies an invisible window that is used for communication between the EngineUI and the session.
/// </summary>
internal sealed partial class CommWindow : Window {
    #region Private Static Fields

    /// <summary>
    /// How long TryAcquireSyncLock waits for _syncLock. When the wait runs out, callers do not
    /// block further: they log a warning and carry on without the lock.
    /// </summary>
    private static readonly TimeSpan SyncLockTimeout = TimeSpan.FromSeconds(5);

    #endregion

    #region Private Fields

    /// <summary>
    /// Comes from WinUIEx's WindowManager for this window, and supplies the raw window messages
    /// that CommWindow_WindowMessageReceived dispatches.
    /// </summary>
    private readonly WindowManager _manager;
    private readonly SessionViewModel _session;

    /// <summary>
    /// Set to true once ENG2UI_Started arrives, and also when the session starts closing. It ends
    /// the handshake loop in Task_IsSessionReady and makes any later ENG2UI_Started be ignored, so
    /// at most one SyncWindows loop is started. It is volatile because the UI thread writes it and
    /// a thread-pool loop reads it.
    /// </summary>
    private volatile bool _sessionReady;
    /// <summary>
    /// Starts true and is cleared only in Session_PropertyChanged. SyncWindows checks it before
    /// taking the lock, inside the lock and after releasing it, so the loop stops within one
    /// iteration.
    /// </summary>
    private volatile bool _syncWindows = true;
    /// <summary>
    /// Held for one whole SyncWindows iteration and while _syncWindows is cleared. Once the closing
    /// handler holds it, no iteration is half-way through.
    /// </summary>
    private readonly object _syncLock = new();
    /// <summary>
    /// Records whether toolbar interaction is currently suspended for modern auth. A repeated
    /// ModAuthBegin queues no second disable, and a ModAuthEnd with no Begin before it does
    /// nothing.
    /// </summary>
    private volatile bool _toolbarDisabledOnModAuth = false;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    /// <param name="session">
    /// An instance of a session view model that pertains to the window managed by this class.
    /// </param>
    public CommWindow(SessionViewModel session) {
        // The session is stored before any handler is attached, because Session_PropertyChanged
        // compares senders against it.
        _session = session;

        InitializeComponent();

        Closed += CommWindow_Closed;
        // Only the IsClosing transition is acted on. It is how the background loops learn to stop.
        _session.PropertyChanged += Session_PropertyChanged;

        // Registering for messages here, before the handshake task starts, means the
        // ENG2UI_Started reply cannot arrive before a handler exists.
        _manager = WindowManager.Get(this);
        _manager.WindowMessageReceived += CommWindow_WindowMessageReceived;

        // The handshake runs on the thread pool and stops only through _sessionReady, which is set
        // either by ENG2UI_Started or by the session closing.
        _ = Task.Run(Task_IsSessionReady);

        // The CCM SDK calls OnCcmSessionStateEvent on its own thread, so that handler queues all
        // UI work onto the DispatcherQueue.
        _ = Task.Run(() => CcmSdk.SubscribeToSessionStateEvents(OnCcmSessionStateEvent));
    }

    /// <summary>
    /// Only traces the close. No loop state is changed here.
    /// </summary>
    private void CommWindow_Closed(object sender, WindowEventArgs args) {
        TraceModule<MyTraceModuleInstaller>.TraceInformation("Communication window was closed.");
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Destroy all resources used by this class.
    /// </summary>
    public void Destroy() {
        // Detaching first means a late IsClosing change can no longer reach this instance while it
        // is closing.
        _session.PropertyChanged -= Session_PropertyChanged;
        // Close is queued instead of called directly so Destroy can be called from any thread. The
        // window closes after Destroy returns.
        DispatcherQueue.TryEnqueue(Close);
    }

    #endregion

    #region Private Event Handlers

    private void Session_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
        // Ignores change notifications raised by any object other than the session this window was
        // created for.
        if (sender != _session) {
            return;
        }

        if (e.PropertyName == nameof(_session.IsClosing) && _session.IsClosing) {
            TraceModule<MyTraceModuleInstaller>.TraceInformation("Session closing, stopping sync tasks in {0}.", nameof(CommWindow));
            // Marking the session ready here stops the handshake loop within its next one-second
            // tick. It also makes a late ENG2UI_Started be ignored, so no sync loop can start once
            // closing has begun.
            _sessionReady = true;

            // Waits up to five seconds for a running sync iteration to finish. If the lock is not
            // acquired, the flag is still cleared and the loop sees it on its next check.
            using (var _ = TryAcquireSyncLock(out bool lockAcquired)) {
                if (!lockAcquired) {
                    TraceModule<MyTraceModuleInstaller>.AoTraceImportantWarning("Failed to acquire sync windows lock.");
                    TraceModule<MyTraceModuleInstaller>.TraceWarning("Failed to acquire sync windows lock.");
                }

                _syncWindows = false;
            }
        }
    }

    private void CommWindow_WindowMessageReceived(object? sender, WindowMessageEventArgs e) {
        var msg = e.Message;
        uint messageId = msg.MessageId;

        // Each branch compares the message id with the id registered for one message type. A
        // branch that handles a message sets Handled.
        if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_DismissDialog]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Request to dismiss the current dialog.");

            App.SessionModel?.AppWindow?.DismissDialog();
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_ShowDisconnectDialog]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Request to show the Disconnect dialog.");

            App.SessionModel?.AppWindow?.ShowDisconnectDialog();
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_ShowLogoutDialog]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Request to show the Logout dialog.");

            App.SessionModel?.AppWindow?.ShowLogoutDialog();
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_ShowReconnectDialog]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Request to show the Reconnect dialog.");

            App.SessionModel?.AppWindow?.ShowReconnectDialog();
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_ShowReconnectErrorDialog]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Request to show the Reconnect Error dialog.");

            App.SessionModel?.AppWindow?.ShowReconnectErrorDialog();
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_ShowReconnectingDialog]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Request to show the Reconnecting (ACR/SR) dialog.");

            // WParam carries the countdown as whole seconds, so a WParam of 30 gives a TimeSpan of
            // 00:00:30.
            uint countdown = (uint)e.Message.WParam;
            TimeSpan timeLeft = TimeSpan.FromSeconds(countdown);
            TraceModule<MyTraceModuleInstaller>.TraceInformation("Countdown = {0}", timeLeft);
            App.SessionModel?.AppWindow?.ShowReconnectingDialog(timeLeft);
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_Started]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            // A repeated ENG2UI_Started, or one that arrives after closing has begun, must not
            // initialize the model again or start a second sync loop.
            if (_sessionReady) {
                TraceModule<MyTraceModuleInstaller>.TraceWarning("Ignoring 'ENG2UI_Started' because the session is already marked ready or is shutting down.");
                e.Handled = true;
                return;
            }

            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session window is ready.");
            _sessionReady = true;
            // WParam carries the handle of the internal session window. Moves, resizes and DPI are
            // read from this handle from now on, while messages are still posted to
            // App.SessionWindowHandle.
            App.InternalSessionWindowHandle = new HWND((nint)e.Message.WParam);

            App.SessionModel?.Initialize();

            // Gives the session the toolbar window's handle in WParam of UI2ENG_WindowCreated. If
            // the app window or its handle is not available, nothing is posted.
            nint? hWnd = App.SessionModel?.AppWindow?.GetWindowHandle();
            if (hWnd.HasValue) {
                _ = WindowMessageComm.PostMessage(
                (HWND)App.SessionWindowHandle,
                WindowMessageType.UI2ENG_WindowCreated,
                (nuint)hWnd,
                0);
            }

            // Starts the polling loop that keeps the toolbar window matched to the session window
            // until _syncWindows is cleared.
            _ = Task.Run(SyncWindows);

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_SessionHidden]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session window was hidden.");

            App.SessionModel?.Hide();
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_SessionMoved]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);

            // Moves that arrive before ENG2UI_Started, or without a session model, are consumed
            // and ignored.
            if (App.SessionModel == null) {
                e.Handled = true;
                return;
            }

            if (App.InternalSessionWindowHandle.IsNull) {
                e.Handled = true;
                return;
            }

            // GetWindowRect gives the outer rectangle in screen coordinates. Only its top-left
            // corner is used here.
            _ = PInvoke.GetWindowRect(App.InternalSessionWindowHandle, out RECT rect);
            var x = rect.X;
            var y = rect.Y;

            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session window was moved to location: ({0}, {1})", x, y);

            // Windows parks minimized top-level windows at (-32000, -32000), so this position is
            // read as minimized. The toolbar state for the current desktop mode is saved only on
            // the first move into that position.
            if (x == -32000 && y == -32000) {
                if (App.SessionModel.IsMinimized) {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("Session window was already minimized.");
                }
                else {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("Session window was actually minimized.");
                    App.SessionModel.IsMinimized = true;
                    App.SessionModel.Toolbar?.SaveState(App.SessionModel.DesktopMode);
                }
            }
            else {
                if (App.SessionModel.IsMinimized) {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("Session window is no longer minimized.");
                    App.SessionModel.IsMinimized = false;
                }
            }

            // The scale is relative to 96 DPI. For example, 144 DPI gives 1.5. It is stored before
            // MoveSession so the move uses the current scale.
            var scale = PInvoke.GetDpiForWindow(App.InternalSessionWindowHandle) / 96d;
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session DPI scale = {0}", scale);
            App.SessionModel.DpiScale = scale;

            App.SessionModel.MoveSession(x, y);
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_SessionResized]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);

            if (App.SessionModel == null) {
                e.Handled = true;
                return;
            }

            if (App.InternalSessionWindowHandle.IsNull) {
                e.Handled = true;
                return;
            }

            // A resize uses the client rectangle, whose Width and Height give the client-area
            // size, whereas a move uses the outer window rectangle.
            _ = PInvoke.GetClientRect(App.InternalSessionWindowHandle, out RECT rect);

            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session window was resized to size: ({0}, {1})", rect.Width, rect.Height);

            var scale = PInvoke.GetDpiForWindow(App.InternalSessionWindowHandle) / 96d;
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session DPI scale = {0}", scale);
            App.SessionModel.DpiScale = scale;

            App.SessionModel.ResizeSession(rect.Width, rect.Height);
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_SessionShown]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);

            if (App.SessionModel == null) {
                e.Handled = true;
                return;
            }

            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session window was shown.");
            App.SessionModel.Show();
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_SessionSizeOrMoveInProgress]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);

            var session = App.SessionModel;
            if (session == null) {
                e.Handled = true;
                return;
            }

            // WParam 1 means a drag or resize has started. Any other value means it has ended.
            var inProgress = (nint)e.Message.WParam == 1;
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Size or move in progress = {0}", inProgress);

            session.SizeOrMoveInProgress = inProgress;

            if (inProgress) {
                if (session.Toolbar != null) {
                    // The toolbar cannot be moved while the user drags the session window, and it
                    // can be moved again when the drag ends.
                    session.Toolbar.AllowMoving = false;
                }

                session.AppWindow?.UpdateTransparency();
            }
            else {
                if (session.Toolbar != null) {
                    session.Toolbar.AllowMoving = true;
                }

                if (App.InternalSessionWindowHandle.IsNull) {
                    e.Handled = true;
                    return;
                }

                PInvoke.GetWindowRect(App.InternalSessionWindowHandle, out RECT rect);

                TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session window size: ({0}, {1})", rect.Width, rect.Height);
                TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session model size: ({0}, {1})", session.Width, session.Height);

                // When the drag ends, the model's size is compared with the session's outer window
                // size. If the two differ, a resize is forced. If they match, only the controls
                // are refreshed.
                if (session.Width != rect.Width || session.Height != rect.Height) {
                    var scale = PInvoke.GetDpiForWindow(App.InternalSessionWindowHandle) / 96d;
                    TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session DPI scale = {0}", scale);
                    session.DpiScale = scale;

                    TraceModule<MyTraceModuleInstaller>.TraceVerbose("Forcing model to resize.");
                    session.ResizeSession(rect.Width, rect.Height);
                }
                else {
                    session.AppWindow?.RefreshControls();
                }
            }

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_ResizingEnabled]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session resizing was enabled.");

            if (App.SessionModel != null) {
                App.SessionModel.IsResizingEnabled = true;
            }

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_ResizingDisabled]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session resizing was disabled.");

            if (App.SessionModel != null) {
                App.SessionModel.IsResizingEnabled = false;
            }

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_ShowConnectionDetailsRequested]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Connection details window was shown.");

            App.SessionModel?.AppWindow?.ShowConnectionStrengthIndicatorFlyout();
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_DisplayChanged]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Monitor layout changed.");

            // WParam and LParam carry the new display width and height, each truncated to 32 bits.
            var displayWidth = (uint)e.Message.WParam;
            var displayHeight = (uint)e.Message.LParam;
            App.SessionModel?.DisplayLayoutChanged(displayWidth, displayHeight);

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_StartAccessibility]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Start toolbar accessibility.");

            App.SessionModel?.AppWindow?.StartAccessibility();

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_InitDesktopMode]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);

            // WParam carries the mode as an integer. It is cast through uint and int into
            // DesktopMode without range checking.
            var mode = (DesktopMode)(int)(uint)e.Message.WParam;
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Initializing DesktopMode to {0}.", mode);

            if (App.SessionModel is SessionViewModel sessionModel) {
                sessionModel.DesktopMode = mode;
                // The layout is cleared first, so every mode other than a successfully decoded
                // fullscreen mode ends up with an empty layout.
                sessionModel.FullscreenDisplayLayout = [];

                if (mode == DesktopMode.Fullscreen) {
                    // LParam holds an encoded custom monitor layout. When it decodes, its displays
                    // become the fullscreen layout and the display count and intersect bounds are
                    // logged. When it does not decode, an empty layout and a count of 0 are
                    // logged.
                    var rawCustomLayout = (uint)e.Message.LParam;
                    if (MultiMonitorCustomLayout.TryDecode(rawCustomLayout, out var customLayout)) {
                        sessionModel.FullscreenDisplayLayout = customLayout.Displays;
                        customLayout.TryGetIntersectBounds(out var intersectBounds);

                        MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(DisplayHelper.GetDisplayCount(), sessionModel.FullscreenDisplayLayout.Count, true, intersectBounds.Width, intersectBounds.Height, App.PerDesktopSettings.MultiMonitorFullscreenMode);
                    }
                    else {
                        sessionModel.FullscreenDisplayLayout = [];
                        MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(DisplayHelper.GetDisplayCount(), 0, true);
                    }
                } else {
                    MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(DisplayHelper.GetDisplayCount(), 0, false);
                }
            }

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_BeginDesktopModeChange]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Starting 'DesktopMode Change'.");

            var session = App.SessionModel;
            if (session == null) {
                e.Handled = true;
                return;
            }

            var toolbar = session.Toolbar;

            // The new mode is only traced here. The model's DesktopMode is not updated until
            // ENG2UI_EndDesktopModeChange.
            var mode = (DesktopMode)(int)(uint)e.Message.WParam;
            var oldMode = session.DesktopMode;

            TraceModule<MyTraceModuleInstaller>.TraceVerbose("old mode = {0}, new mode = {1}", oldMode, mode);

            // The change is skipped while the session is minimized. The end message has no such
            // check, so it still applies the mode and shows the toolbar.
            if (session.IsMinimized) {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("Ignoring this message since the session was previously minimized.");
                e.Handled = true;
                return;
            }

            // The toolbar is hidden and locked in place while the mode changes. The matching end
            // message shows it and unlocks it again.
            if (toolbar != null) {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("Moving the toolbar has been disabled.");
                toolbar.AllowMoving = false;
                session.AppWindow?.Hide();
            }

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_EndDesktopModeChange]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Ending 'DesktopMode Change'.");

            var session = App.SessionModel;
            if (session == null) {
                e.Handled = true;
                return;
            }

            var toolbar = session.Toolbar;

            var mode = (DesktopMode)(int)(uint)e.Message.WParam;
            var oldMode = session.DesktopMode;

            TraceModule<MyTraceModuleInstaller>.TraceVerbose("old mode = {0}, new mode = {1}", oldMode, mode);

            // The mode is applied before the layout is decoded. For modes other than Fullscreen
            // and Windowed, the previous FullscreenDisplayLayout is kept.
            session.DesktopMode = mode;
            if (mode == DesktopMode.Fullscreen) {
                var rawCustomLayout = (uint)e.Message.LParam;
                bool decodedCustomLayout = MultiMonitorCustomLayout.TryDecode(rawCustomLayout, out var customLayout);
                if (decodedCustomLayout) {
                    session.FullscreenDisplayLayout = customLayout.Displays;
                    customLayout.TryGetIntersectBounds(out var intersectBounds);

                    MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(DisplayHelper.GetDisplayCount(), session.FullscreenDisplayLayout.Count, true, intersectBounds.Width, intersectBounds.Height, App.PerDesktopSettings.MultiMonitorFullscreenMode);
                }
                else {
                    session.FullscreenDisplayLayout = [];
                    MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(DisplayHelper.GetDisplayCount(), 0, true);
                }
            }
            else if (mode == DesktopMode.Windowed) {
                session.FullscreenDisplayLayout = [];
                MultiMonitorEventLogger.LogMultiMonitorDesktopModeChangeEventToTap(DisplayHelper.GetDisplayCount(), 0, true);
            }

            if (toolbar != null) {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("Moving the toolbar has been enabled.");
                toolbar.AllowMoving = true;
                // The toolbar restores its saved state for the new mode before it is shown again.
                // The transparency update then runs against the restored state.
                toolbar.RestoreFullState(mode);
                session.AppWindow?.Show();
                session.AppWindow?.UpdateTransparency();
            }

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_EnableAppProtection]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);

            // WParam 1 turns on screen capture protection and LParam 1 turns on key logging
            // protection. When both are 0, AppProtection.Enable is not called, and this message
            // never turns protection off.
            var enableScreenProtection = (uint)e.Message.WParam == 1u;
            var enableKeyLoggingProtection = (int)e.Message.LParam == 1;
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Enable AppProtection features: [ScreenCaptureProtection: {0}, KeyLoggingProtection: {1}].", enableScreenProtection, enableKeyLoggingProtection);

            if (enableKeyLoggingProtection || enableScreenProtection) {
                var AppProtectionSuccessfullyEnabled = AppProtection.Enable(enableScreenProtection, enableKeyLoggingProtection);
                TraceModule<MyTraceModuleInstaller>.TraceVerbose("AppProtection features {0}", AppProtectionSuccessfullyEnabled ? "were enabled successfully." : "were NOT enabled successfully.");
            }

            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_TopMostChanged]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            var value = (uint)e.Message.WParam;
            // Only a WParam of exactly 1 means topmost. Any other value clears it.
            var topmost = value == 1u;
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Update topmost state to {0}", topmost);

            TraceModule<MyTraceModuleInstaller>.AoTraceDebugInfo("Update topmost state to {0}", topmost);
            App.SessionModel?.AppWindow?.SetTopMost(topmost);
            e.Handled = true;
        }
        else if (messageId == WindowMessageComm.RegisteredMessages[WindowMessageType.ENG2UI_SessionClosing]) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Session is closing.");

            // The terminate event is logged before the model's OnClosing runs.
            ToolBarEventLogger.LogSessionTerminateEvent();

            App.SessionModel?.OnClosing();
            e.Handled = true;
        }
        else if (messageId == MessageConstants.WM_POWERBROADCAST) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Received: {0}", e.Message);

            uint wParam = (uint)e.Message.WParam;
            if (wParam == MessageConstants.PBT_APMRESUMEAUTOMATIC) {
                var message = "Session resuming from sleep or hibernation.";
                TraceModule<MyTraceModuleInstaller>.TraceVerbose(message);
                TraceModule<MyTraceModuleInstaller>.AoTraceCriticalInfo(message);

                // After an automatic resume from sleep, the app exits when App.GetParentProcessId
                // returns 0.
                if (App.GetParentProcessId() == 0u) {
                    App.TriggerExit();
                }
            }
        }
    }

    /// <summary>
    /// Runs on the CCM SDK's callback thread, which is why toolbar and window changes are queued to
    /// the dispatcher.
    /// </summary>
    private void OnCcmSessionStateEvent(int ccmSessionId, CCMSessionStateEventID eventID) {
        TraceModule<MyTraceModuleInstaller>.TraceVerbose("OnSessionStateEvents: ccmSessionId={0}, eventID={1}", (uint)ccmSessionId, eventID);

        // Events for other CCM sessions are dropped. While App.Parameters is null, the comparison
        // with null is always unequal, so every event is dropped.
        if (ccmSessionId != (int?)App.Parameters?.SessionId) {
            return;
        }

        if (eventID == CCMSessionStateEventID.CCMSession_ModAuthBegin) {
            TraceModule<MyTraceModuleInstaller>.TraceInformation("CCM ModAuthBegin — disabling toolbar interaction during modern auth. toolbarDisabledOnModAuth: {0}", _toolbarDisabledOnModAuth);
            if (!_toolbarDisabledOnModAuth) {
                _toolbarDisabledOnModAuth = true;
                DispatcherQueue.TryEnqueue(() => {
                    var session = App.SessionModel;
                    if (session != null) {
                        // Suspends toolbar commands and stops the toolbar window from taking
                        // activation while the authentication prompt is up. ModAuthEnd undoes both
                        // changes.
                        session.Toolbar?.SetCommandExecutionLevel(CommandExecutionLevel.None);
                        session.AppWindow?.SetNoActivate(true);
                    }
                });
            }
        } else if (eventID == CCMSessionStateEventID.CCMSession_ModAuthEnd) {
            TraceModule<MyTraceModuleInstaller>.TraceInformation("CCM ModAuthEnd — restoring toolbar interaction after modern auth. toolbarDisabledOnModAuth: {0}", _toolbarDisabledOnModAuth);
            if (_toolbarDisabledOnModAuth) {
                _toolbarDisabledOnModAuth = false;
                DispatcherQueue.TryEnqueue(() => {
                    var session = App.SessionModel;
                    if (session != null) {
                        session.Toolbar?.ResetCommandExecutionLevel();
                        session.AppWindow?.SetNoActivate(false);
                    }
                });
            }
        }
    }

    #endregion

    #region Private Async Methods

    /// <summary>
    /// Posts UI2ENG_Started with this window's handle in WParam, so the session knows where to send
    /// ENG2UI_Started. It repeats every second until _sessionReady is set.
    /// </summary>
    private async Task Task_IsSessionReady() {
        TraceModule<MyTraceModuleInstaller>.TraceInformation("Started checking if the session is ready.");

        var hWnd = (HWND)this.GetWindowHandle();

        while (true) {
            TraceModule<MyTraceModuleInstaller>.TraceVerbose("Posting message to session window 'UI2ENG_Started'.");
            _ = WindowMessageComm.PostMessage(
                    (HWND)App.SessionWindowHandle,
                    WindowMessageType.UI2ENG_Started,
                    (nuint)hWnd.Value,
                    0);

            await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(true);

            // The flag is checked after the delay, so at least one UI2ENG_Started is always
            // posted, even when the session is already closing.
            if (_sessionReady) {
                break;
            }
        }
    }

    /// <summary>
    /// Runs on the thread pool. Every 500 ms it compares the session and toolbar windows, and it
    /// sends all model changes through the dispatcher. The session model and both handles are
    /// captured once at the start, and the loop returns early if any of them is missing.
    /// </summary>
    private async void SyncWindows() {
        TraceModule<MyTraceModuleInstaller>.TraceInformation("Started syncing session and mock windows.");

        var session = App.SessionModel;
        if (session == null) {
            return;
        }

        var hWndSession = App.InternalSessionWindowHandle;
        if (hWndSession.IsNull) {
            TraceModule<MyTraceModuleInstaller>.TraceError("Cannot sync windows since session window is not available.");
            return;
        }

        var hWndMock = (HWND)(App.SessionModel?.AppWindow?.GetWindowHandle() ?? (nint)HWND.Null);
        if (hWndMock.IsNull) {
            TraceModule<MyTraceModuleInstaller>.TraceError("Cannot sync windows since mock window is not available.");
            return;
        }

        while (_syncWindows) {
            // Each iteration runs under _syncLock so that the closing handler can wait for it. The
            // flag is re-read inside because closing may have cleared it while this iteration
            // waited.
            using (var _ = TryAcquireSyncLock(out bool lockAcquired)) {
                if (!_syncWindows) {
                    break;
                }

                if (lockAcquired) {
                    if (session.DesktopMode == DesktopMode.Windowed) {
                        // In windowed mode the toolbar window follows the session window's outer
                        // rectangle. If either GetWindowRect call fails, the loop ends for good.
                        if (!PInvoke.GetWindowRect(hWndSession, out RECT rect1)) {
                            break;
                        }

                        if (!PInvoke.GetWindowRect(hWndMock, out RECT rect2)) {
                            break;
                        }

                        // Any difference in position or size refreshes DpiScale. That update is
                        // queued before the move and resize, so they see the new scale.
                        if (rect1.X != rect2.X || rect1.Y != rect2.Y ||
                            rect1.Width != rect2.Width || rect1.Height != rect2.Height) {

                            var scale = PInvoke.GetDpiForWindow(App.InternalSessionWindowHandle) / 96d;

                            DispatcherQueue.TryEnqueue(() => {
                                session.DpiScale = scale;
                            });
                        }

                        if (rect1.X != rect2.X || rect1.Y != rect2.Y) {
                            DispatcherQueue.TryEnqueue(() => {
                                session.MoveSession(rect1.X, rect1.Y);
                            });
                        }

                        if (rect1.Width != rect2.Width || rect1.Height != rect2.Height) {
                            // Resizing is skipped while the session is minimized, because its
                            // rectangle then shows the minimized placement rather than a real
                            // size.
                            if (!session.IsMinimized) {
                                DispatcherQueue.TryEnqueue(() => {
                                    session.ResizeSession(rect1.Width, rect1.Height);

                                    // Snap to a horizontal edge if appropriate
                                    session.Toolbar?.SnapToDockedEdge();
                                });
                            }
                        }
                    }
                    else {
                        // In the other modes, this walks down the z-order from the toolbar window
                        // with GW_HWNDNEXT. Reaching either session handle means the toolbar
                        // window is above the session. Reaching a null handle means the session
                        // was not found below it.
                        HWND currentWnd = hWndMock;
                        while (!currentWnd.IsNull) {
                            if (currentWnd == App.SessionWindowHandle || currentWnd == App.InternalSessionWindowHandle) {
                                break;
                            }

                            currentWnd = PInvoke.GetWindow(currentWnd, GET_WINDOW_CMD.GW_HWNDNEXT);
                        }

                        if (currentWnd.IsNull) {
                            TraceModule<MyTraceModuleInstaller>.TraceWarning("Detected z-order issue where EngineUI's window is not above the session.");

                            bool sessionWndTopMost = ((WINDOW_EX_STYLE)(uint)PInvoke.GetWindowLong(App.SessionWindowHandle, WINDOW_LONG_PTR_INDEX.GWL_EXSTYLE)).HasFlag(WINDOW_EX_STYLE.WS_EX_TOPMOST);
                            TraceModule<MyTraceModuleInstaller>.TraceWarning("      SessionTopMost={0}", sessionWndTopMost);

                            bool ctxWndTopMost = ((WINDOW_EX_STYLE)(uint)PInvoke.GetWindowLong(hWndMock, WINDOW_LONG_PTR_INDEX.GWL_EXSTYLE)).HasFlag(WINDOW_EX_STYLE.WS_EX_TOPMOST);
                            TraceModule<MyTraceModuleInstaller>.TraceWarning("      EngineUITopMost={0}", ctxWndTopMost);

                            TraceModule<MyTraceModuleInstaller>.AoTraceImportantWarning("Detected z-order issue where EngineUI's window is not above the session: SessionTopMost={0}, EngineUITopMost={1}", sessionWndTopMost, ctxWndTopMost);
                            // The only correction made is to copy the session window's
                            // WS_EX_TOPMOST state to the toolbar window, and only when the two
                            // differ. If both already match, the z-order issue is only logged.
                            if (ctxWndTopMost != sessionWndTopMost) {
                                if (!(App.SessionModel?.AppWindow?.DispatcherQueue?.TryEnqueue(() => {
                                    App.SessionModel?.AppWindow?.SetTopMost(sessionWndTopMost);
                                }) ?? false)) {
                                    TraceModule<MyTraceModuleInstaller>.AoTraceImportantWarning("Failed to enqueue SetTopMost call.");
                                    TraceModule<MyTraceModuleInstaller>.TraceWarning("Failed to enqueue SetTopMost call.");
                                }
                            }
                        }
                    }
                }
                else {
                    TraceModule<MyTraceModuleInstaller>.AoTraceImportantWarning("Failed to acquire sync windows lock.");
                    TraceModule<MyTraceModuleInstaller>.TraceWarning("Failed to acquire sync windows lock.");
                }
            }

            // Checking again after the lock is released ends the loop without a further 500 ms
            // delay when closing began during this iteration.
            if (!_syncWindows) {
                break;
            }

            await Task.Delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(false);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Waits up to SyncLockTimeout for _syncLock and reports whether it was taken through
    /// lockAcquired. The returned scope is always disposed with using.
    /// </summary>
    private DisposableScope TryAcquireSyncLock(out bool lockAcquired) => ThreadingHelper.TryAcquireLock(_syncLock, SyncLockTimeout, out lockAcquired);

    #endregion
}
