/*
 * Holds the names of stored settings as string constants, grouped into client, viewer and toolbar
 * sets. Each value comes from nameof, so it is exactly the constant's own identifier. Renaming a
 * constant therefore also renames the stored setting, and values saved under the old name would no
 * longer be found under the new one.
 */
namespace Obrotro.Settings.Library;

/// <summary>
/// Defines the names of the stored settings.
/// </summary>
internal static class SettingName
{
    // WFClient
    public const string GlobalConfigFilePath = nameof(GlobalConfigFilePath);
    public const string DisableDisconnectWarning = nameof(DisableDisconnectWarning);
    public const string DisableICOFocusFix = nameof(DisableICOFocusFix);
    public const string ExtendConnectScreenMS = nameof(ExtendConnectScreenMS);
    public const string PreventCgpWarnings = nameof(PreventCgpWarnings);
    public const string PreventAlwaysOnTopWindowPopover = nameof(PreventAlwaysOnTopWindowPopover);
    public const string ForceFullscreen = nameof(ForceFullscreen);
    public const string UseAllMonitorsWhenMaximizing = nameof(UseAllMonitorsWhenMaximizing);

    // Desktops Viewer Settings
    public const string ConfigFilePath = nameof(ConfigFilePath);
    public const string DisplaySetting = nameof(DisplaySetting);
    public const string WindowedBounds = nameof(WindowedBounds);

    /// <summary>
    /// The session's size (width,height).
    /// </summary>
    public const string SessionSize = nameof(SessionSize);

    public const string InternalWindowState = nameof(InternalWindowState);
    public const string FullscreenMode = nameof(FullscreenMode);
    public const string InternalFullscreenMode = nameof(InternalFullscreenMode);
    public const string DPI = nameof(DPI);
    /// <summary>
    /// The stored text is "DesktopMode". It would be the same whether nameof resolved to this
    /// constant or to the DesktopMode enum of the same namespace, because nameof yields only the
    /// simple name.
    /// </summary>
    public const string DesktopMode = nameof(DesktopMode);
    /// <summary>
    /// The underscore stays in the stored name, since nameof copies the identifier exactly as
    /// written.
    /// </summary>
    public const string MultiMonitor_FullscreenMode = nameof(MultiMonitor_FullscreenMode);
    public const string MultiMonitor_CustomLayout = nameof(MultiMonitor_CustomLayout);
    public const string MultiMonitor_NotificationAction = nameof(MultiMonitor_NotificationAction);

    // Toolbar
    public const string Toolbar_Fullscreen_Container = nameof(Toolbar_Fullscreen_Container);
    /// <summary>
    /// The Fullscreen and Windowed groups use the same five suffixes, giving each toolbar property
    /// a separate name for each of the two states.
    /// </summary>
    public const string Toolbar_Fullscreen_DockPosition = nameof(Toolbar_Fullscreen_DockPosition);
    public const string Toolbar_Fullscreen_Orientation = nameof(Toolbar_Fullscreen_Orientation);
    public const string Toolbar_Fullscreen_Position = nameof(Toolbar_Fullscreen_Position);
    public const string Toolbar_Fullscreen_Visibility = nameof(Toolbar_Fullscreen_Visibility);
    public const string Toolbar_Windowed_Container = nameof(Toolbar_Windowed_Container);
    public const string Toolbar_Windowed_DockPosition = nameof(Toolbar_Windowed_DockPosition);
    public const string Toolbar_Windowed_Orientation = nameof(Toolbar_Windowed_Orientation);
    public const string Toolbar_Windowed_Position = nameof(Toolbar_Windowed_Position);
    public const string Toolbar_Windowed_Visibility = nameof(Toolbar_Windowed_Visibility);
}
