namespace Obrotro.RedirectionManager.Manager.Display
{
    using Obrotro.Diagnostics.Tracing;
    using Obrotro.RedirectionManager.COM;

    /// <summary>
    /// implements the display interface
    /// </summary>
    public class DisplaySettings : IDisplaySettings
    {
        /// <summary>
        /// holds settings data
        /// </summary>
        private DisplaySettingsData _data;

        /// <summary>
        /// Constructur
        /// </summary>
        public DisplaySettings()
        {
            // Only the display mode is set; every other field keeps the default value of its type.
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                _data.displayMode = DisplayMode.ActualSize;
            }
        }
        #region IDisplaySettings Members

        /// <summary>
        /// retrieves the data
        /// </summary>
        /// <returns>the data</returns>
        public DisplaySettingsData Get()
        {
            // Returns a copy of the struct.
            return _data;
        }
        /// <summary>
        /// Set
        /// </summary>
        /// <param name="data"></param>
        public void Set(DisplaySettingsData data)
        {
            // Replaces every field at once.
            _data = data;
        }
        #endregion
    }
}
