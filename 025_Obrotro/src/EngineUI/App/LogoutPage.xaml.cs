using Obrotro.CCM.ClientLibrary;
using Obrotro.Settings.Library;
using Obrotro.Utility;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace Obrotro.EngineUI.App;

internal sealed partial class LogoutPage : Page
{
    // PROPERTIES
    /// <summary>
    /// Sets whether or not to notify the session window when the page is unloaded.
    /// If false, we send a close cancel message to the session window when the page is unloaded.
    /// If true, we don't send a notification as the session window has already been notified
    /// by one of the buttons. Buttons notify the session window to close the UI and perform an action.
    /// </summary>
    private bool _sessionWindowNotified = false;

    public LogoutPage()
    {
        InitializeComponent();
        // Runs after InitializeComponent, since the named controls it changes exist only from then
        // on.
        ApplySustainabilityCustomization();

        Loaded += LogoutPage_Loaded;
        Unloaded += LogoutPage_Unloaded;
    }

    /// <summary>
    /// Applies the sustainability customization to the UI window.
    /// </summary>
    private void ApplySustainabilityCustomization()
    {
        uint sessionId = App.Parameters?.SessionId ?? 0;
        // With no session id, the localized title, description and icon stay as they are.
        if (sessionId == 0)
        {
            return;
        }

        string title, description, leafIcon;
        CcmSdk.GetIcaProfileString(
            sessionId,
            CCMIcaProfileStringOption.CCMICAPROFILESTRING_SUSTAINABILITY_TITLE,
            out title);
        if (SustainabilityPrompt.ShouldOverride(title))
        {
            _Block_Title.Text = title;
        }

        CcmSdk.GetIcaProfileString(
            sessionId,
            CCMIcaProfileStringOption.CCMICAPROFILESTRING_SUSTAINABILITY_DESCRIPTION,
            out description);
        if (SustainabilityPrompt.ShouldOverride(description))
        {
            _Block_Description.Text = description;
        }

        CcmSdk.GetIcaProfileString(
            sessionId,
            CCMIcaProfileStringOption.CCMICAPROFILESTRING_SUSTAINABILITY_LEAFICON,
            out leafIcon);
        if (SustainabilityPrompt.IsIconHidden(leafIcon))
        {
            _Image_Leaf.Visibility = Visibility.Collapsed;
        }

    }

    // LIFECYCLE EVENTS
    private void LogoutPage_Loaded(object sender, RoutedEventArgs e)
    {
        // Reset on every load, so if the page is shown again and closed without a choice, a cancel
        // is still sent.
        _sessionWindowNotified = false;
    }

    /// <summary>
    /// Handles the Unloaded event of the LogoutPage.
    /// Sends UI2ENG_CloseCancel when the user closes the window without confirming the action.
    /// </summary>
    private void LogoutPage_Unloaded(object sender, RoutedEventArgs e)
    {
        if (!_sessionWindowNotified)
        {
            // Leaving the page without pressing a button counts as cancel.
            NotifySessionWindow(WindowMessageType.UI2ENG_CloseCancel);
        }
    }

    // HELPER METHODS
    /// <summary>
    /// Notifies the session window to close the logout UI.
    /// </summary>
    /// <param name="message">The window message type to send.</param>
    private void NotifySessionWindow(WindowMessageType message)
    {
        WindowMessageComm.PostMessage((nint)App.SessionWindowHandle, message, 0, 0);
        // Set after posting so that Unloaded does not follow the user's choice with a second,
        // cancel message.
        _sessionWindowNotified = true;
    }

    // CONTROL EVENTS
    private void Button_Logout_Click(object sender, RoutedEventArgs e)
    {
        NotifySessionWindow(WindowMessageType.UI2ENG_CloseLogout);
    }

    private void Button_Disconnect_Click(object sender, RoutedEventArgs e)
    {
        NotifySessionWindow(WindowMessageType.UI2ENG_CloseDisconnect);
    }

    private void Button_Close_Click(object sender, RoutedEventArgs e)
    {
        NotifySessionWindow(WindowMessageType.UI2ENG_CloseCancel);
        // Only the cancel path dismisses the dialog here; logout and disconnect only post their
        // message.
        App.SessionModel?.AppWindow?.DismissDialog();
    }

    private void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (args.KeyboardAccelerator.Key == VirtualKey.Escape)
        {
            // Escape runs the same path as the close button, so it posts a cancel and dismisses
            // the dialog.
            Button_Close_Click(new object(), new RoutedEventArgs());
        }
    }
}
