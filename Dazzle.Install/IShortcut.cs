namespace Dazzle.Install
{
    /// <summary>
    /// A shell shortcut (.lnk file) as read from the disk.
    /// </summary>
    public interface IShortcut
    {
        /// <summary>Path of the .lnk file itself.</summary>
        string Location { get; }

        /// <summary>Path the shortcut starts; empty when it has none (e.g. an advertised shortcut).</summary>
        string TargetPath { get; }

        /// <summary>Command line arguments; empty when none.</summary>
        string Arguments { get; }

        /// <summary>Path of the icon file; empty when none.</summary>
        string IconLocation { get; }
    }
}
