using System.Windows;
using Dazzle.Logger;

namespace Dazzle.CustomMessageBox
{
    /// <summary>
    /// The program's message boxes. There is no window system here: the message is written to the
    /// trace and console, and the box's default answer (OK) is returned.
    /// </summary>
    public static class MessageBoxProvider
    {
        public static MessageBoxResult ShowTopMost(string message, MessageBoxButton buttons, MessageBoxImage image, string title)
        {
            return Show(title, message, buttons, image);
        }

        public static MessageBoxResult Show(string title, string message, MessageBoxButton buttons, MessageBoxImage image)
        {
            Tracer.UI.Trace("Message box [{0}] {1}: {2}", image, title, message);
            System.Console.WriteLine("[{0}] {1}: {2}", title, image, message);
            return MessageBoxResult.OK;
        }
    }
}
