/*
 * Reacts to changes in a session's display count. It either runs a remembered multi-monitor choice
 * or shows a modal popup where the user picks one. The constructor subscribes to the session's
 * DisplayChanged event, and Close must be called to remove that subscription. Only one popup
 * exists at a time, held in App.MultiMonitorPopupNotificationWindow, which the create, close and
 * display-change paths all read and reset. While the popup is showing, the session window is
 * disabled; it is enabled again when the popup closes or fails to show. Move and Recenter keep the
 * popup's position inside the session's area.
 */
using Obrotro.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Drawing;
using System.Linq;
using Windows.Win32;
using Windows.Win32.Foundation;
using WinUIEx;
using WinRT;
using Microsoft.UI.Xaml.Data;
using WinRT.Obrotro_EngineUI_AppVtableClasses;
using Obrotro.Diagnostics.Tracing;
using System.Runtime.CompilerServices;
using Obrotro.Settings.Library;

namespace Obrotro.EngineUI.App
{
    [WinRTExposedType(typeof(WinRT.Obrotro_EngineUI_AppVtableClasses.Obrotro_EngineUI_App_SessionViewModelWinRTTypeDetails))]
    internal partial class MultiMonitorPopupNotificationViewModel : ObservableObject
    {
        /// <summary>
        /// X and Y hold the last position applied by Move. Move and Recenter multiply Width and
        /// Height by the monitor DPI scale before comparing them with session coordinates.
        /// </summary>
        [ObservableProperty] private double _x = 0;
        [ObservableProperty] private double _y = 0;
        [ObservableProperty] private double _width = 0;
        [ObservableProperty] private double _height = 0;
        [ObservableProperty] private bool _isEnabled = true;

        /// <summary>
        /// The session whose DisplayChanged event drives this view model and whose bounds and
        /// toolbar position place the popup.
        /// </summary>
        public SessionViewModel Session;

        public MultiMonitorPopupNotificationViewModel(SessionViewModel session)
        {
            Session = session;
            // This event subscription keeps the view model reachable from the session until Close
            // removes the handler.
            Session.DisplayChanged += Session_DisplayChanged;
        }

        /// <summary>
        /// Navigates the MultiMonitorPopupNotificationWindow window to be displayed
        /// </summary>
        public void ShowWindow()
        {
            // The local Closed handler below captures this handle, so the same window is enabled
            // again when the popup closes.
            var sessionWindow = App.SessionWindowHandle;
            HWND toolbarWindow = (HWND)App.ToolbarWindow.GetWindowHandle();

            // Don't open if session window is not enabled (ie session window has a modal open)
            if (!PInvoke.IsWindowEnabled(sessionWindow))
            {
                return;
            }

            CreateWindow();

            if (App.MultiMonitorPopupNotificationWindow == null)
            {
                return;
            }

            // Show modal window for user options
            try
            {
                // The handler is attached before the session is disabled, so closing the popup at
                // any point after it shows enables the session window again.
                App.MultiMonitorPopupNotificationWindow.Closed += OnMultiMonitorPopupNotificationWindowClosed;

                // Disabling the session window makes the popup modal to it. The IsWindowEnabled
                // check at the top also sees this, so a second ShowWindow call while the popup is
                // up returns early.
                PInvoke.EnableWindow(sessionWindow, false);
                App.MultiMonitorPopupNotificationWindow.ShowModal(toolbarWindow);
            }
            catch (Exception)
            {
                // If attaching the handler or showing the popup throws, the session is enabled and
                // brought to the front so it is not left unusable.
                PInvoke.EnableWindow(sessionWindow, true);
                PInvoke.SetForegroundWindow(sessionWindow);
            }

            // Removes itself from the window's Closed event before enabling the captured session
            // handle again.
            void OnMultiMonitorPopupNotificationWindowClosed(object sender, Microsoft.UI.Xaml.WindowEventArgs args)
            {
                ((MultiMonitorPopupNotificationWindow)sender).Closed -= OnMultiMonitorPopupNotificationWindowClosed;
                PInvoke.EnableWindow(sessionWindow, true);
            }
        }

