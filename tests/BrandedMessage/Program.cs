using System;
using System.Windows.Forms;

namespace BrandedMessage
{
    /// <summary>
    /// Prints the brand (name, type, help URL), then shows a message form, brands it with
    /// BrandingHelperUI.ApplyBranding, prints its title and icon size, and closes it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Console.WriteLine("name: " + BrandingHelper.BrandingHelper.BrandName);
            Console.WriteLine("type: " + BrandingHelper.BrandingHelper.RebrandingType);
            Console.WriteLine("help: " + BrandingHelper.BrandingHelper.HelpURL);

            var form = new Form { Text = "Message", Width = 320, Height = 120 };
            form.Controls.Add(new Label { Text = "Your workspace is ready.", Dock = DockStyle.Fill });
            form.Shown += (s, e) =>
            {
                BrandingHelperUI.BrandingHelperUI.ApplyBranding(form, true, true);
                Console.WriteLine("title: " + form.Text);
                var icon = BrandingHelperUI.BrandingHelperUI.GetBrandingHelperUI().GetImage(BrandingHelperUI.BrandingHelperUI.CWA_CoreBrandingIcon, 16, 16);
                Console.WriteLine("icon: " + (icon == null ? "none" : icon.Width + "x" + icon.Height));
                form.Close();
            };
            Application.Run(form);
        }
    }
}
