/*
 * Hosts the toolbar view in a borderless, non-resizable tool window owned by the session window,
 * and passes state between Win32 messages, pointer input and ToolbarViewModel. The constructor
 * sets the window's styles through WinUIEx and CsWin32 calls. It then hooks a message handler that
 * forwards deactivation to the session window, mirrors WM_ENABLE into the view model and reasserts
 * topmost placement after extended-style changes. Drags become physical-pixel screen positions
 * handed to the view model, which snaps the toolbar to an edge when a drag ends or the size
 * changes. A lazily created dispatcher timer collapses the toolbar two seconds after the pointer
 * leaves.
 */
using System;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Dwm;
using Windows.Win32.UI.WindowsAndMessaging;
using WinRT;
using WinUIEx;
using WinUIEx.Messaging;
using Obrotro.Accessibility;
using Obrotro.Diagnostics.Tracing;
using System.Threading.Tasks;
using Windows.System;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using UIXRoutedEventArgs = Microsoft.UI.Xaml.RoutedEventArgs;
using EWindowStyle = WinUIEx.WindowStyle;
using UwpWindowStyle = Windows.Win32.UI.WindowsAndMessaging.WINDOW_STYLE;
using UwpWindowStyleEx = Windows.Win32.UI.WindowsAndMessaging.WINDOW_EX_STYLE;
using WS = Windows.Win32.UI.WindowsAndMessaging.WINDOW_STYLE;
using WSEX = Windows.Win32.UI.WindowsAndMessaging.WINDOW_EX_STYLE;
using EWSEX = WinUIEx.ExtendedWindowStyle;
using SWP = Windows.Win32.UI.WindowsAndMessaging.SET_WINDOW_POS_FLAGS;
using Trace = Obrotro.Diagnostics.Tracing.TraceModule<Obrotro.EngineUI.App.MyTraceModuleInstaller>;

namespace Obrotro.EngineUI.App;

internal sealed partial class ToolbarWindow : Window
{
    /// <summary>
    /// Distance that either axis of the cumulative translation must exceed before a manipulation
    /// counts as a drag; a move of exactly 6 does not start one, 7 does.
    /// </summary>
    private const int DraggingThresholdPixels = 6;
    /// <summary>
    /// Created on the first pointer exit and reused afterwards; it is null until then, so every use
    /// is null-checked.
    /// </summary>
    private DispatcherQueueTimer _collapseTimer;
    /// <summary>
    /// Screen position, in physical pixels, where the current manipulation started; each drag
    /// target is an offset from this point.
    /// </summary>
    private double _dragX;
    private double _dragY;
    private bool _isDragging;
    /// <summary>
    /// Display scale captured when the toolbar loads and updated by Move when it changes; it
    /// converts view-relative positions and translations to physical pixels.
    /// </summary>
    private double _rasterizationScale;
    /// <summary>
    /// Set while handling WM_STYLECHANGING from the pending extended style, and read when
    /// WM_STYLECHANGED arrives.
    /// </summary>
    private bool _shouldBeTopmost;

    public readonly ToolbarViewModel ViewModel;
    public readonly WindowManager Manager;

