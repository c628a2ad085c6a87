/*
 * Shows a warning task dialog with the given text and buttons, plus a command link that copies the
 * text to the clipboard, and returns the result of the dialog. The dialog runs on a dedicated STA
 * thread while the caller waits on Join, so any calling thread can use it.
 */
#region Using Directives

using System.Drawing;
using System.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using Dazzle.Logger;
using System.Runtime.Versioning;
using System.Windows.Forms;
using TaskDialog = Microsoft.WindowsAPICodePack.Dialogs.TaskDialog;
using TaskDialogStartupLocation = Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStartupLocation;

#endregion

namespace Dazzle.Launcher
{
    [SupportedOSPlatform("windows")]
    public static class TaskDialogBox
    {
        public static TaskDialogResult Show(string text, TaskDialogStandardButtons button = TaskDialogStandardButtons.Ok)
        {
            TaskDialogResult msgResult = TaskDialogResult.Ok;
            // Without TaskDialog support nothing is shown and Ok is returned, the same value a
            // confirmed dialog gives.
            if(!TaskDialog.IsPlatformSupported)
            {
                Tracer.Launch.Error("TaskDialog is not supported for current platform, so not able to show message box.");
                return msgResult;
            }

            string copyButtonText = Dazzle.Resources.CommonResource.CopyTextToClipBoard;
            Thread thread = new Thread(() =>
            {
                TaskDialog dialog = new TaskDialog
                {
                    Icon = TaskDialogStandardIcon.Warning,
                    Text = text,
                    Caption = ConfigUtils.GetBrandName(),
                    StartupLocation = TaskDialogStartupLocation.CenterScreen,
                    StandardButtons = button
                };

                TaskDialogCommandLink copyButton = new TaskDialogCommandLink(copyButtonText, copyButtonText);
                copyButton.Click += (sender, e) => Clipboard.SetText(text);
                dialog.Controls.Add(copyButton);

                msgResult = dialog.Show();
            });

            // The apartment state has to be set before Start; STA is needed for the clipboard
            // call.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join waits for the dialog to close, so msgResult written inside the lambda is final
            // here.
            thread.Join();
            return msgResult;
        }
    }
}
