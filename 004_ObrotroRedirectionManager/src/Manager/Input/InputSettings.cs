namespace Obrotro.RedirectionManager.Manager.Input
{
    using Obrotro.Diagnostics.Tracing;
    using Obrotro.RedirectionManager.COM;

    /// <summary>
    /// C# realization of unmanaged InputSettings
    /// </summary>
    public class InputSettings : IInputSettings
    {
        /// <summary>
        /// holds input setting data
        /// </summary>
        private RelativeMouseSettings _setting;

        /// <summary>
        /// Initializes a new instance of the InputSettings class
        /// </summary>
        public InputSettings()
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                // Every flag starts false, so values that were never received read as off or
                // unsupported.
                _setting.RelativeMouseSupportedByHost = false;
                _setting.RelativeMouseSuppportedByFeature = false;
                _setting.RelativeMouseEnabledByUser = false;
                _setting.ConstrainToWindow = false;
                _setting.ScaleMouseInput = false;
            }
        }
        #region IInputSettings Members
        /// <summary>
        /// HostSupported
        /// </summary>
        /// <value>The host supported.</value>
        public bool HostSupported
        {
            get { return _setting.RelativeMouseSupportedByHost; }
            set { _setting.RelativeMouseSupportedByHost = value; }
        }
        /// <summary>
        /// FeatureSupported
        /// </summary>
        public bool FeatureSupported
        {
            get { return _setting.RelativeMouseSuppportedByFeature; }
            set { _setting.RelativeMouseSuppportedByFeature = value; }
        }
        /// <summary>
        /// EnableRelativeMouse
        /// </summary>
        public bool EnableRelativeMouse
        {
            get { return _setting.RelativeMouseEnabledByUser; }
            set { _setting.RelativeMouseEnabledByUser = value; }
        }

        /// <summary>
        /// ConstrainToWindow 
        /// </summary>
        public bool ConstrainToWindow
        {
            get { return _setting.ConstrainToWindow; }
            set { _setting.ConstrainToWindow = value; }
        }

        /// <summary>
        /// ScaleMouseInput  
        /// </summary>
        public bool ScaleMouseInput
        {
            get { return _setting.ScaleMouseInput; }
            set { _setting.ScaleMouseInput = value; }
        }
        /// <summary>
        /// Get
        /// </summary>
        /// <returns>RelativeMouseSettings</returns>
        public RelativeMouseSettings Get()
        {
            // Returns a copy of the struct, so edits to the result do not change this object.
            return _setting;
        }
        /// <summary>
        /// Set
        /// </summary>
        /// <param name="data"></param>
        public void Set(RelativeMouseSettings data)
        {
            // Replaces all five flags at once.
            _setting = data;
        }
        #endregion
    }
}