    public unsafe ToolbarWindow(ToolbarViewModel model)
    {
        ViewModel = model;
        // InitializeComponent builds the XAML tree, so it must run before the _Toolbar element's
        // events can be hooked.
        InitializeComponent();
        _Toolbar.Loaded += Toolbar_Loaded;
        _Toolbar.SizeChanged += Toolbar_SizeChanged;
        _Toolbar.KeyDown += Toolbar_KeyDown;
        _Toolbar.PointerEntered += Toolbar_PointerEntered;
        _Toolbar.PointerExited += Toolbar_PointerExited;
        Closed += ToolbarWindow_Closed;
        // Translation-only manipulation on the whole content turns a press-and-drag anywhere on
        // the toolbar into a window move.
        Content.ManipulationStarted += Content_ManipulationStarted;
        Content.ManipulationCompleted += Content_ManipulationCompleted;
        Content.ManipulationDelta += Content_ManipulationDelta;
        Content.ManipulationMode = ManipulationModes.TranslateX | ManipulationModes.TranslateY;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        SystemBackdrop = new TransparentTintBackdrop();

        Manager = WindowManager.Get(this);
        Manager.MinWidth = 0;
        Manager.MinHeight = 0;
        Manager.IsAlwaysOnTop = false;
        Manager.IsMaximizable = false;
        Manager.IsMinimizable = false;
        Manager.IsResizable = false;
        Manager.PresenterKind = AppWindowPresenterKind.Overlapped;
        Manager.WindowMessageReceived += Manager_WindowMessageReceived;

        // The overlapped presenter chosen just above exposes SetBorderAndTitleBar; removing both
        // leaves only the toolbar content visible.
        var presenter = Manager.AppWindow.Presenter as OverlappedPresenter;
        presenter.SetBorderAndTitleBar(false, false);

        var style = EWindowStyle.ClipSiblings | EWindowStyle.MinimizeBox | EWindowStyle.MaximizeBox;
        this.SetWindowStyle(style);

        // ToolWindow keeps the window off the taskbar and the Alt+Tab list.
        var styleEx = EWSEX.ToolWindow;
        this.SetExtendedWindowStyle(styleEx);

        var hwnd = (HWND)this.GetWindowHandle();
        // Asks DWM not to round the window's corners.
        var preference = (uint)DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_DONOTROUND;
        PInvoke.DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, &preference, sizeof(uint));

        // SWP_DRAWFRAME has the same value as SWP_FRAMECHANGED, so the system recalculates the
        // frame and the style changes above take effect; the other flags leave position, size,
        // z-order and activation untouched.
        var windowFlags = SWP.SWP_DRAWFRAME |
                          SWP.SWP_NOACTIVATE |
                          SWP.SWP_NOMOVE |
                          SWP.SWP_NOSIZE |
                          SWP.SWP_NOZORDER;
        PInvoke.SetWindowPos(hwnd, default, 0, 0, 0, 0, windowFlags);

        style = this.GetWindowStyle();
        Trace.TraceInformation(new TC(), "Window style = {0}", style);
        styleEx = this.GetExtendedWindowStyle();
        Trace.TraceInformation(new TC(), "Window extended style = {0}", styleEx);

