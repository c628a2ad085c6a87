namespace Obrotro.Settings.Library;

/// <summary>
/// DesktopMode
/// </summary>
public enum DesktopMode
{
    /// <summary>
    /// Windowed
    /// </summary>
    Windowed,

    /// <summary>
    /// Fullscreen
    /// </summary>
    Fullscreen
}

/// <summary>
/// Specifies how the session size should be calculated (Win32 only)
/// </summary>
public enum DisplayMode
{
    /// <summary>
    /// Unknown mode
    /// </summary>
    Unknown,

    /// <summary>
    /// Scales to fit the size of the viewable area
    /// </summary>
    ScaleToFit,

    /// <summary>
    /// Scales based on actual pixel size
    /// </summary>
    ActualSize,

    /// <summary>
    /// Uses the display resolution and toggles between them
    /// </summary>
    ChangingResolution,

    /// <summary>
    /// Maximum
    /// </summary>
    MAX
}

/// <summary>
/// Defines the dock position of the toolbar.
/// </summary>
public enum DockPosition
{
    /// <summary>
    /// Top
    /// </summary>
    Top,

    /// <summary>
    /// Left
    /// </summary>
    Left,

    /// <summary>
    /// Bottom
    /// </summary>
    Bottom,

    /// <summary>
    /// Right
    /// </summary>
    Right,

    /// <summary>
    /// Fill
    /// </summary>
    Fill,

    /// <summary>
    /// None
    /// </summary>
    None
}

/// <summary>
/// Defines the toolbar orientation.
/// </summary>
public enum Orientation
{
    /// <summary>
    /// Vertically oriented toolbar.
    /// </summary>
    Vertical,

    /// <summary>
    /// Horizontally oriented toolbar.
    /// </summary>
    Horizontal
}

/// <summary>
/// Defines the visibility of a toolbar item.
/// </summary>
public enum Visibility
{
    /// <summary>
    /// Visible
    /// </summary>
    Visible,

    /// <summary>
    /// Collapsed
    /// </summary>
    Collapsed
}
