using Obrotro.Utility;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Win32.Foundation;
using WinUIEx;
using WinUIEx.Messaging;

namespace Obrotro.EngineUI.App
{
    /// <summary>
    /// This window hosts the MultiMonitorCustomLayout control.
    /// </summary>
    internal sealed partial class MultiMonitorCustomLayoutWindow : Window
    {
        /// <summary>
        /// Gets the WindowManager.
        /// </summary>
        public readonly WindowManager Manager;

        /// <summary>
        /// Gets the ViewModel.
        /// </summary>
        public readonly MultiMonitorCustomLayoutViewModel ViewModel;


        /// <summary>
        /// The RasterizationScale value.
        /// </summary>
        private double _rasterizationScale;

        /// <summary>
        /// Construct a new instance of the <see cref="MultiMonitorCustomLayoutWindow"/> class.
        /// </summary>
        public MultiMonitorCustomLayoutWindow(MultiMonitorCustomLayoutViewModel model)
        {
            ViewModel = model;

            this.InitializeComponent();
            this.Activated += MultiMonitorCustomLayoutWindow_Activated;
            this.Closed += MultiMonitorCustomLayoutWindow_Closed;

            this._MultiMonitorCustomLayout.Loaded += MultiMonitorCustomLayout_Loaded;
            this._MultiMonitorCustomLayout.SizeChanged += MultiMonitorCustomLayout_SizeChanged;
            this.SystemBackdrop = new TransparentTintBackdrop();

            this.Manager = WindowManager.Get(this);
            this.Manager.MinWidth = 0;
            this.Manager.MinHeight = 0;
            this.Manager.IsAlwaysOnTop = false;
            this.Manager.IsMaximizable = false;
            this.Manager.IsMinimizable = false;
            this.Manager.IsResizable = false;
            this.Manager.PresenterKind = Microsoft.UI.Windowing.AppWindowPresenterKind.Overlapped;
            this.Manager.WindowMessageReceived += Manager_WindowMessageReceived;

            // Hide from the alt-tab list
            this.SetExtendedWindowStyle(ExtendedWindowStyle.ToolWindow);
            // Replaces the default style, leaving no caption or sizing frame; the window is sized
            // only from code.
            this.SetWindowStyle(WindowStyle.ClipSiblings | WindowStyle.MinimizeBox | WindowStyle.MaximizeBox);
        }


        #region Events.

        /// <summary>
        /// Event handler for the Activated event.
        /// </summary>
        private void MultiMonitorCustomLayoutWindow_Activated(object sender, WindowActivatedEventArgs args)
        {
            HWND hwnd = App.SessionWindowHandle;
            // Any state other than Deactivated, including PointerActivated, counts as gaining
            // focus; the session window is told through enter and exit size-move messages.
            WindowMessageType messageType = (args.WindowActivationState != WindowActivationState.Deactivated) ?
                WindowMessageType.WindowEnterSizeMove : WindowMessageType.WindowExitSizeMove;

            // Posted rather than sent, so activation never waits on the session window's message
            // loop.
            WindowMessageComm.PostMessage(hwnd, messageType);

        }

        /// <summary>
        /// Event handler for the Manager WindowMessageReceived event.
        /// </summary>
        private void Manager_WindowMessageReceived(object sender, WindowMessageEventArgs e)
        {
            WindowManagerHelper.OnWindowMessageReceived(sender, e);
        }

        /// <summary>
        /// Destroy the window.
        /// </summary>
        public void Destroy()
        {
            // Close the window.
            this.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, Close);
        }

        /// <summary>
        /// Event handler for the Closed event.
        /// </summary>
        private void MultiMonitorCustomLayoutWindow_Closed(object sender, WindowEventArgs args)
        {
            MyTraceModule.TraceInformation("MultiMonitorCustomLayout window closed.");
        }

        /// <summary>
        /// Event Handler for the KeyboardAcceleratorInvoked event.
        /// </summary>
        private void MultiMonitorCustomLayoutWindow_KeyboardAcceleratorInvoked(KeyboardAccelerator accelerator, KeyboardAcceleratorInvokedEventArgs args)
        {
            KeyboardHelper.OnKeyboardAcceleratorInvoked(accelerator, args);
        }

        /// <summary>
        /// Event handler for the Loaded event.
        /// </summary>
        private void MultiMonitorCustomLayout_Loaded(object sender, RoutedEventArgs e)
        {
            // Caches the scale once the control is in the visual tree, as the baseline for Move.
            _rasterizationScale = this.GetRasterizationScale();
        }

        /// <summary>
        /// Event handler for the SizeChanged event.
        /// </summary>
        private void MultiMonitorCustomLayout_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the window the same size as the control; MinWidth and MinHeight of zero let it
            // shrink to any size the control takes.
            Manager.Width = _MultiMonitorCustomLayout.ActualSize.X;
            Manager.Height = _MultiMonitorCustomLayout.ActualSize.Y;
            ViewModel.Width = _MultiMonitorCustomLayout.ActualSize.X;
            ViewModel.Height = _MultiMonitorCustomLayout.ActualSize.Y;
            // Runs after both view model dimensions are set, so the recentering uses the new size.
            ViewModel.Recenter();
        }

        #endregion


        /// <summary>
        /// Reset.
        /// </summary>
        internal void Reset()
        {
            // The null check covers a call made before InitializeComponent has set the field.
            _MultiMonitorCustomLayout?.ResetClicked();
        }

        /// <summary>
        /// Move the window.
        /// </summary>
        /// <remarks>
        /// This also compensates for rasterization scale changes by resizing the window.
        /// </remarks>
        public void Move(double x, double y)
        {
            double rasterizationScale = this.GetRasterizationScale();

            // The scale is cached on Loaded and refreshed only here, so a move that crosses onto a
            // display with different scaling resizes once; later moves on that display take the
            // cheaper position-only path.
            if (_rasterizationScale != rasterizationScale)
            {
                // Width and height come from the view model, which holds the control's last
                // ActualSize in effective pixels, so the window is rescaled to the new display's
                // scaling instead of keeping the old one's physical size.
                this.MoveAndResize(x, y, ViewModel.Width, ViewModel.Height);
                _rasterizationScale = rasterizationScale;
            }
            else
            {
                // Position-only move; the integer cast drops fractions, so 10.7 becomes 10.
                WindowExtensions.Move(this, (int)x, (int)y);
            }
        }

    }
}
