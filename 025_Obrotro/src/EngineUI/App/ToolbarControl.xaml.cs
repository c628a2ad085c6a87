/*
 * Connects toolbar panels and buttons built in code to two view models through one-way bindings,
 * and keeps the gripbar icon in step with dock position and hover. BindToolbarLayout sends
 * visibility, orientation and commands to the toolbar model and sends the enabled state of
 * resize-related buttons to the session model. A DockPosition change handler and a pointer-over
 * callback on the gripbar button both call UpdateGripbarImage.
 */
using System.Linq.Expressions;
using Obrotro.CCM;
using Obrotro.EngineUI.App.DisplayId;
using Obrotro.GacsClientService;
using Obrotro.Logging;
using Obrotro.Settings.Library;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Storage;

namespace Obrotro.EngineUI.App;

/// <summary>
/// Toolbar control
/// </summary>
internal sealed partial class ToolbarControl : UserControl
{
    private readonly StackPanel _gripbarPanel = new StackPanel();
    private readonly StackPanel _toolbarPanel = new StackPanel();
    private readonly StackPanel _windowButtonsPanel = new StackPanel();
    private readonly StackPanel _sessionButtonsPanel = new StackPanel();
    private readonly StackPanel _actionButtonsPanel = new StackPanel();
    private readonly StackPanel _shortcutButtonsPanel = new StackPanel();
    private readonly Button _minimizeButton = new Button();
    private readonly Button _restoreButton = new Button();
    private readonly Button _fullscreenButton = new Button();
    private readonly Button _disconnectButton = new Button();
    private readonly DropDownButton _multiMonitorDropDownButton = new DropDownButton();
    private readonly Image _gripbarImage = new Image();
    /// <summary>
    /// One SvgImageSource is assigned to the image once, and afterwards only its UriSource changes,
    /// so the image's Source never needs resetting.
    /// </summary>
    private readonly SvgImageSource _gripbarImageSource = new SvgImageSource();

    /// <summary>
    /// Binds the toolbar elements to the toolbar and session view models.
    /// </summary>
    private void BindToolbarLayout()
    {
        _gripbarImage.Source = _gripbarImageSource;

        BindToToolbar(_gripbarPanel, UIElement.VisibilityProperty, nameof(ToolbarViewModel.GripbarVisibility));
        BindToToolbar(_toolbarPanel, UIElement.VisibilityProperty, nameof(ToolbarViewModel.ToolbarVisibility));

        // All five panels follow the same Orientation value, so the outer panel and every nested
        // button group flip together.
        foreach (StackPanel panel in new[] { _toolbarPanel, _windowButtonsPanel, _sessionButtonsPanel, _actionButtonsPanel, _shortcutButtonsPanel })
        {
            BindToToolbar(panel, StackPanel.OrientationProperty, nameof(ToolbarViewModel.Orientation));
        }

        BindToToolbar(_minimizeButton, UIElement.VisibilityProperty, nameof(ToolbarViewModel.MinimizeVisibility));
        BindToToolbar(_minimizeButton, ButtonBase.CommandProperty, nameof(ToolbarViewModel.MinimizeClickedCommand));

        BindToToolbar(_restoreButton, UIElement.VisibilityProperty, nameof(ToolbarViewModel.RestoreVisibility));
        BindToToolbar(_restoreButton, ButtonBase.CommandProperty, nameof(ToolbarViewModel.RestoreClickedCommand));
        // Visibility and command come from the toolbar model while IsEnabled comes from the
        // session model, so the button can be shown yet disabled when resizing is off.
        BindToSession(_restoreButton, Control.IsEnabledProperty, nameof(SessionViewModel.IsResizingEnabled));

        BindToToolbar(_fullscreenButton, UIElement.VisibilityProperty, nameof(ToolbarViewModel.FullscreenVisibility));
        BindToToolbar(_fullscreenButton, ButtonBase.CommandProperty, nameof(ToolbarViewModel.FullscreenClickedCommand));
        BindToSession(_fullscreenButton, Control.IsEnabledProperty, nameof(SessionViewModel.IsResizingEnabled));

        BindToToolbar(_disconnectButton, UIElement.VisibilityProperty, nameof(ToolbarViewModel.DisconnectVisibility));
        BindToToolbar(_disconnectButton, ButtonBase.CommandProperty, nameof(ToolbarViewModel.DisconnectClickedCommand));

        BindToSession(_multiMonitorDropDownButton, Control.IsEnabledProperty, nameof(SessionViewModel.IsResizingEnabled));

        // The handler ignores every property name except DockPosition. The other toolbar values
        // reach the controls through the bindings above.
        _toolbar.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(ToolbarViewModel.DockPosition))
            {
                UpdateGripbarImage();
            }
        };
        _Button_Gripbar.RegisterPropertyChangedCallback(ButtonBase.IsPointerOverProperty, (sender, property) => UpdateGripbarImage());

        // Runs once now, because neither hook fires until a value changes, and the icon would
        // otherwise stay unset.
        UpdateGripbarImage();
    }

    private void BindToToolbar(FrameworkElement element, DependencyProperty property, string path)
    {
        // The Source is set explicitly, so the element's DataContext plays no part, and OneWay
        // means values flow only from the view model to the control.
        element.SetBinding(property, new Binding { Source = _toolbar, Path = new PropertyPath(path), Mode = BindingMode.OneWay });
    }

    private void BindToSession(FrameworkElement element, DependencyProperty property, string path)
    {
        element.SetBinding(property, new Binding { Source = _session, Path = new PropertyPath(path), Mode = BindingMode.OneWay });
    }

    private void UpdateGripbarImage()
    {
        // Exits without change when no toolbar model is set, because the dock position is read
        // from it.
        if (_toolbar == null)
        {
            return;
        }

        DockPosition dockPosition = _toolbar.DockPosition;
        _gripbarImage.Height = ConvertDockPositionToGripbarHeight(dockPosition);

        // Height is set even when the gripbar button is null. Only the icon URI depends on its
        // hover state.
        if (_Button_Gripbar != null)
        {
            _gripbarImageSource.UriSource = ConvertDockPositionToGripbarUriSource(dockPosition, _Button_Gripbar.IsPointerOver);
        }
    }
}
