namespace Obrotro.Settings.Library;

/// <summary>
/// Defines the string names used to identify toolbar options for a desktop.
/// </summary>
public static class ToolbarOptionNames
{
    static ToolbarOptionNames()
    {
        // GetFields without binding flags returns public fields only, so every public constant
        // below is collected and the private OptionSet is not. Adding a public constant adds it
        // here automatically, and lookups ignore case.
        OptionSet = new(typeof(ToolbarOptionNames)
            .GetFields()
            .Select(p => p.GetValue(null)?.ToString() ?? string.Empty),
            StringComparer.OrdinalIgnoreCase);
    }

    internal static IEnumerable<string> GetAll()
    {
        // Yielding through an iterator hands out the values without exposing the set itself, and
        // enumeration order is not defined.
        foreach (var option in OptionSet)
        {
            yield return option;
        }
    }

    private static readonly HashSet<string> OptionSet;

    /// <summary>
    /// Gets the USB toolbar option name.
    /// </summary>
    public const string Usb = "Usb";

    /// <summary>
    /// Gets the Connection Center toolbar option name.
    /// </summary>
    public const string Connection = "Connection";

    /// <summary>
    /// Gets the Lock toolbar option name.
    /// </summary>
    public const string Lock = "Lock";

    /// <summary>
    /// Gets the Disconnect toolbar option name.
    /// </summary>
    public const string Disconnect = "Disconnect";

    /// <summary>
    /// Gets the Fullscreen toolbar option name.
    /// </summary>
    public const string Fullscreen = "Fullscreen";

    /// <summary>
    /// Gets the MultiMonitor toolbar option name.
    /// </summary>
    public const string MultiMonitor = "MultiMonitor";

    /// <summary>
    /// Gets the Preferences toolbar option name.
    /// </summary>
    public const string Preferences = "Preferences";
}
