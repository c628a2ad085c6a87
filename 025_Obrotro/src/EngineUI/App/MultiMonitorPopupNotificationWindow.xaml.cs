/*
 * Shows a non-resizable tool window modal to the session window; its size follows its XAML
 * content, and its position is set from outside through Move. The constructor wires the event
 * handlers, sets a transparent backdrop, configures the WinUIEx window manager and window styles,
 * and only then shows the window modally. Changes in content size are copied into both the window
 * manager and the view model, which then recenters. Activation changes are posted to the session
 * window as focus messages, and Destroy closes the window on its dispatcher queue.
 */
#pragma warning disable 1591

using Obrotro.Diagnostics.Tracing;
using WinUIEx;

namespace Obrotro.EngineUI.App
{
    /// <summary>
    /// MultiMonitorPopupNotificationWindow.
    /// </summary>
    internal sealed partial class MultiMonitorPopupNotificationWindow : global::Microsoft.UI.Xaml.Window
    {
        public readonly WinUIEx.WindowManager Manager;
        public readonly MultiMonitorPopupNotificationViewModel ViewModel;
        /// <summary>
        /// Holds the scale read at load and after each move where the scale changed; Move compares
        /// the current scale with it to detect a display with different scaling.
        /// </summary>
        private double _rasterizationScale;

        public MultiMonitorPopupNotificationWindow(MultiMonitorPopupNotificationViewModel model)
        {
            ViewModel = model;
            // Must run before the handlers below are attached, because it creates
            // _MultiMonitorPopupNotification.
            InitializeComponent();

            Closed += MultiMonitorPopupNotificationWindow_Closed;
            Activated += MultiMonitorPopupNotificationWindow_Activated;
            _MultiMonitorPopupNotification.Loaded += MultiMonitorPopupNotification_Loaded;
            _MultiMonitorPopupNotification.SizeChanged += MultiMonitorPopupNotification_SizeChanged;

            SystemBackdrop = new WinUIEx.TransparentTintBackdrop();

            Manager = WinUIEx.WindowManager.Get(this);
            Manager.MinWidth = 0;
            Manager.MinHeight = 0;
            Manager.IsAlwaysOnTop = false;
            Manager.IsMaximizable = false;
            Manager.IsMinimizable = false;
            Manager.IsResizable = false;
            Manager.PresenterKind = Microsoft.UI.Windowing.AppWindowPresenterKind.Overlapped;
            Manager.WindowMessageReceived += Manager_WindowMessageReceived;

            WinUIEx.WindowExtensions.SetExtendedWindowStyle(this, WinUIEx.ExtendedWindowStyle.ToolWindow);
            WinUIEx.WindowExtensions.SetWindowStyle(this, WinUIEx.WindowStyle.ClipSiblings | WinUIEx.WindowStyle.MinimizeBox | WinUIEx.WindowStyle.MaximizeBox);

            // Called last, so the window is shown only after its styles, backdrop and handlers are
            // in place.
            Extensions.ShowModal(this, App.SessionWindowHandle);

        }


        private void MultiMonitorPopupNotificationWindow_Activated(object sender, Microsoft.UI.Xaml.WindowActivatedEventArgs args)
        {
            // PostMessage serializes through the session window thread
            // where the modality workaround is applied. Don't use direct function
            // call.
            Windows.Win32.Foundation.HWND handle = App.SessionWindowHandle;
            // Any state other than Deactivated, whether code or pointer activation, posts FOCUS.
            Obrotro.Utility.WindowMessageType type = (args.WindowActivationState == Microsoft.UI.Xaml.WindowActivationState.Deactivated) ? Obrotro.Utility.WindowMessageType.LOSE_FOCUS : Obrotro.Utility.WindowMessageType.FOCUS;
            Obrotro.Utility.WindowMessageComm.PostMessage(handle, type, 0, 0);
        }

        private void MultiMonitorPopupNotification_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            _rasterizationScale = this.GetRasterizationScale();
        }

        private void Manager_WindowMessageReceived(object sender, WinUIEx.Messaging.WindowMessageEventArgs e)
        {
            // Passes every window message to the shared helper.
            WindowManagerHelper.OnWindowMessageReceived(sender, e);
        }

        public void Destroy()
        {
            // Close is queued on the window's own dispatcher rather than called directly, so
            // Destroy can be called from another thread.
            DispatcherQueue.TryEnqueue(Close);
        }

        private void MultiMonitorPopupNotificationWindow_Closed(object sender, Microsoft.UI.Xaml.WindowEventArgs args)
        {
            TraceModule<MyTraceModuleInstaller>.TraceInformation("MultiMonitorPopupNotificationWindow window closed.");
        }

        private void MultiMonitorPopupNotificationWindow_KeyboardAcceleratorInvoked(Microsoft.UI.Xaml.Input.KeyboardAccelerator accelerator, Microsoft.UI.Xaml.Input.KeyboardAcceleratorInvokedEventArgs args)
        {
            KeyboardHelper.OnKeyboardAcceleratorInvoked(accelerator, args);
        }

        private void MultiMonitorPopupNotification_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
            Manager.Width = _MultiMonitorPopupNotification.ActualSize.X;
            Manager.Height = _MultiMonitorPopupNotification.ActualSize.Y;
            ViewModel.Width = _MultiMonitorPopupNotification.ActualSize.X;
            ViewModel.Height = _MultiMonitorPopupNotification.ActualSize.Y;
            // Recenter runs after Width and Height are set, so it uses the new size.
            ViewModel.Recenter();
        }

        public void Move(double x, double y)
        {
            // If the scale differs from the recorded one, as when moving from a 1.0 display to a
            // 1.5 display, the window is moved and resized together to reapply the size, and the
            // new scale is recorded. Otherwise only the position changes, and the coordinates are
            // truncated to int.
            var rasterizationScale = this.GetRasterizationScale();
            if (_rasterizationScale != rasterizationScale)
            {
                this.MoveAndResize(x, y, ViewModel.Width, ViewModel.Height);
                _rasterizationScale = rasterizationScale;
            }
            else
            {
                WinUIEx.WindowExtensions.Move(this, (int)x, (int)y);
            }
        }
    }
}