        // An owned window stays above its owner in z-order and follows it when the owner is
        // minimized; Show comes last so the window first appears fully configured.
        this.SetOwner(App.SessionWindowHandle);
        this.Show();
    }

    /// <summary>
    /// Runs for every message; the shared helper handles it first, then the cases below add
    /// toolbar-specific work. No case marks the message as handled.
    /// </summary>
    private unsafe void Manager_WindowMessageReceived(object? sender, WindowMessageEventArgs e)
    {
        WindowManagerHelper.OnWindowMessageReceived(sender, e);

        switch (e.Message.MessageId)
        {
            case PInvoke.WM_ACTIVATE:
            {
                // The low word of wParam is the activation state; 0 (WA_INACTIVE) means this
                // window is losing activation, and lParam is then the window gaining it, which may
                // be null.
                var state = (uint)(int)e.Message.WParam & 0xFFFF;
                if (state == 0)
                {
                    var hwndOrigin = (HWND)e.Message.LParam;

                    var hwndSession = App.SessionWindowHandle;
                    var hwndToolbar = (HWND)this.GetWindowHandle();

                    // Ignore Win32 'activate' events if caused by a session toolbar window.
                    // The session window will receive the 'activate' event, and then explicitly
                    // inform the toolbar of its state.
                    if (hwndOrigin == hwndSession)
                        return;

                    // Ignore 'deactivate' events caused by a toolbar sub-window.
                    if (!(hwndOrigin.IsNull))
                    {
                        // The owner of the window gaining activation; a window owned by the
                        // session or toolbar window does not count as leaving the toolbar.
                        var hwndParent = PInvoke.GetWindow(hwndOrigin, GET_WINDOW_CMD.GW_OWNER);
                        if (hwndParent == hwndSession || hwndParent == hwndToolbar)
                            return;
                    }

                    // Any other deactivation is re-posted to the session window with the original
                    // parameters; PostMessage queues it instead of running it inside this handler.
                    PInvoke.PostMessage(hwndSession, PInvoke.WM_ACTIVATE, (WPARAM)e.Message.WParam, (LPARAM)e.Message.LParam);
                }
                break;
            }
            case PInvoke.WM_ENABLE:
            {
                // wParam is nonzero when the window is enabled; the value is mirrored into
                // ViewModel.IsEnabled.
                var enabled = (BOOL)(int)e.Message.WParam;
                Trace.TraceInformation(new TC(), "{0} toolbar window.", enabled ? "Enabling" : "Disabling");
                ViewModel.IsEnabled = enabled;
                break;
            }
            case PInvoke.WM_NCACTIVATE:
            {
                var activated = (BOOL)(int)e.Message.WParam;
                Trace.TraceInformation(new TC(), $"Message: {nameof(PInvoke.WM_NCACTIVATE)}");
                Trace.TraceInformation(new TC(), "    wParam = {0}", activated);

                // Refresh the toolbar's current state.
                if (activated != true)
                    this.CollapseTimer_Tick(_collapseTimer, null);
                break;
            }
            case PInvoke.WM_STYLECHANGING:
            {
                // wParam says whether the normal or the extended style is changing; only
                // extended-style changes are examined.
                var flags = (WINDOW_LONG_PTR_INDEX)(int)e.Message.WParam;
                if (flags == WINDOW_LONG_PTR_INDEX.GWL_EXSTYLE)
                {
                    var styleRef = (STYLESTRUCT*)e.Message.LParam;

                    var styleEx = (EWSEX)(int)styleRef->styleNew;
                    _shouldBeTopmost = styleEx.HasFlag(EWSEX.TopMost);
                }
                break;
            }
            case PInvoke.WM_STYLECHANGED:
            {
                var flags = (WINDOW_LONG_PTR_INDEX)(int)e.Message.WParam;
                // After the change, a topmost request is applied through SetWindowPos with
                // HWND_TOPMOST; SWP_NOSENDCHANGING suppresses WM_WINDOWPOSCHANGING for that call,
                // and only z-order changes.
                if (flags == WINDOW_LONG_PTR_INDEX.GWL_EXSTYLE && _shouldBeTopmost)
                {
                    var hwnd = (HWND)this.GetWindowHandle();
                    var windowFlags = SWP.SWP_DRAWFRAME |
                                      SWP.SWP_NOACTIVATE |
                                      SWP.SWP_NOMOVE |
                                      SWP.SWP_NOSENDCHANGING |
                                      SWP.SWP_NOSIZE;
                    PInvoke.SetWindowPos(hwnd, HWND.HWND_TOPMOST, 0, 0, 0, 0, windowFlags);
                }
                break;
            }
            case PInvoke.WM_WINDOWPOSCHANGING:
            {
                var winPos = (WINDOWPOS*)e.Message.LParam;
                // Only position changes that affect z-order (no SWP_NOZORDER) are traced, together
                // with the window this one is placed after.
                if (!winPos->flags.HasFlag(SWP.SWP_NOZORDER))
                {
                    Trace.TraceInformation(new TC(), $"Message: {nameof(PInvoke.WM_WINDOWPOSCHANGING)}");
                    var self = (HWND)this.GetWindowHandle();
                    Trace.TraceInformation(new TC(), "Moving toolbar window ({0}) after window ({1}).", self, winPos->hwndInsertAfter);
                }
                break;
            }
            case PInvoke.WM_WINDOWPOSCHANGED:
            {
                var winPos = (WINDOWPOS*)e.Message.LParam;
                if (!winPos->flags.HasFlag(SWP.SWP_NOZORDER))
                {
                    Trace.TraceInformation(new TC(), $"Message: {nameof(PInvoke.WM_WINDOWPOSCHANGED)}");
                    var self = (HWND)this.GetWindowHandle();
                    Trace.TraceInformation(new TC(), "Moved toolbar window ({0}) after window ({1}).", self, winPos->hwndInsertAfter);
                }
                break;
            }
        }
    }

    public void RefreshScrollView()
    {
        _Toolbar?.RefreshScrollView();
    }

    private void ToolbarWindow_Closed(object sender, WindowEventArgs args)
    {
        Trace.TraceInformation(new TC(), "Toolbar window was closed.");
    }

    private void ToolbarWindow_KeyboardAcceleratorInvoked(KeyboardAccelerator accelerator, KeyboardAcceleratorInvokedEventArgs args)
    {
        KeyboardHelper.OnKeyboardAcceleratorInvoked(accelerator, args);
    }

    /// <summary>
    /// Stops the timer and detaches from the view model before closing, so no tick or property
    /// change reaches a closing window; Close is queued on the dispatcher, so Destroy returns
    /// before the window actually closes.
    /// </summary>
    public void Destroy()
    {
        _collapseTimer?.Stop();
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        DispatcherQueue.TryEnqueue(Close);
    }

    private void Content_ManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
    {
        Trace.TraceVerbose(new TC(), "Event: ManipulationStarted");
        // The press point is converted to screen pixels: with scale 1.5, window X 100 and a press
        // at 20, _dragX becomes 100 + 30 = 130.
        _dragX = AppWindow.Position.X + e.Position.X * _rasterizationScale;
        _dragY = AppWindow.Position.Y + e.Position.Y * _rasterizationScale;
        e.Handled = true;
    }

    private void Content_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
    {
        // Cumulative translation is measured from the manipulation start, so adding it to the
        // start point gives an absolute target on each event rather than a running sum of deltas.
        var x = e.Cumulative.Translation.X;
        var y = e.Cumulative.Translation.Y;
        if (!_isDragging && (Math.Abs(x) > DraggingThresholdPixels || Math.Abs(y) > DraggingThresholdPixels))
        {
            _isDragging = true;
            // Commands stay disabled from the moment the threshold is crossed until the drag
            // completes.
            ViewModel.IsCommandExecutionEnabled = false;
        }

        if (_isDragging)
        {
            // Continuing the example: a cumulative X of 10 at scale 1.5 gives a target of 130 + 15
            // = 145.
            var dragX = _dragX + x * _rasterizationScale;
            var dragY = _dragY + y * _rasterizationScale;
            ViewModel.DragMove(dragX, dragY);
        }
    }

    private void Content_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
    {
        Trace.TraceVerbose(new TC(), "Event: ManipulationCompleted");

        if (_isDragging)
        {
            // A manipulation that never crossed the threshold leaves the drag count, position and
            // command state unchanged.
            SessionMetrics.Stats.ToolbarDragCount++;
            _isDragging = false;
            ViewModel.SnapToDockedEdge();
            // Re-enabling is queued, so it runs after the current input event has finished
            // dispatching rather than during it.
            DispatcherQueue.TryEnqueue(() => ViewModel.IsCommandExecutionEnabled = true);
        }

        e.Handled = true;
    }

    private void Toolbar_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Escape returns the foreground to the session window; SetForegroundWindow can fail, and
        // only its result is logged.
        if (e.Key == VirtualKey.Escape)
        {
            bool success = PInvoke.SetForegroundWindow(App.SessionWindowHandle);
            Trace.TraceInformation(new TC(), "{0} set session window to the foreground.", success ? "Successfully" : "Unsuccessfully");
        }
    }

    private void Toolbar_Loaded(object sender, UIXRoutedEventArgs e)
    {
        // This value is the baseline that Move compares against to decide whether to resize as
        // well as move.
        _rasterizationScale = this.GetRasterizationScale();
    }

    private void Toolbar_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The window and the view model both follow the toolbar's rendered size, so snapping and
        // later MoveAndResize calls use current dimensions.
        Manager.Width = _Toolbar.ActualSize.X;
        Manager.Height = _Toolbar.ActualSize.Y;
        ViewModel.Width = _Toolbar.ActualSize.X;
        ViewModel.Height = _Toolbar.ActualSize.Y;

        // During a drag the snap is skipped; the end of the drag snaps instead.
        if (!_isDragging)
            ViewModel.SnapToDockedEdge();
    }

    private void Toolbar_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        // Re-entering the toolbar cancels a pending collapse.
        _collapseTimer?.Stop();

        // IsGenerated is true for pointer events the framework synthesizes; only real pointer
        // input re-enables the leftmost button.
        if (!e.IsGenerated)
            _Toolbar.LeftMostButtonPointerEventsEnabled = true;
    }

    private void Toolbar_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        // No collapse countdown starts while the gripbar is visible or a flyout is open.
        if (ViewModel.GripbarVisibility == Visibility.Visible || _Toolbar.HasOpenFlyout)
            return;

        if (_collapseTimer == null)
        {
            _collapseTimer = DispatcherQueue.CreateTimer();
            // If CreateTimer returns null, no countdown runs, and the field stays null so the next
            // exit tries again.
            if (_collapseTimer != null)
            {
                // Fires two seconds after the latest exit; each later exit restarts the countdown
                // from zero.
                _collapseTimer.Interval = TimeSpan.FromMilliseconds(2000);
                _collapseTimer.Tick += CollapseTimer_Tick;
                _collapseTimer.Start();
            }
        }
        else
        {
            _collapseTimer.Stop();
            _collapseTimer.Start();
        }
    }

    private void CollapseTimer_Tick(DispatcherQueueTimer sender, object args)
    {
        // Also called directly on WM_NCACTIVATE, where the timer may still be running or may not
        // exist yet.
        _collapseTimer?.Stop();
        ViewModel.CollapseToolbar();
    }

    private void Toolbar_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!e.IsGenerated)
        {
            // One-shot handler: on the first real pointer move it removes itself and restores the
            // leftmost-button pointer events switched off by DisableLeftMostButtonPointerEvents.
            _Toolbar.PointerMoved -= Toolbar_PointerMoved;
            _Toolbar.LeftMostButtonPointerEventsEnabled = true;
        }
    }

    internal void DisableLeftMostButtonPointerEvents(int buttonCount = 2)
    {
        _Toolbar.LeftMostButtonPointerEventsEnabled = false;
        _Toolbar.PointerMoved += Toolbar_PointerMoved;
    }

    public void ShowConnectionStrengthIndicatorFlyout()
    {
      // Queued on the UI thread: the gripbar command runs first, and the connection-strength
      // button is clicked 100 ms later.
      DispatcherQueue.TryEnqueue( async () =>
      {
        ViewModel.GripbarClickedCommand.Execute(null);
        await Task.Delay(100);
        _Toolbar.ClickConnectionStrengthButton();
      });
    }

    public bool IsConnectionStrengthIndicatorShown()
    {
      return _Toolbar.IsConnectionStrengthFlyoutShown();
    }
    public void StartAccessibility()
    {
        Trace.TraceInformation(new TC(), "Accessibility focus was triggered.");
        // The callback passed to ExpandAndExecute brings this window to the foreground and gives
        // programmatic focus to the first focusable element, but only if that element is a
        // Control.
        ViewModel.ExpandAndExecute(() =>
        {
            var hwnd = (HWND)this.GetWindowHandle();
            bool success = PInvoke.SetForegroundWindow(hwnd);
            Trace.TraceInformation(new TC(), "The toolbar window was {0} set as the foreground window.", success ? "successfully" : "not successfully");

            var focus = FocusManager.FindFirstFocusableElement(_Toolbar);
            if (focus is Control control)
                control.Focus(FocusState.Programmatic);
        });
    }

    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only IsCommandExecutionEnabled is forwarded to the toolbar view; other property changes
        // are ignored here.
        if (e.PropertyName == nameof(ToolbarViewModel.IsCommandExecutionEnabled))
        {
            _Toolbar?.NotifyCommandExecutionEnabledChanged();
        }
    }

    public void Move(double x, double y)
    {
        // If the scale differs from the stored one, for example after a move to a monitor with
        // another DPI, the window is resized to the view model's width and height as well as
        // moved, and the new scale is stored; otherwise only the position changes.
        var rasterizationScale = this.GetRasterizationScale();
        if (_rasterizationScale != rasterizationScale)
        {
            Trace.TraceInformation(new TC(), "Moving and resizing toolbar window: [X={0}, Y={1}, Width={2}, Height={3}]", x, y, ViewModel.Width, ViewModel.Height);
            this.MoveAndResize(x, y, ViewModel.Width, ViewModel.Height);
            _rasterizationScale = rasterizationScale;
        }
        else
        {
        Trace.TraceInformation(new TC(), "Moving toolbar window: [X={0}, Y={1}]", x, y);
        // Coordinates are truncated toward zero to whole pixels, e.g. 145.9 becomes 145 and -0.5
        // becomes 0.
        WindowExtensions.Move(this, (int)x, (int)y);
        }
    }
}
