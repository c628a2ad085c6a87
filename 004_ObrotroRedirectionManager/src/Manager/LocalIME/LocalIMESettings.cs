namespace Obrotro.RedirectionManager.Manager.LocalIME
{
    using Obrotro.Diagnostics.Tracing;
    using Obrotro.RedirectionManager.COM;

    /// <summary>
    /// implements the LocalIMESettings interface
    /// </summary>
    public class LocalIMESettings : ILocalIMESettings
    {
        /// <summary>
        /// data to be maintained
        /// </summary>
        private LocalIMESettingsData _data;

        /// <summary>
        /// constructor
        /// </summary>
        public LocalIMESettings()
        {
            // These fields hold the defaults that RetrieveSettings returns when the host cannot be
            // reached.
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                // IMEPageShownMode is left at the default value of its enum.
                _data.IMEMode = LocalIMEMode.Off;
                _data.LearnMoreURL = string.Empty;
            }
        }
        #region ILocalIMESettings Members

        /// <summary>
        /// retrieves the data
        /// </summary>
        /// <returns>LocalIMESettingsData</returns>
        public LocalIMESettingsData Get()
        {
            // The data is a struct held in a field, so Get hands back a copy and changing that
            // copy does not affect this object.
            return _data;
        }
        /// <summary>
        /// Sets the data provided.
        /// </summary>
        /// <param name="data"></param>
        public void Set(LocalIMESettingsData data)
        {
            // Replaces all fields at once, including any set through the properties.
            _data = data;
        }
        /// <summary>
        /// FeatureState
        /// </summary>
        public LocalIMEMode FeatureState
        {
            get { return _data.IMEMode; }
            set { _data.IMEMode = value; }
        }
        /// <summary>
        /// LearnMoreURL
        /// </summary>
        public string LearnMoreURL
        {
            get { return _data.LearnMoreURL; }
            set { _data.LearnMoreURL = value; }
        }

        /// <summary>
        /// IsIMEPageShown
        /// </summary>
        public IMEPageShownMode IsIMEPageShown
        {
            get { return _data.IMEPageShownMode; }
            set { _data.IMEPageShownMode = value; }
        }
        #endregion
    }
}
