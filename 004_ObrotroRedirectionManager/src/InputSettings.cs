/*
 * Keeps one relative-mouse settings value and exposes its members as five boolean properties, each
 * reading or writing one member of that stored value. Get hands the stored value back and Set
 * replaces it whole. Properties read after Set therefore reflect the data that Set last supplied.
 */
namespace Obrotro.RedirectionManager
{
    public class InputSettings
    {
        private RelativeMouseSettings _setting;
        public bool HostSupported
        {
            get { return _setting.RelativeMouseSupportedByHost; }
            set { _setting.RelativeMouseSupportedByHost = value; }
        }
        public bool FeatureSupported
        {
            get { return _setting.RelativeMouseSuppportedByFeature; }
            set { _setting.RelativeMouseSuppportedByFeature = value; }
        }
        public bool EnableRelativeMouse
        {
            get { return _setting.RelativeMouseEnabledByUser; }
            set { _setting.RelativeMouseEnabledByUser = value; }
        }
        public bool ConstrainToWindow
        {
            get { return _setting.ConstrainToWindow; }
            set { _setting.ConstrainToWindow = value; }
        }
        public bool ScaleMouseInput
        {
            get { return _setting.ScaleMouseInput; }
            set { _setting.ScaleMouseInput = value; }
        }

        /// <summary>
        /// Starts with every flag off, so nothing reports host or feature support or user enabling
        /// until a setter or Set changes it.
        /// </summary>
        public InputSettings()
        {
            _setting.RelativeMouseSupportedByHost = false;
            _setting.RelativeMouseSuppportedByFeature = false;
            _setting.RelativeMouseEnabledByUser = false;
            _setting.ConstrainToWindow = false;
            _setting.ScaleMouseInput = false;
        }
        public
        RelativeMouseSettings Get()
        {
            return _setting;
        }

        /// <summary>
        /// Overwrites all five flags at once with the members of data.
        /// </summary>
        public
        void Set(RelativeMouseSettings data)
        {
            _setting = data;
        }
    }
}
