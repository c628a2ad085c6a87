// Stand-in for WindowsAPICodePack's task dialog types (the package is not served): the buttons,
// icons, results and start locations that 003's TaskDialogBox uses.
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    [Flags]
    public enum TaskDialogStandardButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
        CustomButtonClicked = 256
    }

    public enum TaskDialogStandardIcon
    {
        None,
        Warning,
        Error,
        Information,
        Shield
    }

    public enum TaskDialogStartupLocation
    {
        CenterScreen,
        CenterOwner
    }

    /// <summary>
    /// A control of a task dialog.
    /// </summary>
    public abstract class TaskDialogControl
    {
        protected TaskDialogControl(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A command link: a button with a text that raises Click.
    /// </summary>
    public class TaskDialogCommandLink : TaskDialogControl
    {
        public TaskDialogCommandLink(string name, string text)
            : base(name)
        {
            Text = text;
        }

        public string Text { get; set; }

        public event EventHandler Click;

        internal void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
