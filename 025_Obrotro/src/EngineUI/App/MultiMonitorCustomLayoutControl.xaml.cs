/*
 * Draws the system's displays as scaled, tappable tiles on a canvas, lets the user toggle which
 * displays belong to a custom multi-monitor layout, and applies or resets that choice.
 * UpdateDisplayLayout fits the union of all display bounds into the canvas width and creates one
 * tile per display. Each tile is stored in _displayLayout with its display and the selection it
 * had when built. Taps and the internal UpdateDisplaySelection methods record differences in
 * _pendingActions, and GetSelectedLayout merges the two dictionaries to drive the Apply button,
 * the invalid-layout message and ApplyClicked.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Obrotro.EngineUI.App.Controls;
using System.Collections.Generic;
using Obrotro.Settings.Library;
using System;
using Windows.System;
using System.Drawing;
using Microsoft.UI.Xaml.Controls;
using System.Linq;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using static Obrotro.Utilities.DisplayHelper;
using Obrotro.Utilities;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Documents;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls.Primitives;
using Obrotro.EngineUI.App.Accessibility;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;

namespace Obrotro.EngineUI.App
{
    internal sealed partial class MultiMonitorCustomLayoutControl : UserControl
    {
        /// <summary>
        /// Replacement MonitorLayoutCanvas built in SetupCanvasAutomationPeer; the catch there
        /// reassigns it from _LayoutCanvas, which gives null if that canvas is not a
        /// MonitorLayoutCanvas.
        /// </summary>
        private MonitorLayoutCanvas _layoutCanvas;
        public MultiMonitorCustomLayoutViewModel ViewModel;
        /// <summary>
        /// The Selected value is the state each tile had when the tiles were built from the current
        /// layout; taps never change it, so it is the baseline that pending changes are compared
        /// against.
        /// </summary>
        internal Dictionary<FrameworkElement, (DisplayInfo Info, bool Selected)> _displayLayout;
        /// <summary>
        /// Holds only tiles whose chosen state differs from their baseline, with the new state as
        /// value; a non-zero Count is what enables the Reset button.
        /// </summary>
        internal Dictionary<FrameworkElement, bool> _pendingActions;

        public MultiMonitorCustomLayoutControl()
        {
            InitializeComponent();
            ViewModel = App.SessionViewModel.MultiMonitorCustomLayout;
            _displayLayout = new();
            _pendingActions = new();
            Loaded += MultiMonitorCustomLayoutControl_Loaded;
            // Runs after InitializeComponent so the XAML _LayoutCanvas exists, and before Loaded
            // so the tiles are later drawn onto the replacement canvas.
            SetupCanvasAutomationPeer();
        }

        /// <summary>
        /// Returning null gives the control itself no automation peer; accessibility comes from the
        /// canvas and the tile peers instead.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => null;

        private void SetupCanvasAutomationPeer()
        {
            try
            {
                // Resources are copied as well as size and style because SelectDisplayPanel looks
                // up the tile and label styles in _LayoutCanvas.Resources.
                _layoutCanvas = new MonitorLayoutCanvas
                {
                    Name = _LayoutCanvas.Name,
                    Style = _LayoutCanvas.Style,
                    Width = _LayoutCanvas.Width,
                    Height = _LayoutCanvas.Height,
                    HorizontalAlignment = _LayoutCanvas.HorizontalAlignment,
                    VerticalAlignment = _LayoutCanvas.VerticalAlignment,
                    Resources = _LayoutCanvas.Resources,
                    LayoutControl = this
                };

                // The swap happens only under a StackPanel parent; inserting at the removed index
                // keeps sibling order, and reassigning _LayoutCanvas makes the rest of the class
                // draw on the new canvas.
                if (_LayoutCanvas.Parent is StackPanel parent)
                {
                    var index = parent.Children.IndexOf(_LayoutCanvas);
                    parent.Children.RemoveAt(index);
                    parent.Children.Insert(index, _layoutCanvas);
                    _LayoutCanvas = _layoutCanvas;
                }

                string layoutName = ResourceHelper.GetString("/MultiMonitorAccessibility/layout_name");
                // Throwing here skips the automation name and view settings; the catch below
                // swallows it and keeps whatever canvas is in place.
                if (string.IsNullOrEmpty(layoutName))
                    throw new InvalidOperationException("Required accessibility resource key 'layout_name' is missing from MultiMonitorAccessibility.resw");
                
                _LayoutCanvas.SetValue(AutomationProperties.NameProperty, layoutName);
                _LayoutCanvas.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Content);
            }
            catch
            {
                _layoutCanvas = _LayoutCanvas as MonitorLayoutCanvas;
            }
        }

        /// <summary>
        /// Starts from Rectangle.Empty and unions every display's bounds. Example: displays at
        /// (0,0,1920,1080) and (1920,0,1920,1080) give 3840x1080; with a 400-wide canvas the height
        /// becomes 112.5 and both scales are about 0.104.
        /// </summary>
        private void DisplayLayoutToCanvasUI(IEnumerable<DisplayInfo> displays, out double translateX, out double translateY, out double scaleX, out double scaleY)
        {
            var bounds = Rectangle.Empty;

            foreach (var display in displays)
            {
                bounds = bounds == Rectangle.Empty ? display.Bounds : Rectangle.Union(bounds, display.Bounds);
            }

            //Keep canvas aspect ratio and height so it stays on-screen
            var ratio = bounds.Width * 1.0 / bounds.Height;
            // Width stays fixed and height follows the desktop's aspect ratio, so scaleX and
            // scaleY come out equal and tiles keep their proportions.
            _LayoutCanvas.Height = _LayoutCanvas.Width / ratio;
            scaleX = _LayoutCanvas.Width / bounds.Width;
            scaleY = _LayoutCanvas.Height / bounds.Height;
            // Shifts the union's top-left corner to the canvas origin; a display at X = -1920
            // gives translateX = 1920 so no tile lands at a negative position.
            translateX = bounds.X != 0 ? -bounds.X : 0;
            translateY = bounds.Y != 0 ? -bounds.Y : 0;
        }

        /// <summary>
        /// Adds tiles without removing old ones, so a rebuild must follow ClearDisplayLayout, as
        /// ResetClicked does, or earlier tiles stay on the canvas.
        /// </summary>
        private void UpdateDisplayLayout()
        {
            var displays = DisplayHelper.GetDisplayLayout();
            var currentLayout = ViewModel.GetCurrentLayout();
            DisplayLayoutToCanvasUI(displays, out double translateX, out double translateY, out double scaleX, out double scaleY);

            foreach (var display in displays)
            {
                var rect = display.Bounds;
                // Tile size is the display size times the scale, e.g. 1920 wide at about 0.104
                // gives a 200-wide tile.
                var displayPanel = new MonitorTileStackPanel
                {
                    Width = rect.Width * scaleX,
                    Height = rect.Height * scaleY,
                    IsTapEnabled = true,
                    IsTabStop = true,
                    UseSystemFocusVisuals = true
                };

                // Set automation peer factory
                var capturedDisplay = display;
                // The factory captures this tile and its display so the peer can report and change
                // that display's selection.
                displayPanel.SetAutomationPeerFactory(() => new MonitorTileAutomationPeer(displayPanel, this, capturedDisplay));

                displayPanel.Tapped += Display_Tapped;
                // Position is translated then scaled; the second display in the 3840x1080 example
                // lands at (1920 + 0) * 0.104 = 200.
                Canvas.SetLeft(displayPanel, (rect.X + translateX) * scaleX);
                Canvas.SetTop(displayPanel, (rect.Y + translateY) * scaleY);
                _LayoutCanvas.Children.Add(displayPanel);

                var textBlock = new TextBlock { Text = display.Id.ToString(), IsTabStop = false, IsHitTestVisible = false };
                // Measuring with unbounded size yields the label's natural height, used to centre
                // it: a 112.5-high tile and 20-high text give a 46.25 top margin.
                textBlock.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
                textBlock.Margin = new Microsoft.UI.Xaml.Thickness(0, displayPanel.Height / 2 - textBlock.DesiredSize.Height / 2, 0, 0);

                displayPanel.Children.Add(textBlock);

                // Initial selection matches the current layout's displays by exact bounds; a null
                // Displays list leaves every tile unselected.
                var selected = currentLayout.Displays?.Any(x => x.Bounds == display.Bounds) == true;
                SelectDisplayPanel(displayPanel, selected);

                _displayLayout.Add(displayPanel, (display, selected));

                // GetMonitorAccessibilityName throws when resources are missing; the tile is then
                // left without a name, id or accessibility view.
                try
                {
                    var monitorName = GetMonitorAccessibilityName(display, selected);
                    displayPanel.SetValue(AutomationProperties.NameProperty, monitorName);
                    displayPanel.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Content);
                    displayPanel.SetValue(AutomationProperties.AutomationIdProperty, $"MonitorTile_{display.Id}");
                }
                catch
                {
                }
            }

            var valid = currentLayout.IsValid();
            // Reset is not touched here, so it keeps the disabled state set by the caller,
            // matching an empty _pendingActions.
            _ApplyButton.IsEnabled = valid;
            // The warning appears only for a non-empty invalid layout; an empty selection just
            // disables Apply.
            ViewModel.InvalidLayoutVisibility = !valid && !currentLayout.IsEmpty ? Visibility.Visible : Visibility.Collapsed;

            try
            {
                // Refreshes the canvas peer only when it is the custom layout peer type; its
                // selection-invalidated notice is raised only if a listener exists.
                var canvasPeer = FrameworkElementAutomationPeer.FromElement(_LayoutCanvas);
                if (canvasPeer is MultiMonitorCustomLayoutControlAutomationPeer peer)
                {
                    peer.InvalidatePeer();
                    if (AutomationPeer.ListenerExists(AutomationEvents.SelectionPatternOnInvalidated))
                    {
                        peer.RaiseLayoutUpdatedNotification();
                    }
                }
            }
            catch
            {
                // Silently ignore - this is for accessibility enhancement only
            }
        }
        /// <summary>
        /// Formats the position template with the tile's X and Y, then the monitor template with
        /// id, width, height, that position text and the primary or secondary label. It throws if
        /// any resource is empty, so every caller wraps it in try/catch.
        /// </summary>
        private string GetMonitorAccessibilityName(DisplayInfo display, bool selected)
        {
            var monitorTemplate = ResourceHelper.GetString("/MultiMonitorAccessibility/monitor_template");
            var positionTemplate = ResourceHelper.GetString("/MultiMonitorAccessibility/position_template");
            var primaryText = ResourceHelper.GetString("/MultiMonitorAccessibility/primary_monitor");
            var secondaryText = ResourceHelper.GetString("/MultiMonitorAccessibility/secondary_monitor");

            // Validate resource availability - fail fast instead of using hardcoded fallbacks
            if (string.IsNullOrEmpty(monitorTemplate) || string.IsNullOrEmpty(positionTemplate) ||
                string.IsNullOrEmpty(primaryText) || string.IsNullOrEmpty(secondaryText))
            {
                throw new InvalidOperationException("Required accessibility resource keys are missing from MultiMonitorAccessibility.resw");
            }

            // Build position text
            var rect = display.Bounds;
            string positionText = string.Format(positionTemplate, rect.X, rect.Y);

            // Select appropriate monitor type from resources
            var monitorTypeText = display.IsPrimary ? primaryText : secondaryText;

            // Use complete monitor template from resources
            return string.Format(monitorTemplate, display.Id, rect.Width, rect.Height, positionText, monitorTypeText);
        }

        /// <summary>
        /// Tapped handlers are detached before tiles are dropped, and clearing _pendingActions
        /// discards any unapplied choices.
        /// </summary>
        private void ClearDisplayLayout()
        {
            foreach (var display in _displayLayout.Keys)
            {
                display.Tapped -= Display_Tapped;
            }

            _displayLayout.Clear();
            _pendingActions.Clear();
            _LayoutCanvas.Children.Clear();
        }

        private void MultiMonitorCustomLayoutControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both buttons start disabled; UpdateDisplayLayout then enables Apply only if the
            // current layout is valid.
            _ApplyButton.IsEnabled = false;
            _ResetButton.IsEnabled = false;
            UpdateDisplayLayout();
        }

        private void Display_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Taps do nothing while the session has resizing turned off.
            if (!ViewModel.Session.IsResizingEnabled)
                return;

            if (sender is StackPanel displayPanel && _displayLayout.TryGetValue(displayPanel, out var value))
            {
                try
                {
                    displayPanel.Focus(FocusState.Pointer);
                }
                catch
                {
                }

                // A tile with a pending entry reverts to its baseline; otherwise it flips.
                // Example: baseline false, first tap adds (true), second tap removes the entry and
                // shows false again.
                var newState = _pendingActions.Remove(displayPanel)
                    ? value.Selected
                    : !value.Selected;

                // The flipped state always differs from the baseline, so this adds an entry
                // exactly when none existed before the tap.
                if (newState != value.Selected)
                {
                    _pendingActions.Add(displayPanel, newState);
                }

                SelectDisplayPanel(displayPanel, newState);

                try
                {
                    var monitorName = GetMonitorAccessibilityName(value.Info, newState);
                    displayPanel.SetValue(AutomationProperties.NameProperty, monitorName);
                }
                catch
                {
                }

                // Validity is recomputed from baseline plus pending choices, the same rule
                // GetSelectedLayout uses for Apply.
                var currentLayout = GetSelectedLayout();
                var valid = currentLayout.IsValid();
                _ApplyButton.IsEnabled = valid;
                _ResetButton.IsEnabled = _pendingActions.Count > 0;
                ViewModel.InvalidLayoutVisibility = !valid && !currentLayout.IsEmpty ? Visibility.Visible : Visibility.Collapsed;

                try
                {
                    var canvasPeer = FrameworkElementAutomationPeer.FromElement(_LayoutCanvas);
                    if (canvasPeer is MultiMonitorCustomLayoutControlAutomationPeer peer)
                    {
                        peer.NotifySelectionChanged();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Picks the selected or plain style from the canvas resources; the label is restyled only
        /// when the tile's first child is a TextBlock.
        /// </summary>
        internal void SelectDisplayPanel(StackPanel displayPanel, bool selected)
        {
            displayPanel.Style = (Style)_LayoutCanvas.Resources[selected ? "DisplayPanelSelected" : "DisplayPanel"];
            if (displayPanel.Children.FirstOrDefault() is TextBlock textBlock)
            {
                textBlock.Style = (Style)_LayoutCanvas.Resources[selected ? "DisplayLabelSelected" : "DisplayLabel"];
            }
        }

        /// <summary>
        /// A pending entry overrides the baseline selection; only each chosen display's bounds go
        /// into the layout.
        /// </summary>
        internal MultiMonitorCustomLayout GetSelectedLayout()
            => new MultiMonitorCustomLayout(_displayLayout
                .Where(x => _pendingActions.TryGetValue(x.Key, out bool selected) ? selected : x.Value.Selected)
                .Select(x =>
                {
                    var (display, _) = x.Value;
                    return new MultiMonitorDisplayInfo(display.Bounds);
                }));

        /// <summary>
        /// Sets the given state and then moves focus to the tile; any exception from either step is
        /// swallowed.
        /// </summary>
        internal void UpdateDisplaySelection(StackPanel displayPanel, bool selected)
        {
            try
            {
                UpdateDisplaySelectionOnly(displayPanel, selected);

                try
                {
                    displayPanel.Focus(FocusState.Programmatic);
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets an absolute state instead of toggling, and unlike Display_Tapped it does not check
        /// the session's IsResizingEnabled. A pending entry is kept only while the state differs
        /// from the baseline, and unknown panels are ignored.
        /// </summary>
        internal void UpdateDisplaySelectionOnly(StackPanel displayPanel, bool selected)
        {
            try
            {
                if (_displayLayout.TryGetValue(displayPanel, out var displayInfo))
                {
                    if (selected != displayInfo.Selected)
                    {
                        _pendingActions[displayPanel] = selected;
                    }
                    else
                    {
                        _pendingActions.Remove(displayPanel);
                    }

                    SelectDisplayPanel(displayPanel, selected);

                    try
                    {
                        var monitorName = GetMonitorAccessibilityName(displayInfo.Info, selected);
                        displayPanel.SetValue(AutomationProperties.NameProperty, monitorName);
                    }
                    catch
                    {
                    }

                    var currentLayout = GetSelectedLayout();
                    var valid = currentLayout.IsValid();
                    _ApplyButton.IsEnabled = valid;
                    _ResetButton.IsEnabled = _pendingActions.Count > 0;
                    ViewModel.InvalidLayoutVisibility = !valid && !currentLayout.IsEmpty ? Visibility.Visible : Visibility.Collapsed;

                    try
                    {
                        var canvasPeer = FrameworkElementAutomationPeer.FromElement(_LayoutCanvas);
                        if (canvasPeer is MultiMonitorCustomLayoutControlAutomationPeer peer)
                        {
                            peer.NotifySelectionChanged();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        private void LearnMoreClicked(object sender, RoutedEventArgs e)
            => _TipLearnMore.IsOpen = true;

        /// <summary>
        /// Opens the system display settings page through the ms-settings URI scheme.
        /// </summary>
        private async void SystemPreferencesClicked(object sender, RoutedEventArgs e)
            => await Launcher.LaunchUriAsync(new Uri(@"ms-settings:display"));


        /// <summary>
        /// The RelayCommand attribute generates an ApplyClickedCommand property that binds to this
        /// method.
        /// </summary>
        [RelayCommand]
        private void ApplyClicked()
        {
            _ApplyButton.IsEnabled = false;
            _ResetButton.IsEnabled = false;

            // The layout is read before the window closes; queuing ApplyLayout on the dispatcher
            // runs it after CloseWindow has returned.
            var layout = GetSelectedLayout();
            ViewModel.CloseWindow();
            DispatcherQueue.TryEnqueue(() => ViewModel.ApplyLayout(layout));
        }

        [RelayCommand]
        internal void ResetClicked()
        {
            _ApplyButton.IsEnabled = false;
            _ResetButton.IsEnabled = false;
            ClearDisplayLayout();
            UpdateDisplayLayout();
        }

        /// <summary>
        /// Returns the replacement canvas once the swap has succeeded, otherwise the canvas
        /// declared in XAML.
        /// </summary>
        internal Canvas GetLayoutCanvas() => _LayoutCanvas;
    }
}
