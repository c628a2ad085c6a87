/*
 * Lets the user pick a set of connected displays on a scaled map and apply them as a custom
 * layout. Each reset rebuilds the canvas from DisplayHelper.GetDisplayLayout and preselects
 * displays whose bounds match the current saved layout. Each display is a ToggleButton. Its
 * Checked and Unchecked handlers edit _selectedDisplays, revalidate through GetSelectedLayout, and
 * set the Apply and Reset buttons and LayoutStatus. LayoutStatus feeds helpers that pick the
 * banner's visibility, icon and text. Display identifiers are shown while the page is loaded and
 * the session is not minimized or closing.
 */
namespace Obrotro.EngineUI.App
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using Obrotro.Settings.Library;
    using Obrotro.Utilities;
    using Microsoft.UI;
    using Microsoft.UI.Text;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Automation;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Documents;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media.Imaging;
    using Microsoft.Windows.ApplicationModel.Resources;
    using Windows.System;

    /// <summary>
    /// The Display Arrangement dialog.
    /// </summary>
    public sealed partial class MultiMonitorCustomLayoutPage : ObservablePage
    {
        /// <summary>
        /// Taken from App.SessionModel at construction with the null-forgiving operator, yet every
        /// handler still null-checks it before use.
        /// </summary>
        private readonly SessionViewModel _session;
        /// <summary>
        /// Ids of the currently checked display buttons. UpdateDisplayLayout clears and refills it,
        /// and GetSelectedLayout turns it back into bounds.
        /// </summary>
        private readonly List<int> _selectedDisplays = [];
        /// <summary>
        /// Starts as Valid, which keeps the status banner collapsed until a rebuild sets a real
        /// state.
        /// </summary>
        private CustomLayoutStatus _layoutStatus = CustomLayoutStatus.Valid;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiMonitorCustomLayoutPage"/> class.
        /// </summary>
        public MultiMonitorCustomLayoutPage()
        {
            _session = App.SessionModel!;
            this.InitializeComponent();
            this.Loaded += this.MultiMonitorCustomLayoutPage_Loaded;
            this.Unloaded += this.MultiMonitorCustomLayoutPage_Unloaded;
        }

        /// <summary>
        /// The change notification is raised only when the value actually differs, so repeated
        /// equal assignments from the toggle handlers cause no rebinding.
        /// </summary>
        private CustomLayoutStatus LayoutStatus
        {
            get
            {
                return _layoutStatus;
            }

            set
            {
                if (_layoutStatus != value)
                {
                    _layoutStatus = value;
                    this.OnPropertyChanged(nameof(this.LayoutStatus));
                }
            }
        }

        /// <summary>
        /// The canvas is rebuilt on every load, so the dialog always reflects the displays present
        /// when it opens.
        /// </summary>
        private void MultiMonitorCustomLayoutPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.ResetDialog();
            if (_session is not null)
            {
                _session.PropertyChanged += this.Session_PropertyChanged;
            }

            MultiMonitorCustomLayoutViewModel.ShowDisplayIdentifiers();
        }

        /// <summary>
        /// Mirrors the Loaded handler: it unsubscribes so the session stops calling into this page,
        /// and it hides the identifiers shown on load.
        /// </summary>
        private void MultiMonitorCustomLayoutPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_session is not null)
            {
                _session.PropertyChanged -= this.Session_PropertyChanged;
            }

            MultiMonitorCustomLayoutViewModel.HideDisplayIdentifiers();
        }

        /// <summary>
        /// Events from any other sender are ignored. Minimizing hides the identifiers and restoring
        /// shows them again. Closing only hides them, and IsClosing turning false does nothing.
        /// </summary>
        private void Session_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if ((_session is null) || (sender != _session))
            {
                return;
            }

            if (e.PropertyName == nameof(_session.IsMinimized))
            {
                if (_session.IsMinimized)
                {
                    MultiMonitorCustomLayoutViewModel.HideDisplayIdentifiers();
                }
                else
                {
                    MultiMonitorCustomLayoutViewModel.ShowDisplayIdentifiers();
                }
            }
            else if ((e.PropertyName == nameof(_session.IsClosing)) && _session.IsClosing)
            {
                MultiMonitorCustomLayoutViewModel.HideDisplayIdentifiers();
            }
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            App.SessionModel?.AppWindow?.DismissDialog();
        }

        /// <summary>
        /// Both buttons are disabled before applying so they cannot be pressed again before the
        /// dialog is dismissed. With an empty selection the dialog closes without applying
        /// anything.
        /// </summary>
        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            _button_Apply.IsEnabled = false;
            _button_Reset.IsEnabled = false;
            if (_selectedDisplays.Count > 0)
            {
                MultiMonitorCustomLayout layout = this.GetSelectedLayout();
                MultiMonitorCustomLayoutViewModel.ApplyLayout(layout);
            }

            App.SessionModel?.AppWindow?.DismissDialog();
        }

        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            this.ResetDialog();
        }

        /// <summary>
        /// Event handler for learn more link.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event argument.</param>
        private void Link_LearnMore_Click(Hyperlink sender, HyperlinkClickEventArgs args)
        {
            _tip_LearnMore.IsOpen = true;
        }

        /// <summary>
        /// Escape reuses the Close path. The placeholder sender and args are never read by
        /// Button_Close_Click.
        /// </summary>
        private void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            if (args.KeyboardAccelerator.Key == VirtualKey.Escape)
            {
                this.Button_Close_Click(new object(), new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Assumes the canvas is already empty, as ResetDialog guarantees. On its own it would add
        /// a second set of display buttons.
        /// </summary>
        private void UpdateDisplayLayout()
        {
            _selectedDisplays.Clear();
            IReadOnlyList<DisplayInfo> displayLayout = DisplayHelper.GetDisplayLayout();
            MultiMonitorCustomLayout currentLayout = MultiMonitorCustomLayoutViewModel.GetCurrentLayout();
            // Captured once per rebuild. The Unchecked closures below also read it to decide
            // whether Reset stays enabled.
            bool isCurrentLayoutValid = currentLayout.IsValid();

            // Consider the leftmost and top display is at (0, 0) coordinate.
            this.DisplayLayoutToCanvasUI(displayLayout, out double translateX, out double translateY, out double scaleX, out double scaleY);

            // Populate display monitor based on coordinates.
            foreach (var display in displayLayout)
            {
                Rectangle displayBounds = display.Bounds;
                bool isSelectedDisplay = false;

                // Check if the display is part of the current valid layout so that it can be selected now and during applying
                if (isCurrentLayoutValid)
                {
                    // Matching uses exact bounds, not ids, so a display that moved or changed
                    // resolution since the layout was saved is not preselected.
                    foreach (MultiMonitorDisplayInfo info in currentLayout.Displays)
                    {
                        if (info.Bounds == displayBounds)
                        {
                            isSelectedDisplay = true;
                            _selectedDisplays.Add(display.Id);
                            break;
                        }
                    }
                }

                // The button is 2 units smaller than its container to leave room for the
                // container's 1-unit padding on each side. For example, 1920 wide at scale 0.25
                // gives a 480 container and a 478 button.
                ToggleButton borderedDisplay = new ToggleButton
                {
                    Width = (displayBounds.Width * scaleX) - 2,
                    Height = (displayBounds.Height * scaleY) - 2,
                    IsTabStop = true,
                    Content = display.Id,
                    FontSize = 16,
                    FontWeight = FontWeights.SemiBold,
                    IsChecked = isSelectedDisplay,
                };

                // After checking, Reset is always offered. The status turns NotSupported when the
                // non-empty selection fails IsValid and returns to Valid otherwise.
                borderedDisplay.Checked += (object sender, RoutedEventArgs e) =>
                {
                    _selectedDisplays.Add(display.Id);
                    bool isSelectedLayoutValid = this.GetSelectedLayout().IsValid();
                    _button_Apply.IsEnabled = (_selectedDisplays.Count != 0) && isSelectedLayoutValid;
                    _button_Reset.IsEnabled = true;
                    this.LayoutStatus = !isSelectedLayoutValid && (_selectedDisplays.Count > 0) ? CustomLayoutStatus.NotSupported : CustomLayoutStatus.Valid;
                };

                // After unchecking, Reset stays enabled if anything is still selected or a valid
                // saved layout exists for Reset to restore.
                borderedDisplay.Unchecked += (object sender, RoutedEventArgs e) =>
                {
                    _selectedDisplays.Remove(display.Id);
                    bool isSelectedLayoutValid = this.GetSelectedLayout().IsValid();
                    _button_Apply.IsEnabled = (_selectedDisplays.Count != 0) && isSelectedLayoutValid;
                    _button_Reset.IsEnabled = (_selectedDisplays.Count != 0) || isCurrentLayoutValid;
                    this.LayoutStatus = !isSelectedLayoutValid && (_selectedDisplays.Count > 0) ? CustomLayoutStatus.NotSupported : CustomLayoutStatus.Valid;
                };

                StackPanel container = new StackPanel
                {
                    Width = displayBounds.Width * scaleX,
                    Height = displayBounds.Height * scaleY,
                    Padding = new Thickness(1),
                };

                container.Children.Add(borderedDisplay);

                // The tooltip format is filled with five values in order: id, X, Y, width and
                // height. It uses the invariant culture, so coordinates never get locale
                // separators.
                string tooltipFormat = ResourceHelper.GetString(@"/MultiMonitorCustomLayout/text_monitortooltip");
                string tooltipPrimary = ResourceHelper.GetString(@"/MultiMonitorCustomLayout/text_primarymonitor");
                string tooltipContent = string.Format(System.Globalization.CultureInfo.InvariantCulture, tooltipFormat, display.Id, display.Bounds.Location.X, display.Bounds.Location.Y, display.Bounds.Width, display.Bounds.Height);

                if (display.IsPrimary)
                {
                    // Mark the primary display.
                    tooltipContent = $"{tooltipPrimary}\n{tooltipContent}";
                }

                ToolTip tooltip = new ToolTip
                {
                    FontSize = 16,
                    Content = tooltipContent,
                };
                ToolTipService.SetToolTip(borderedDisplay, tooltip);
                // The same text becomes the automation name, so screen readers announce the
                // primary marker, position and size.
                borderedDisplay.SetValue(AutomationProperties.NameProperty, tooltipContent);

                // Bounds are translated first and then scaled. For example, with a union at
                // (-1920, 0) of 3840x1080 and a 400-wide canvas, the scale is about 0.104, a
                // display at X = -1920 lands at left 0, and one at X = 0 lands at 200.
                Canvas.SetLeft(container, (displayBounds.X + translateX) * scaleX);
                Canvas.SetTop(container, (displayBounds.Y + translateY) * scaleY);
                _canva_Layout.Children.Add(container);
            }

            // Reset stays disabled from ResetDialog. The status becomes Restored for a valid saved
            // layout, Valid (no banner) when none was saved, and PartiallyRestored when a saved
            // layout exists but is not valid.
            _button_Apply.IsEnabled = isCurrentLayoutValid;
            if (isCurrentLayoutValid)
            {
                this.LayoutStatus = CustomLayoutStatus.Restored;
            }
            else
            {
                this.LayoutStatus = currentLayout.IsEmpty ? CustomLayoutStatus.Valid : CustomLayoutStatus.PartiallyRestored;
            }
        }

        /// <summary>
        /// Returns Empty for no selection. Otherwise it queries displays again and keeps only the
        /// bounds of selected ids, in enumeration order, so selected ids no longer present are
        /// dropped.
        /// </summary>
        private MultiMonitorCustomLayout GetSelectedLayout()
        {
            if (_selectedDisplays.Count <= 0)
            {
                return MultiMonitorCustomLayout.Empty;
            }

            IReadOnlyList<DisplayInfo> displayLayout = DisplayHelper.GetDisplayLayout();
            List<MultiMonitorDisplayInfo> list = [];
            foreach (var display in displayLayout)
            {
                if (_selectedDisplays.Contains(display.Id))
                {
                    MultiMonitorDisplayInfo info = new(display.Bounds);
                    list.Add(info);
                }
            }

            return new MultiMonitorCustomLayout(list);
        }

        /// <summary>
        /// Reset the dialog to layout specific settings.
        /// </summary>
        public void ResetDialog()
        {
            // The order matters: clearing the canvas and selection before UpdateDisplayLayout
            // prevents duplicate buttons and stale ids.
            _button_Apply.IsEnabled = false;
            _button_Reset.IsEnabled = false;
            _canva_Layout.Children.Clear();
            _selectedDisplays.Clear();
            this.UpdateDisplayLayout();
        }

        /// <summary>
        /// The first display replaces the empty union and the rest are merged in, giving the
        /// bounding box of the whole desktop.
        /// </summary>
        private void DisplayLayoutToCanvasUI(IEnumerable<DisplayInfo> displays, out double translateX, out double translateY, out double scaleX, out double scaleY)
        {
            Rectangle union = Rectangle.Empty;
            foreach (DisplayInfo display in displays)
            {
                union = union == Rectangle.Empty ? display.Bounds : Rectangle.Union(union, display.Bounds);
            }

            double layoutAspect = (union.Width * 1.0) / union.Height;
            // The canvas width is fixed and its height follows the desktop's aspect ratio, so
            // scaleX and scaleY come out equal and displays keep their shape.
            _canva_Layout.Height = _canva_Layout.Width / layoutAspect;

            scaleX = _canva_Layout.Width / union.Width;
            scaleY = _canva_Layout.Height / union.Height;
            // Subtracting the union's origin puts its top-left display corner at canvas (0, 0),
            // even when displays sit at negative coordinates.
            translateX = union.X != 0 ? -union.X : 0;
            translateY = union.Y != 0 ? -union.Y : 0;
        }

        /// <summary>
        /// The banner is hidden only for Valid. Restored, PartiallyRestored and NotSupported all
        /// show it.
        /// </summary>
        private Visibility ConvertLayoutStatusToVisibility(CustomLayoutStatus status)
        {
            return status == CustomLayoutStatus.Valid ? Visibility.Collapsed : Visibility.Visible;
        }

        private Uri ConvertLayoutStatusToImageSource(CustomLayoutStatus status)
        {
            // The info icon is used only for Restored. PartiallyRestored and NotSupported get the
            // warning triangle.
            return status == CustomLayoutStatus.Restored ? new Uri("ms-appx:///Assets/Images/Shared/infocirclesolid.svg") : new Uri("ms-appx:///Assets/Images/Shared/triangleorange.svg");
        }

        private string ConvertLayoutStatusToDescription(CustomLayoutStatus status)
        {
            // Valid maps to an empty string, which matches the banner being collapsed in that
            // state.
            return status switch
            {
                CustomLayoutStatus.Restored => ResourceHelper.GetString(@"/MultiMonitorCustomLayout/text_restoredlayout"),
                CustomLayoutStatus.PartiallyRestored => ResourceHelper.GetString(@"/MultiMonitorCustomLayout/text_partiallyrestoredlayout"),
                CustomLayoutStatus.NotSupported => ResourceHelper.GetString(@"/MultiMonitorCustomLayout/text_invalidlayout"),
                _ => string.Empty,
            };
        }

        /// <summary>
        /// This is the same check the toggle handlers use to enable Apply, with the extra
        /// isResizingEnabled condition in front.
        /// </summary>
        private bool ToggleApplyLayoutAction(bool isResizingEnabled)
        {
            return isResizingEnabled && (_selectedDisplays.Count != 0) && this.GetSelectedLayout().IsValid();
        }

        /// <summary>
        /// Reset is offered only when resizing is enabled, something is selected, and the state is
        /// not the freshly restored saved layout.
        /// </summary>
        private bool ToggleResetLayoutAction(bool isResizingEnabled)
        {
            return isResizingEnabled && (_selectedDisplays.Count != 0) && (this.LayoutStatus != CustomLayoutStatus.Restored);
        }
    }
}
