using Obrotro.RedirectionManager.COM;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager.Manager.WC
{
    /// <summary>
    /// OBROTRO Internal: This object does not support external programming.
    /// </summary>
    public class WCSettings: IWCSettings
    {
        private WCSettingsData _data;
        
        /// <summary>
        /// OBROTRO Internal: This object does not support external programming.
        /// </summary>
        public WCSettings()
        {
            // The struct field starts with default values, so the string fields are null here.
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                // Appending to null gives just the literal text, so these placeholders remain
                // until Set replaces the data.
                _data.ServerName += "default servername during construction";
                _data.DefWebCamName += "default web cam during construction";
            }
        }

        /// <summary>
        /// OBROTRO Internal: This object does not support external programming.
        /// </summary>
        public WCSettingsData Get()
        {
            // Returns a copy of the struct, so changing the result does not alter this object;
            // call Set to store changes.
            return _data;
        }

        /// <summary>
        /// OBROTRO Internal: This object does not support external programming.
        /// </summary>
        public void Set(WCSettingsData data)
        {
            _data = data;
        }
    }
}
