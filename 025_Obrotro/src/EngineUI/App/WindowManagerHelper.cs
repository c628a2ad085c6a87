using Obrotro.Diagnostics.Tracing;
using Windows.Win32;
using Windows.Win32.Foundation;
using WinUIEx;
using WinUIEx.Messaging;

namespace Obrotro.EngineUI.App
{
    internal static class WindowManagerHelper
    {
        /// <summary>
        /// Handles WM_CLOSE only; every other message passes through without being marked handled.
        /// </summary>
        public static void OnWindowMessageReceived(object sender, WindowMessageEventArgs e)
        {
            const uint WM_CLOSE = 0x0010;

            if (e.Message.MessageId == WM_CLOSE)
            {
                // WM_CLOSE received, this can be triggered by user pressing Alt+F4 or sent via hot-key mode or calling User32 PostMessage
                // Since this application is hidden, ignore the message when the aforementioned conditions are met,
                // so the app doesn't unexpectedly exit
                // https://docs.microsoft.com/en-us/windows/win32/winmsg/wm-close

                // NOTE: we cannot simply check for WS_SYSMENU to be absent because we need Alt+F4 propagated to
                // the session (e.g. WinClient). instead we must checks the upstream state of that key combination.

                bool wasAltF4Pressed = KeyboardHelper.WasAltF4Pressed();
                // Hot-key mode suppresses the close even without Alt+F4, because the key
                // combination is then forwarded to the session instead.
                if (wasAltF4Pressed || KeyboardHelper.IsHotKeyModeActive)
                {
                    // NOTE: Window with an open modal cannot actually receive Alt+F4 WM_CLOSE, appears to auto-close app.
                    // tldr; do not throw an error here.

                    TraceModule.TraceInformation("Ignoring WM_CLOSE message triggered via Alt+F4 or hot-key mode.");
                    // Marking the message handled stops default processing, which would otherwise
                    // close the window.
                    e.Handled = true;

                    // When Alt+F4 was physically pressed, the keys already reach the session, so
                    // they are sent only for hot-key mode to avoid delivering them twice.
                    if (!wasAltF4Pressed)
                    {
                        // To accommodate hotkey mode, send Alt+F4 to session
                        KeyboardHelper.SendAltF4Keys();
                    }

                    return;
                }
                else
                {
                    // Any other close request, such as one posted by another program, exits the
                    // whole application.
                    App.TriggerExit();
                }
            }
        }
    }
}
