using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Obrotro.EngineUI.App
{
    internal sealed partial class MultiMonitorNotificationPage : Page
    {
        // Defining SessionViewModel
        private readonly SessionViewModel _session;

        public MultiMonitorNotificationPage()
        {
            // Assigned before InitializeComponent so the x:Bind paths on _session, which enable
            // the Extend and Custom layout buttons, resolve against a set field.
            _session = App.SessionModel;
            InitializeComponent();
        }

        // Extend to all displays button click handler
        private void Button_Extend_Click(object sender, RoutedEventArgs e)
        {
            // Check if checkbox is checked
            bool isChecked = _checkbox_DontAsk.IsChecked == true;

            // Dismiss dialog first
            App.SessionModel?.AppWindow?.DismissDialog();

            // Then execute the action, passing the decision
            MultiMonitorNotificationViewModel.ExtendToAllDisplays(isChecked);
        }

        // Custom layout button click handler
        private void Button_CustomLayout_Click(object sender, RoutedEventArgs e)
        {
            // Check if checkbox is checked
            bool isChecked = _checkbox_DontAsk.IsChecked == true;

            // Dismiss dialog first
            App.SessionModel?.AppWindow?.DismissDialog();

            // Then execute the action, passing the decision
            MultiMonitorNotificationViewModel.ApplyCustomLayout(isChecked);
        }

        // Configure later button click handler
        private void Button_ConfigureLater_Click(object sender, RoutedEventArgs e)
        {
            // Check if checkbox is checked
            bool isChecked = _checkbox_DontAsk.IsChecked == true;

            // Dismiss dialog first
            App.SessionModel?.AppWindow?.DismissDialog();

            // Then execute the action, passing the decision
            MultiMonitorNotificationViewModel.ConfigureLater(isChecked);
        }

        // KeyboardAccelerator for ESC key - triggers configure later button
        private void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            // Check if the ESC key was pressed
            if (args.KeyboardAccelerator.Key == Windows.System.VirtualKey.Escape)
            {
                // Escape follows the same path as the Configure later button, so the "don't ask"
                // checkbox is still read and passed on. The handler never reads its sender or
                // event args, so placeholder objects are enough.
                Button_ConfigureLater_Click(new object(), new RoutedEventArgs());
            }
        }
    }
}
