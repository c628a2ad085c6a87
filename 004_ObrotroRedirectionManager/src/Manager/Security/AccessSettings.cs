/*
 * Converts between one packed integer and the four access-setting properties. The two low bits
 * hold the icoSecuritySetting value, and the masks below hold the Remember, Disabled and
 * Disable-remembering flags. SetAbsoluteValue reads all of these fields, while GetAbsoluteValue
 * writes back only Remember and the security level.
 */
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Common;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager.Manager.Security
{
    public class AccessSettings : IAccessSettings
    {
        /// <summary>
        /// The masks occupy bits above the two-bit security field, so they never overlap it.
        /// </summary>
        private const uint REMEMBER = 4;                 // 100b - "Remember" box checked
        private const uint DISABLED = 8;                 // 1000b - Disabled setting
        private const uint DISABLE_REMEMBERING = 16;     // 10000b - Remember setting is greyed out
        /// <summary>
        /// The numeric values match the two low bits of the packed value, so a cast is enough when
        /// packing.
        /// </summary>
        public enum icoSecuritySetting
        {
            Prompt = 0,     // 00, Let user decides whether to allow file access everytime
            Read = 1,       // 01, Users can view files but not save nor create new files
            Read_Write = 2, // 10, Users can view and save existing files, but not create new file
            None = 3,       // 11, Users cannot see any required files
        }

        private icoSecuritySetting _securitySetting;
        private bool _enabled;
        private bool _remember;
        private bool _allowPersist;

        public icoSecuritySetting securitySetting
        {
            get
            {
                return _securitySetting;
            }
            set
            {
                _securitySetting = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public bool Remember
        {
            get
            {
                return _remember;
            }
            set
            {
                _remember = value;
            }
        }

        public bool AllowPerisit
        {
            get
            {
                return _allowPersist;
            }
            set
            {
                _allowPersist = value;
            }
        }

        /// <summary>
        /// Defaults are the most closed state: not enabled, no remembering, security None.
        /// </summary>
        public AccessSettings()
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
            Enabled = false;
            Remember = false;
            securitySetting = icoSecuritySetting.None;
            AllowPerisit = false;
        }
        public AccessSettings(int value)
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
            Tracer.TraceInformation("Value: {0}", value);
            // All fields come from the packed value; nothing else is defaulted here.
            SetAbsoluteValue((int)value);
        }

        /// <summary>
        /// Example: Remember true and Read_Write gives 4 | 2 = 6; Enabled and AllowPerisit do not
        /// affect the result.
        /// </summary>
        public int GetAbsoluteValue()
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
            uint settingValue = 0;

            if (Remember)
                settingValue |= REMEMBER;

            settingValue = settingValue | ((uint)securitySetting);

            return (int)settingValue;
        }

        /// <summary>
        /// Example: 29 = 16 + 8 + 4 + 1 gives Remember true, Enabled false, AllowPerisit false and
        /// Read.
        /// </summary>
        public void SetAbsoluteValue(int value)
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
            Tracer.TraceInformation("Value: {0}", value);
            Remember = (value & REMEMBER) != 0;
            // The stored bit means disabled, so Enabled is true only when the bit is clear.
            Enabled = (value & DISABLED) == 0;
            // Likewise inverted: AllowPerisit is true when the greyed-out bit is absent.
            AllowPerisit = (value & DISABLE_REMEMBERING) == 0;
            // Masking with 3 leaves only 0 to 3, so one of the four cases always matches.
            switch (value & 3)
            {
                case 0: securitySetting = icoSecuritySetting.Prompt; break;
                case 1: securitySetting = icoSecuritySetting.Read; break;
                case 2: securitySetting = icoSecuritySetting.Read_Write; break;
                case 3: securitySetting = icoSecuritySetting.None; break;
            }
        }
        public void SetEnabled(bool value)
        {
            Enabled = value;
        }
    }
}
