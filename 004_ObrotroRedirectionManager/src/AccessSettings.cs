/*
 * Stores one access choice (prompt, read, read/write or none) plus enabled, remember and persist
 * flags, and converts it to and from a packed integer. The two low bits hold the
 * icoSecuritySetting code, and bits 0x4, 0x8 and 0x10 hold the flags. A set 0x8 or 0x10 bit turns
 * its flag off. SetAbsoluteValue decodes every field, but GetAbsoluteValue packs only Remember and
 * the security setting.
 */
using System;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{


    public class AccessSettings
    {

        /// <summary>
        /// These flag bits lie above the two low bits that hold the security setting, so the two
        /// never overlap.
        /// </summary>
        const uint REMEMBER = 0x00000004;
        const uint DISABLED = 0x00000008;
        const uint DISABLE_REMEMBERING = 0x00000010;

        /// <summary>
        /// Each enum number equals the two-bit code that SetAbsoluteValue decodes and
        /// GetAbsoluteValue ORs in, so renumbering the enum changes the packed format.
        /// </summary>
        public enum icoSecuritySetting
        {
            Prompt = 0,
            Read = 1,
            Read_Write = 2,
            None = 3
        }

        icoSecuritySetting _securitySetting;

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

        bool _enabled;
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

        bool _remember;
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

        bool _allowPersist;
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
        /// The defaults are disabled, not remembered, None and no persisting. By contrast, new
        /// AccessSettings(0) decodes to Enabled true, AllowPerisit true and Prompt.
        /// </summary>
        public AccessSettings()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) //Report Entry Exit
            {
                Enabled = false;
                Remember = false;
                securitySetting = icoSecuritySetting.None;
                AllowPerisit = false;
            }
        }

        public AccessSettings(int value)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) //Report Entry Exit
            {
                Obrotro.Diagnostics.Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("Value: {0}", value);
                SetAbsoluteValue(value);

            }
        }

        /// <summary>
        /// Example: Remember true with Read_Write gives 0x4 | 2 = 6.
        /// </summary>
        public int GetAbsoluteValue()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) //Report Entry Exit
            {
                UInt32 result = 0;

                if (Remember)
                    result |= REMEMBER;

                result |= (UInt32)securitySetting;

                return (int)result;
            }
        }

        public void SetAbsoluteValue(int value)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit()) //Report Entry Exit
            {
                Obrotro.Diagnostics.Tracing.TraceModule<MyTraceModuleInstaller>.TraceInformation("Value: {0}", value);
                int value32 = value;

                Remember = ((value32 & REMEMBER) != 0);
                // These two bits have inverted sense. For value 0x0D, Remember is true (0x4 set),
                // Enabled is false (0x8 set) and AllowPerisit is true (0x10 clear). Since 13 & 3 =
                // 1, the setting is Read.
                Enabled = ((value32 & DISABLED) == 0);
                AllowPerisit = ((value32 & DISABLE_REMEMBERING) == 0);

                // Masking with 0x3 leaves only 0 to 3, even for negative input. One of the four
                // cases therefore always runs, and securitySetting is always assigned.
                switch (value32 & 0x3)
                {
                    case 0:
                        {
                            securitySetting = icoSecuritySetting.Prompt;
                            break;
                        }
                    case 1:
                        {
                            securitySetting = icoSecuritySetting.Read;
                            break;
                        }
                    case 2:
                        {
                            securitySetting = icoSecuritySetting.Read_Write;
                            break;
                        }
                    case 3:
                        {
                            securitySetting = icoSecuritySetting.None;
                            break;
                        }
                }
            }
        }

        public void SetEnabled(bool value)
        {
            Enabled = value;
        }
    }
}
