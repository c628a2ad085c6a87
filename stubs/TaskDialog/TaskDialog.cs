// Stand-in for WindowsAPICodePack's TaskDialog (the package is not served): a Windows Forms dialog
// with the icon, text, caption, command links and standard buttons that 003's TaskDialogBox sets.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class TaskDialog
    {
        /// <summary>
        /// A dialog can be shown: on Windows, or where a display is set (DISPLAY).
        /// </summary>
        public static bool IsPlatformSupported =>
            Environment.OSVersion.Platform == PlatformID.Win32NT || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));

        public TaskDialogStandardIcon Icon { get; set; }
        public string Text { get; set; }
        public string Caption { get; set; }
        public TaskDialogStartupLocation StartupLocation { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; } = TaskDialogStandardButtons.Ok;
        public List<TaskDialogControl> Controls { get; } = new List<TaskDialogControl>();

        /// <summary>
        /// Shows the dialog modally; returns the standard button pressed (Cancel when closed).
        /// A command link runs its Click and leaves the dialog open.
        /// </summary>
        public TaskDialogResult Show()
        {
            TaskDialogResult result = TaskDialogResult.Cancel;
            using (var form = new Form())
            {
                form.Text = Caption ?? string.Empty;
                form.StartPosition = StartupLocation == TaskDialogStartupLocation.CenterScreen ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
                var text = new Label { Text = Text ?? string.Empty, AutoSize = true, MaximumSize = new Size(480, 0) };
                // Shield maps to no icon in this stub, whereas the Code Pack dialog shows the
                // shield icon for it.
                Icon icon = Icon == TaskDialogStandardIcon.Warning ? SystemIcons.Warning
                    : Icon == TaskDialogStandardIcon.Error ? SystemIcons.Error
                    : Icon == TaskDialogStandardIcon.Information ? SystemIcons.Information : null;
                if (icon != null)
                {
                    layout.Controls.Add(new PictureBox { Image = icon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize });
                }
                layout.Controls.Add(text);

                foreach (TaskDialogControl control in Controls)
                {
                    if (control is TaskDialogCommandLink link)
                    {
                        var button = new Button { Text = link.Text, AutoSize = true };
                        button.Click += (s, e) => link.PerformClick();
                        layout.Controls.Add(button);
                    }
                }

                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true };
                foreach (TaskDialogStandardButtons standard in Enum.GetValues(typeof(TaskDialogStandardButtons)))
                {
                    if (standard != TaskDialogStandardButtons.None && StandardButtons.HasFlag(standard))
                    {
                        var button = new Button { Text = standard.ToString(), AutoSize = true };
                        TaskDialogResult pressed = (TaskDialogResult)(int)standard;
                        button.Click += (s, e) => { result = pressed; form.Close(); };
                        buttons.Controls.Add(button);
                    }
                }
                layout.Controls.Add(buttons);
                form.Controls.Add(layout);
                form.ShowDialog();
            }
            return result;
        }
    }
}
