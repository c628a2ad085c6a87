/*
 * Shows a timed popup when the connection strength score drops, with the old and new levels
 * inserted into a localized description. A dispatcher timer fills a progress bar and closes the
 * popup once it is full, and a new drop restarts the countdown. Every exit path (details, snooze
 * options, close button, Escape, timeout) goes through Close, which stops the timer before asking
 * the session's app window to remove the popup.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using CCMConnectionStrengthScore = Obrotro.CCM.ClientLibrary.CCM_ConnectionStrengthScore;
using Windows.System;
namespace Obrotro.EngineUI.App
{
    internal sealed partial class ConnectionStrengthNotificationControl : UserControl
    {
        public const int VerticalOffset = 8;
        private readonly SessionViewModel _session;
        private readonly string _description;
        private readonly List<string> _scores;
        /// <summary>
        /// Ticks every 100 ms on the UI dispatcher queue, so the tick handler can touch the
        /// progress bar directly.
        /// </summary>
        private DispatcherQueueTimer? _dismissTimer;
        public ConnectionStrengthNotificationControl()
        {
            // The session model must already exist when this control is built, because the
            // null-forgiving operator hides a missing one until a member is used.
            _session = App.SessionModel!;
            _description = ResourceHelper.GetString("/ConnectionStrengthNotification/block_description/Text");
            // Indexed by the score cast to int, so the order of these four labels must match the
            // numeric values of the score enum.
            _scores = [
                ResourceHelper.GetString("/ConnectionStrengthIndicator/status_poor/Text"),
                ResourceHelper.GetString("/ConnectionStrengthIndicator/status_fair/Text"),
                ResourceHelper.GetString("/ConnectionStrengthIndicator/status_good/Text"),
                ResourceHelper.GetString("/ConnectionStrengthIndicator/status_excellent/Text")
            ];
            InitializeComponent();
            _dismissTimer = DispatcherQueue.CreateTimer();
            _dismissTimer.Interval = TimeSpan.FromMilliseconds(100);
            _dismissTimer.Tick += DismissTimer_Tick;
        }
        /// <summary>
        /// Shows a connection strength notification.
        /// </summary>
        public void ShowNotification(CCMConnectionStrengthScore oldScore, CCMConnectionStrengthScore newScore)
        {
            // Only a drop in score is announced; equal or rising scores leave the popup and its
            // timer untouched.
            if (oldScore > newScore)
            {
                ToolBarEventLogger.LogCSINotificationEventToTap();
                // The description is a format string whose placeholders 0 and 1 receive the old
                // and new level labels.
                Block_Description.Text = string.Format(_description, _scores[(int)oldScore], _scores[(int)newScore]);
                // Stopping before resetting the bar restarts the countdown, so a drop while the
                // popup is already open gives it a full timeout again.
                _dismissTimer?.Stop();
                ProgressBar_Timer.Value = 0;
                _dismissTimer?.Start();
            }
        }
        public void Close()
        {
            CancelAutoDismiss();
            // Runs after the timer is stopped, so no further tick can call Close again.
            _session?.AppWindow?.CloseConnectionStrengthNotificationPopup();
        }
        public void CancelAutoDismiss()
        {
            _dismissTimer?.Stop();
        }
        private void Button_Details_Click(object sender, RoutedEventArgs e)
        {
            ToolBarEventLogger.LogCSINotificationEventToTap("OpenConnectionStatus");
            // Closes the popup before opening the indicator flyout, so the two are not shown
            // together.
            Close();
            _session?.AppWindow?.ShowConnectionStrengthIndicatorFlyout();
        }
        private void Button_Snooze_Click(SplitButton sender, SplitButtonClickEventArgs args)
        {
            ToolBarEventLogger.LogCSINotificationEventToTap("Snooze", "Session");
            _session?.ConnectionStrengthIndicator?.SnoozeNotificationsThisSession();
            Close();
        }
        private void MenuItem_SnoozeOneDay_Click(object sender, RoutedEventArgs e)
        {
            ToolBarEventLogger.LogCSINotificationEventToTap("Snooze", "Day");
            _session?.ConnectionStrengthIndicator?.SnoozeNotificationsOneDay();
            Close();
        }
        private void MenuItem_SnoozeForever_Click(object sender, RoutedEventArgs e)
        {
            ToolBarEventLogger.LogCSINotificationEventToTap("Snooze", "Forever");
            _session?.ConnectionStrengthIndicator?.SnoozeNotificationsForever();
            Close();
        }
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            ToolBarEventLogger.LogCSINotificationEventToTap("Dismiss");
            Close();
        }
        private void DismissTimer_Tick(DispatcherQueueTimer sender, object args)
        {
            if (ProgressBar_Timer.Value < 100)
            {
                // At 2 per 100 ms tick, the bar goes from 0 to 100 in 50 ticks (5 seconds), and
                // the next tick closes the popup.
                ProgressBar_Timer.Value += 2;
            }
            else
            {
                Close();
            }
        }
        private void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            if (args.KeyboardAccelerator.Key == VirtualKey.Escape)
            {
                ToolBarEventLogger.LogCSINotificationEventToTap("Dismiss");
                Close();
            }
        }
    }
}
