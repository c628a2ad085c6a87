using Obrotro.RedirectionManager.COM;

namespace Obrotro.RedirectionManager.Manager.Security
{
    /// <summary>
    ///     A wrapper for the Access Settings.
    /// </summary>
    public class AccessSettings : IAccessSettings
    {
        /// <summary>
        /// Bits 0 and 1 carry the security setting; bits 2 to 4 are separate flags.
        /// </summary>
        private const uint REMEMBER = 1 << 2;

        private const uint DISABLED = 1 << 3;

        private const uint DISABLE_REMEMBERING = 1 << 4;

        public enum icoSecuritySetting
        {
            Prompt,

            Read,

            Read_Write,

            None
        }

        private icoSecuritySetting _securitySetting;

        private bool _enabled;

        private bool _remember;

        private bool _allowPersist;

        /// <summary>
        ///     The security settings.
        /// </summary>
        public icoSecuritySetting securitySetting { get => _securitySetting; set => _securitySetting = value; }

        /// <summary>
        ///     Pass through to enable CDM
        /// </summary>
        public bool Enabled { get => _enabled; set => _enabled = value; }

        /// <summary>
        ///     Do we want to remember any users response.
        /// </summary>
        public bool Remember { get => _remember; set => _remember = value; }

        /// <summary>
        ///     Are we allowed to make the selections persistent?
        /// </summary>
        public bool AllowPerisit { get => _allowPersist; set => _allowPersist = value; }

        /// <summary>
        ///     Constructor
        /// </summary>
        public AccessSettings()
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            // Defaults to disabled, not remembering, no access and no persistence.
            Enabled = false;
            Remember = false;
            securitySetting = icoSecuritySetting.None;
            AllowPerisit = false;
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public AccessSettings(int value)
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            TraceScope.TraceInformation("Value: {0}", value);
            SetAbsoluteValue(value);
        }

        /// <summary>
        ///     Gets the absolute value of the settings.
        /// </summary>
        /// <returns>The absolute value of the settings.</returns>
        public int GetAbsoluteValue()
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            // Only the Remember bit and the two setting bits are encoded; Enabled and AllowPerisit
            // are not written back.
            uint ret = 0;

            if (Remember)
            {
                ret |= REMEMBER;
            }

            // The enum order Prompt, Read, Read_Write, None gives 0 to 3, matching the low two
            // bits. Example: Read with Remember gives 1 | 4 = 5.
            ret |= (uint)securitySetting;

            return (int)ret;
        }

        /// <summary>
        ///     Sets the absolute value of the settings.
        /// </summary>
        /// <param name="value">The absolute value to set this as.</param>
        public void SetAbsoluteValue(int value)
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            TraceScope.TraceInformation("Value: {0}", value);
            Remember = (value & REMEMBER) != 0;
            // The DISABLED and DISABLE_REMEMBERING bits are inverted, so a clear bit means enabled
            // or persist allowed. Example: 9 gives Read with Enabled false.
            Enabled = (value & DISABLED) == 0;
            AllowPerisit = (value & DISABLE_REMEMBERING) == 0;
            // Masking with 0x03 always yields 0 to 3, so one case always matches.
            switch (value & 0x03)
            {
                case 0:
                    securitySetting = icoSecuritySetting.Prompt;
                    break;
                case 1:
                    securitySetting = icoSecuritySetting.Read;
                    break;
                case 2:
                    securitySetting = icoSecuritySetting.Read_Write;
                    break;
                case 3:
                    securitySetting = icoSecuritySetting.None;
                    break;
            }
        }

        /// <summary>
        ///     Set whether or not CDM is enabled for the current session.
        /// </summary>
        /// <param name="value">true means enabled for this session, false means disabled for this session.</param>
        public void SetEnabled(bool value)
        {
            Enabled = value;
        }
    }
}
