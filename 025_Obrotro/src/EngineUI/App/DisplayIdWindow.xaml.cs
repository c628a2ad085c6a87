/*
 * Shows a small borderless, always-on-top, non-resizable tool window that displays a numeric id,
 * placed relative to given screen bounds. The constructor sets the window style, owner and
 * position, and sizes the window to a fixed 120 by 120. Once the canvas loads, the embedded id
 * control gets the same size and the id. An Alt+F4 accelerator sets a flag that makes the next
 * closing request be cancelled, while Destroy queues Close through the UI action helper.
 */
using System.Drawing;
using Obrotro.Diagnostics.Tracing;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using WinUIEx;

namespace Obrotro.EngineUI.App;

internal sealed partial class DisplayIdWindow : Window
{
    public const int DefaultWidth = 120;

    public const int DefaultHeight = 120;

    private readonly WindowManager _manager;

    /// <summary>
    /// Set by the Alt+F4 accelerator and cleared by the next Closing event, so exactly one close
    /// request is cancelled per press.
    /// </summary>
    private bool _wasAltF4Pressed;

    public DisplayIdWindow(int id, Rectangle bounds)
    {
        Id = id;

        InitializeComponent();
        AppWindow.Closing += DisplayIdWindow_Closing;
        Canvas_main.Loaded += Canvas_Loaded;
        SystemBackdrop = new TransparentTintBackdrop();
        _manager = WindowManager.Get(this);
        _manager.MinWidth = 0;
        _manager.MinHeight = 0;
        _manager.IsAlwaysOnTop = true;
        _manager.IsMaximizable = false;
        _manager.IsMinimizable = false;
        _manager.IsResizable = false;
        _manager.PresenterKind = AppWindowPresenterKind.Overlapped;
        this.SetWindowStyle(WindowStyle.ClipSiblings | WindowStyle.MinimizeBox | WindowStyle.MaximizeBox);
        this.SetExtendedWindowStyle(ExtendedWindowStyle.ToolWindow);
        this.DisableRoundedCorners();
        // The handle falls back to 0 when there is no session model or app window, and then no
        // owner is set.
        var owner = new Windows.Win32.Foundation.HWND(App.SessionModel?.AppWindow?.GetWindowHandle() ?? 0);
        if (!owner.IsNull)
        {
            this.SetOwner(owner);
        }
        else
        {
            TraceModule<MyTraceModuleInstaller>.TraceWarning("Could not set {0} as owner window.", nameof(MockWindow));
        }
        var presenter = _manager.AppWindow.Presenter as OverlappedPresenter;
        // If the presenter is not overlapped, the cast yields null and the border and title bar
        // are left as they are.
        presenter?.SetBorderAndTitleBar(false, false);
        // Shifts the window by 120 on both axes, so bounds at (100, 50) give a 120x120 window at
        // (220, 170).
        const int offset = DefaultWidth;
        this.MoveAndResize(bounds.X + offset, bounds.Y + offset, DefaultWidth, DefaultHeight);
    }

    public int Id { get; private set; }

    public void Destroy()
    {
        var queue = DispatcherQueue;
        this.TryEnqueueUIAction(Close);
    }

    private void Canvas_Loaded(object sender, RoutedEventArgs e)
    {
        Identifier.Width = DefaultWidth;
        Identifier.Height = DefaultHeight;
        Identifier.ShowId(Id);
    }

    private void DisplayIdWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_wasAltF4Pressed)
        {
            _wasAltF4Pressed = false;
            args.Cancel = true;
        }
    }

    private void DisplayIdWindow_KeyboardAcceleratorInvoked(KeyboardAccelerator accelerator, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (accelerator.Key == VirtualKey.F4 &&
            accelerator.Modifiers == VirtualKeyModifiers.Menu)
        {
            _wasAltF4Pressed = true;
            // Marking it handled only records the press; the close itself is blocked in the
            // Closing handler.
            args.Handled = true;
        }
    }
}
