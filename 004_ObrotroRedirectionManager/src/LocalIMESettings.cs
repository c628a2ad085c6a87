/*
 * Keeps one local IME settings value and exposes three of its members as properties that read and
 * write it directly. Get returns the stored value and Set replaces it as a whole.
 */
namespace Obrotro.RedirectionManager
{
    public class LocalIMESettings
    {
        private LocalIMESettingsData _data;
        public LocalIMEMode FeatureState
        {
            get { return _data.IMEMode; }
            set { _data.IMEMode = value; }
        }
        public string LearnMoreURL
        {
            get { return _data.LearnMoreURL; }
            set { _data.LearnMoreURL = value; }
        }
        public IMEPageShownMode IsIMEPageShown
        {
            get { return _data.IMEPageShownMode; }
            set { _data.IMEPageShownMode = value; }
        }

        /// <summary>
        /// The mode starts Off and the link is cleared; the page-shown mode is not assigned here.
        /// </summary>
        public LocalIMESettings()
        {
            _data.IMEMode = LocalIMEMode.Off;
            _data.LearnMoreURL = "";
        }
        public
        LocalIMESettingsData Get()
        {
            return _data;
        }
        public
        void Set(LocalIMESettingsData data)
        {
            _data = data;
        }
    }
}
