/*
 * Handles the disconnect confirmation page by posting exactly one decision message to the session
 * window: disconnect, or cancel. A flag records whether a message was sent, so closing the page
 * any other way still posts a cancel when it unloads. The flag is cleared on every load, so each
 * showing of the page owes the session window a new answer.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using Windows.UI.Core;
using WinWindowMsg = Obrotro.Utility.WindowMessageType;

namespace Obrotro.EngineUI.App
{
    internal sealed partial class DisconnectPage : Page
    {
        /// <summary>
        /// Set once a message has been posted, so the Unloaded failsafe does not post a second
        /// cancel after an explicit choice.
        /// </summary>
        private bool _sessionWindowNotified;
        public DisconnectPage()
        {
            InitializeComponent();
            Loaded += DisconnectPage_Loaded;
            Unloaded += DisconnectPage_Unloaded;
        }
        private void DisconnectPage_Loaded(object sender, RoutedEventArgs e)
        {
            _sessionWindowNotified = false;
        }
        private void DisconnectPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Failsafe: if the page is closed without the user explicitly pressing
            // Close or Disconnect, still notify the session window to cancel
            // the disconnect.
            if (!_sessionWindowNotified)
            {
                NotifySessionWindow(WinWindowMsg.UI2ENG_CloseCancel);
            }
        }
        private void NotifySessionWindow(WinWindowMsg message)
        {
            // The message is posted to the session window handle, so this call does not wait for
            // the session window to handle it.
            Obrotro.Utility.WindowMessageComm.PostMessage((nint)App.SessionWindowHandle, message, 0, 0);
            _sessionWindowNotified = true;
        }
        private void Button_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is null for an indeterminate checkbox, and then the stored setting is left
            // unchanged.
            if (App.GlobalSettings != null && checkbox_DontAsk.IsChecked.HasValue)
            {
                App.GlobalSettings.DisableDisconnectWarning = checkbox_DontAsk.IsChecked.Value;
            }
            NotifySessionWindow(WinWindowMsg.UI2ENG_CloseDisconnect);
        }
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            // Posting first sets the flag, so when DismissDialog unloads the page the failsafe
            // does not send a duplicate cancel.
            NotifySessionWindow(WinWindowMsg.UI2ENG_CloseCancel);
            App.SessionModel?.AppWindow?.DismissDialog();
        }
        private void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            if (args.KeyboardAccelerator.Key == VirtualKey.Escape)
            {
                // Escape takes the same path as the Close button, and the placeholder sender and
                // arguments are not read by that handler.
                Button_Close_Click(new object(), new RoutedEventArgs());
            }
        }
    }
}