        private void CreateWindow()
        {
            // Closing and clearing the old instance first keeps at most one popup alive.
            if (App.MultiMonitorPopupNotificationWindow != null)
            {
                // Close single instance window if exist
                App.MultiMonitorPopupNotificationWindow.Close();
                App.MultiMonitorPopupNotificationWindow = null;
            }
            App.MultiMonitorPopupNotificationWindow = new MultiMonitorPopupNotificationWindow(this);
        }

        /// <summary>
        /// Close the MultiMonitorPopupNotificationWindow window
        /// </summary>
        public void CloseWindow()
        {
            // Clearing the reference lets the open-popup check in Session_DisplayChanged show a
            // popup again on the next display increase.
            App.MultiMonitorPopupNotificationWindow?.Destroy();
            App.MultiMonitorPopupNotificationWindow = null;
        }

        /// <summary>
        /// Dispose button options event handler and close MultiMonitorPopupNotificationWindow window
        /// </summary>
        public void Close()
        {
            // Removing the handler first stops a display change during teardown from reopening the
            // popup.
            Session.DisplayChanged -= Session_DisplayChanged;

            CloseWindow();
        }

        private void Session_DisplayChanged(object sender, DisplayChangedEventArgs args)
        {
            TraceModule.TraceEntryExit();

            // With multi-monitor support off, display changes leave any open popup untouched.
            if (!App.GlobalSettings.IsMultiMonitorSupportEnabled())
            {
                TraceModule.TraceInformation("Session_DisplayChanged: Multi-monitor not supported, ignoring event.");
                return;
            }

            // Null args fall back to an old count of 0 and the live display count. For example,
            // with two displays attached this gives 0 and 2, which passes the check below.
            int oldDisplayCount = args?.OldDisplayCount ?? 0;
            int newDisplayCount = args?.NewDisplayCount ?? DisplayHelper.GetDisplayCount();

            TraceModule.TraceInformation("Session_DisplayChanged: OldDisplayCount={0} NewDisplayCount={1}", oldDisplayCount, newDisplayCount);
            // Only growth to two or more displays continues. Going from 2 to 1 or 3 to 2 closes
            // the popup, while 1 to 2 and 2 to 3 go on.
            if ((newDisplayCount <= oldDisplayCount) || (newDisplayCount < 2))
            {
                CloseWindow();
                return;
            }

            // An increase while the popup is already showing does not create a second one.
            if (App.MultiMonitorPopupNotificationWindow != null)
            {
                return;
            }

            // A missing DesktopSettings yields null, and null or any unmatched value falls to the
            // default, which asks the user through the popup. The handler calls here pass no
            // remember flag, so they leave the stored setting as it is.
            switch (App.DesktopSettings?.MultiMonitor_NotificationAction)
            {
                case NotificationActions.ExtendToAllDisplays:
                    OnExtendToAllDisplaysClicked();
                    break;
                case NotificationActions.CustomLayout:
                    OnCustomLayoutClicked();
                    break;
                case NotificationActions.ConfigureLater:
                    // Keep the session window layout unchanged
                    break;
                default:
                    ShowWindow();
                    break;
            }
        }

        /// <summary>
        /// Moves the multimon popup notification window to the given coordinates, kept within the session window
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void Move(double x, double y)
        {
            // The clamp area is the toolbar's display if that display lies wholly inside the
            // session bounds, and otherwise the whole session bounds. Only its centre is used, to
            // pick the DPI scale.
            var sessionDisplayBounds = Session.GetBounds();

            bool foundDisplay = DisplayHelper.GetDisplayBoundsFromPoint(
                (int)Session.Toolbar.X, (int)Session.Toolbar.Y, out Rectangle displayBounds);

            Rectangle currentDisplayBounds = (foundDisplay && sessionDisplayBounds.Contains(displayBounds)) ? displayBounds : sessionDisplayBounds;

            // Width / 2 is integer division on the int Rectangle fields, so X 1920 and Width 1921
            // give a centre of 2880.
            double s_centerX = currentDisplayBounds.X + currentDisplayBounds.Width / 2;
            double s_centerY = currentDisplayBounds.Y + currentDisplayBounds.Height / 2;

            float dpi = DisplayHelper.GetDpiScaleForMonitorWithPoint((int)s_centerX, (int)s_centerY);
            double mmw = Width * dpi;
            double mmh = Height * dpi;

            // Clamp to session window bounds
            if (x < Session.X)
                x = Session.X;

            // The right and bottom checks run after the left and top ones, so when the scaled
            // popup is larger than the session they decide the final position.
            if (x + mmw > Session.X + Session.Width)
                x = Session.X + Session.Width - mmw;

            if (y < Session.Y)
                y = Session.Y;

            if (y + mmh > Session.Y + Session.Height)
                y = Session.Y + Session.Height - mmh;

            // X and Y come from ObservableProperty, so these assignments raise PropertyChanged
            // even when there is no window to move.
            X = x;
            Y = y;
            App.MultiMonitorPopupNotificationWindow?.Move(X, Y);
        }

