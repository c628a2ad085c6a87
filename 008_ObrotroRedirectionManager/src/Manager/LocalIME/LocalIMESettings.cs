/*
 * Holds one session's local IME settings as a single LocalIMESettingsData value. Properties expose
 * the mode, the learn-more link and the page-shown state, and Get and Set read or replace the
 * whole value.
 */
using System;
using Obrotro.RedirectionManager.COM;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager.Manager.LocalIME
{
    public class LocalIMESettings : COM.ILocalIMESettings
    {
        private COM.LocalIMESettingsData _data;

        public COM.LocalIMEMode FeatureState
        {
            get { return _data.IMEMode; }
            set { _data.IMEMode = value; }
        }

        public String LearnMoreURL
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
        /// LocalIMESettings constructor
        /// </summary>
        public LocalIMESettings()
        {
            using (MyTraceModule.TraceEntryExit())
            {
                // Starts with the mode Off and a non-null link; IsIMEPageShown is not set here and
                // keeps its enum default.
                _data.IMEMode = LocalIMEMode.Off;
                _data.LearnMoreURL = "";
            }
        }

        /// <summary>
        /// Returns a LocalIMESettingsData object containing feature state information.
        /// </summary>
        public LocalIMESettingsData Get()
        {
            return _data;
        }

        /// <summary>
        /// Overwrites the mode, the link and the page-shown state together.
        /// </summary>
        public void Set(LocalIMESettingsData data)
        {
            _data = data;
        }
    }
}
