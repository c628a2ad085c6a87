/*
 * Packs and unpacks an integer of access flags for a redirected resource: the two low bits select
 * an icoSecuritySetting, and three higher bits carry the remember, disabled and
 * disable-remembering flags. SetAbsoluteValue, which the int constructor also runs, decodes every
 * field. GetAbsoluteValue encodes only the security setting and the remember bit.
 */
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    public class AccessSettings
    {

        /// <summary>
        /// Values 0 to 3 equal the two low bits of the packed integer, so GetAbsoluteValue can cast
        /// the setting straight into those bits without a lookup.
        /// </summary>
        public enum icoSecuritySetting : int
        {
            Prompt = 0x0,
            Read = 0x1,
            Read_Write = 0x2,
            None = 0x3
        }


        private const uint REMEMBER = 0x00000004;
        /// <summary>
        /// DISABLED and DISABLE_REMEMBERING are negative flags: a set bit makes Enabled or
        /// AllowPerisit false, and a clear bit makes it true.
        /// </summary>
        private const uint DISABLED = 0x00000008;
        private const uint DISABLE_REMEMBERING = 0x00000010;

        private icoSecuritySetting _securitySetting;
        public icoSecuritySetting securitySetting
        {
            get { return _securitySetting; }
            set { _securitySetting = value; }
        }

        private bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        private bool _remember;
        public bool Remember
        {
            get { return _remember; }
            set { _remember = value; }
        }

        private bool _allowPersist;
        public bool AllowPerisit
        {
            get { return _allowPersist; }
            set { _allowPersist = value; }
        }


        public AccessSettings()
        {
            using (Tracing.CreateTraceEntryExit())
            {
                Enabled = false;
                Remember = false;
                securitySetting = icoSecuritySetting.None;
                AllowPerisit = false;
            }
        }

        public AccessSettings(int value)
        {
            using (Tracing.CreateTraceEntryExit())
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("Value: {0}", value);

                SetAbsoluteValue(value);
            }
        }

        /// <summary>
        /// Example: Remember true with Read_Write gives 0x4 | 0x2 = 6. Enabled and AllowPerisit are
        /// not written, so decoding this result with SetAbsoluteValue sets both to true.
        /// </summary>
        public int GetAbsoluteValue()
        {
            using (Tracing.CreateTraceEntryExit())
            {
                uint retval = 0x00000000;

                if (Remember)
                    retval |= REMEMBER;

                retval |= (uint)securitySetting;

                return (int)retval;
            }
        }

        public void SetAbsoluteValue(int value)
        {
            using (Tracing.CreateTraceEntryExit())
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("Value: {0}", value);

                Remember = ((value & REMEMBER) != 0x0);
                Enabled = ((value & DISABLED) == 0x0);
                AllowPerisit = ((value & DISABLE_REMEMBERING) == 0x0);

                // Masking with 0x3 keeps the result between 0 and 3 even for a negative value, so
                // one of the four numbered cases always matches. Example: 0x1D sets Remember,
                // clears Enabled and AllowPerisit, and selects Read.
                switch (value & 0x3)
                {
                    default:
                        break;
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
        }

        public void SetEnabled(bool value)
        {
            Enabled = value;
        }
    }
}
