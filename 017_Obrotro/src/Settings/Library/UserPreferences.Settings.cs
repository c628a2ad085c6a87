namespace Obrotro.Settings.Library;

#region Enums

/// <summary>
/// Defines experimental fullscreen container mode states in weighted binary values.
/// Combining these modes using a bitwise OR (ex: (uint)FullscreenMode.FullscreenOnIntersectedDisplays | (uint)FullscreenMode.CustomLayout)
/// will result in a configuration that can switch between both modes.
/// </summary>
[Flags]
public enum FullscreenMode : uint
{
    /// <summary>
    /// Configures the fullscreen session to extend across any displays that intersect its last known windowed bounds.
    /// </summary>
    FullscreenOnIntersectedDisplays = 1,

    /// <summary>
    /// Configures the fullscreen session to extend across all currently connected displays.
    /// </summary>
    FullscreenOnAllDisplays = 2,

    /// <summary>
    /// A remembered selection of monitors.
    /// </summary>
    CustomLayout = 4,
}
#endregion

#region Windowing States & Info

/// <summary>
/// Values of desktop windowing states.
/// </summary>
public enum InternalWindowStates
{
    /// <summary>
    /// Session window is maximized
    /// </summary>
    Maximized = 0,

    /// <summary>
    /// Session window is windowed
    /// </summary>
    Windowed,

    /// <summary>
    /// Session window is minimized, previous state is maximized
    /// </summary>
    MinimizedFromMaximized,

    /// <summary>
    /// Session window is minimized, previous state is windowed
    /// </summary>
    MinimizedFromWindowed
}
#endregion
