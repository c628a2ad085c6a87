namespace Obrotro.RedirectionManager
{
    // Controls the Local IME Feature setting.
    public enum LocalIMEMode
    {
        Off = 0,
        Buffered = 1,
        Seamless = 2
    }

    // Controls whether a page requesting to show local ime should be shown or not
    public enum IMEPageShownMode
    {
        /// <summary>
        /// Yes is zero so a default-initialized struct shows the page.
        /// </summary>
        Yes = 0,
        No = 1
    }

    /// <summary>
    /// Value type; copying it copies every field.
    /// </summary>
    public struct LocalIMESettingsData
    {
        public LocalIMEMode IMEMode;
        public string LearnMoreURL;
        public IMEPageShownMode IMEPageShownMode;
    }

    public class LocalIMESettings
    {

        #region Private Parameters
        private LocalIMESettingsData _data;
        #endregion Private Parameters

        // Gets or sets the feature state (Buffered, Seamless, Off)
        public LocalIMEMode FeatureState
        {
            get
            {
                return _data.IMEMode;
            }
            set
            {
                _data.IMEMode = value;
            }
        }

        // Gets or sets the learn more URL
        public string LearnMoreURL
        {
            get
            {
                return _data.LearnMoreURL;
            }
            set
            {
                _data.LearnMoreURL = value;
            }
        }

        // Gets or sets whether the page notifying about
        //  the use of IME is shown again
        public IMEPageShownMode IsIMEPageShown
        {
            set
            {
                _data.IMEPageShownMode = value;
            }
            get
            {
                return _data.IMEPageShownMode;
            }
        }

        // Constructor
        public LocalIMESettings()
        {
            _data.IMEMode = LocalIMEMode.Off;
            // IMEPageShownMode is left at its zero value, Yes, so the notice page shows until set
            // otherwise.
            _data.LearnMoreURL = "";
        }

        // Functions
        public LocalIMESettingsData Get()
        {
            // Returns a copy of the struct, so edits to the returned value do not reach these
            // settings until passed back through Set.
            return _data;
        }

        public void Set(LocalIMESettingsData data)
        {
            // Replaces all three fields at once; a default struct gives a null LearnMoreURL,
            // unlike the constructor's empty string.
            _data = data;
        }

    }

}