        /// <summary>
        /// Move the multimon popup notification window
        /// </summary>
        public void Recenter()
        {
            // Uses the same display rectangle and DPI lookup as Move, then offsets the centre by
            // half the scaled size. For example, a centre of 960,540 with a 400 by 200 popup at
            // scale 1.5 gives 660,390, which Move then clamps.
            var sessionDisplayBounds = Session.GetBounds();

            bool foundDisplay = DisplayHelper.GetDisplayBoundsFromPoint(
                (int)Session.Toolbar.X, (int)Session.Toolbar.Y, out Rectangle displayBounds);

            Rectangle currentDisplayBounds = (foundDisplay && sessionDisplayBounds.Contains(displayBounds)) ? displayBounds : sessionDisplayBounds;

            double s_centerX = currentDisplayBounds.X + currentDisplayBounds.Width / 2;
            double s_centerY = currentDisplayBounds.Y + currentDisplayBounds.Height / 2;

            float dpi = DisplayHelper.GetDpiScaleForMonitorWithPoint((int)s_centerX, (int)s_centerY);
            double mmwx = s_centerX - (Width * dpi / 2);
            double mmwy = s_centerY - (Height * dpi / 2);

            Move(mmwx, mmwy);
        }

        /// <summary>
        /// With rememberAction the choice is stored, so the next display increase runs it without
        /// showing the popup.
        /// </summary>
        internal void OnExtendToAllDisplaysClicked(bool rememberAction = false)
        {
            if (rememberAction && App.DesktopSettings != null)
            {
                App.DesktopSettings.MultiMonitor_NotificationAction = NotificationActions.ExtendToAllDisplays;
            }

            Session.Toolbar.MultiMonitorExtendToAllDisplaysClickedCommand.Execute(null);
        }

        internal void OnCustomLayoutClicked(bool rememberAction = false)
        {
            if (rememberAction && App.DesktopSettings != null)
            {
                App.DesktopSettings.MultiMonitor_NotificationAction = NotificationActions.CustomLayout;
            }

            // If ApplyLayout with a default layout returns false, the custom layout editor opens
            // through App.SessionViewModel's toolbar. On success, the custom layout window is
            // closed.
            if (! Session.MultiMonitorCustomLayout.ApplyLayout(default(MultiMonitorCustomLayout)))
            {
                App.SessionViewModel.Toolbar.ShowMultiMonitorCustomLayout();
            }
            else
            {
                Session.MultiMonitorCustomLayout.CloseWindow();
            }
        }

        internal void OnConfigureLaterClicked(bool rememberAction = false)
        {
            if (rememberAction && App.DesktopSettings != null)
            {
                App.DesktopSettings.MultiMonitor_NotificationAction = NotificationActions.ConfigureLater;
            }

            // Shows the toolbar's multi-monitor teaching tip. The automatic ConfigureLater path in
            // Session_DisplayChanged does not show this tip.
            Session.Toolbar.ShowMultiMonitorTeachingTip();
        }

        /// <summary>
        /// Values stored in MultiMonitor_NotificationAction. The switch in Session_DisplayChanged
        /// matches them with an exact, case-sensitive string comparison.
        /// </summary>
        private static class NotificationActions
        {
            public const string ExtendToAllDisplays = "ExtendToAllDisplays";
            public const string CustomLayout = "CustomLayout";
            public const string ConfigureLater = "ConfigureLater";
        }
    }
}
