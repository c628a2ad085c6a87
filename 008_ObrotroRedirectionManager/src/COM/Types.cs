using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    #region Display Resolution Structures
    /// <summary>
    /// Defines the display mode
    /// </summary>
    public enum DisplayMode
    {
        Unknown,
        ScaleToFit,
        ActualSize,
        ChangingResolution,
        /// <summary>
        /// Count marker after the real modes, not a display mode itself.
        /// </summary>
        MAX
    }

    /// <summary>
    /// Struct to store display
    /// </summary>
    public struct DisplaySettingsData
    {
        public DisplayMode displayMode;
    }
    #endregion

    #region Artificial Monitor Layout Structures
    /// <summary>
    /// Struct to store Artifical Layout settings
    /// </summary>
    [ComVisible(true)]
    [Guid("4F793C3D-8342-438C-9F61-17B3B6BEB1D2")]
    public struct ArtificialMonitorLayoutSettingsData
    {
        public ArtificialMonitorLayout ArtificialMonitorLayout;
    }

    #endregion

}
