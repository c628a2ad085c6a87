/*
 * Drives a reconnect page with four panels: a countdown, a prompt to reconnect or end the session,
 * a panel shown after reconnect is clicked, and an error panel. The public Show methods choose
 * which panel is visible. The button handlers post window messages to the session window instead
 * of acting directly. A one-second dispatcher timer counts down the remaining time and rewrites
 * the countdown text on each tick. _wasSuspended carries state from ShowReconnectingDialog to
 * ShowReconnectDialog so the prompt can pick a sleep or a network description.
 */
using System;
using System.Globalization;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Obrotro.Utility;
using Obrotro.Common;
using Obrotro.Settings.Library;

namespace Obrotro.EngineUI.App 
{
    internal sealed partial class ReconnectPage : Page
    {
        private ToolbarViewModel? _toolbar;

        /// <summary>
        /// Created lazily on the first countdown and reused after that, so its Tick handler is
        /// attached only once.
        /// </summary>
        private DispatcherQueueTimer? _countdownTimer;
        /// <summary>
        /// Remaining time, reduced by one second per tick while it is still positive.
        /// </summary>
        private TimeSpan _countdownNumber = TimeSpan.Zero;
        private string? _countdownDescription;
        /// <summary>
        /// Set only for a zero-length countdown when the feature flag is on, and cleared by
        /// ShowReconnectDialog once it has chosen its text.
        /// </summary>
        private bool _wasSuspended;

        public ReconnectPage()
        {
            _toolbar = App.SessionModel?.Toolbar;

            this.InitializeComponent();
        }


        private void Button_Reconnect_Click(object sender, RoutedEventArgs e)
        {
           // The message is posted without waiting for a result, so the page moves to the next
           // panel straight away.
           WindowMessageComm.PostMessage((nint)App.SessionWindowHandle, WindowMessageType.UI2ENG_ReconnectSession, 0, 0);

            _panel_Stage1.Visibility = Visibility.Collapsed;
            _panel_Stage2.Visibility = Visibility.Visible;
        }

        private void Button_EndSession_Click(object sender, RoutedEventArgs e)
        {
            WindowMessageComm.PostMessage((nint)App.SessionWindowHandle, WindowMessageType.UI2ENG_CloseDisconnect, 0, 5);
        }

        public void ShowReconnectingDialog(TimeSpan seconds)
        {
            _panel_Stage0.Visibility = Visibility.Visible;
            _panel_Stage1.Visibility = Visibility.Collapsed;
            _panel_Stage2.Visibility = Visibility.Collapsed;
            _panel_Stage3.Visibility = Visibility.Collapsed;

            _countdownNumber = seconds;

            _countdownDescription = ResourceHelper.GetString("/Reconnect/text_stage0_description");

            // A zero time with the flag on skips the countdown and goes straight to the prompt,
            // using the sleep description.
            if ((seconds == TimeSpan.Zero) && FeatureFlags.InSessionReconnectEnabled.IsEnabled)
            {
                _wasSuspended = true;

                ShowReconnectDialog();
            }
            else
            {
                if (_countdownTimer == null)
                {
                    _countdownTimer = DispatcherQueue.CreateTimer();
                    _countdownTimer.Interval = TimeSpan.FromSeconds(1);
                    _countdownTimer.Tick += CountdownTimer_Tick;
                }
                else
                {
                    // A reused timer is stopped and started again rather than recreated, which
                    // avoids a second Tick subscription.
                    _countdownTimer.Stop();
                }

                // Refreshed before the timer starts so the full time shows before the first tick.
                UpdateCountdownText();

                _countdownTimer.Start();
            }
        }

        private void CountdownTimer_Tick(DispatcherQueueTimer sender, object args)
        {
            // Starting from 00:03, the ticks show 00:02, 00:01 and 00:00. The next tick stops the
            // timer and rewrites 00:00.
            if (_countdownNumber.TotalSeconds > 0)
            {
                _countdownNumber = _countdownNumber.Subtract(TimeSpan.FromSeconds(1));
            }
            else
            {
                _countdownTimer?.Stop();
            }

            UpdateCountdownText();
        }

        // we don't know what position or how large it'll be, so calculate before showing - with sensible fallbacks
        private Thickness ConvertPropertiesToMargin(DockPosition toolbarDockPosition, double toolbarHeight)
        {
            // With the toolbar docked at the top, a height of 48 and a window 800 high, top = 40 +
            // 48 - 400 = -312.
            const double crossWindowTopOffset = 40;

            MockWindow? appWindow = App.SessionModel?.AppWindow;
            if (appWindow is null)
            {
                return new Thickness(16, crossWindowTopOffset, 16, 16);
            }

            double top = crossWindowTopOffset;

            // When the page has no toolbar model, the toolbar height is ignored even if a Top dock
            // position is passed.
            if (_toolbar != null && toolbarDockPosition == DockPosition.Top)
            {
                top += toolbarHeight;
            }

            var appWindowHeight = appWindow.Bounds.Height;
            top -= appWindowHeight / 2;

            var leftRight = 16;
            var bottom = 16;

            var newMargin = new Thickness(leftRight, top, leftRight, bottom);

            return newMargin;
        }

        private void UpdateCountdownText()
        {
            // Does nothing until ShowReconnectingDialog has loaded the description.
            if (_countdownDescription is null)
            {
                return;
            }

            // mm holds only the minutes component, so a time of 1:05:00 shows as 05:00. The
            // description string is used as the format, with the time as argument {0}.
            string countdownText = _countdownNumber.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
            string text = String.Format(CultureInfo.InvariantCulture, _countdownDescription, countdownText);

            this._block_Countdown.Text = text;
        }

        public void ShowReconnectDialog()
        {
            block_stage1_description.Text = _wasSuspended ?
                ResourceHelper.GetString("/Reconnect/block_stage1_description_sleep/Text") :
                ResourceHelper.GetString("/Reconnect/block_stage1_description_network/Text");
            
            // Cleared so that a later call from anywhere else shows the network text.
            if (_wasSuspended)
            {
                _wasSuspended = false;
            }

            _panel_Stage0.Visibility = Visibility.Collapsed;
            _panel_Stage1.Visibility = Visibility.Visible;
            _panel_Stage2.Visibility = Visibility.Collapsed;
            _panel_Stage3.Visibility = Visibility.Collapsed;
        }

        public void ShowReconnectError()
        {
            // Falls back to empty text when no parameters are available.
            _block_ConnectionName.Text = App.Parameters?.ConnectionName ?? string.Empty;

            _panel_Stage0.Visibility = Visibility.Collapsed;
            _panel_Stage1.Visibility = Visibility.Collapsed;
            _panel_Stage2.Visibility = Visibility.Collapsed;
            _panel_Stage3.Visibility = Visibility.Visible;
        }

    }
}
