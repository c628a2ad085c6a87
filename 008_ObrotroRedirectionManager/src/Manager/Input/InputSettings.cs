/*
 * Wraps a RelativeMouseSettings value behind five boolean properties, each reading or writing one
 * member under a shorter name. Get and Set read or replace the whole value at once.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager.COM;

namespace Obrotro.RedirectionManager.Manager.Input
{
    public class InputSettings : COM.IInputSettings
    {
         private COM.RelativeMouseSettings _setting;

         /// <summary>
         /// HostSupported and FeatureSupported are filled from the engine's replies, and
         /// InputManager.StoreSettings does not send them.
         /// </summary>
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
         /// InputSettings constructor
         /// </summary>
         public InputSettings()
         {
             // Every flag starts false, so a settings object that no reply has filled reports
             // relative mouse as unsupported and off.
             using (MyTraceModule.TraceEntryExit())
             {
                 _setting.RelativeMouseSupportedByHost = false;
                 _setting.RelativeMouseSuppportedByFeature = false;
                 _setting.RelativeMouseEnabledByUser = false;
                 _setting.ConstrainToWindow = false;
                 _setting.ScaleMouseInput = false;
             }
         }

        /// <summary>
        /// Returns a settings object containing relative mouse information.
        /// </summary>
        public RelativeMouseSettings Get()
        {
            return _setting;
        }

        /// <summary>
        /// Replaces all five flags at once, including the two support flags that are otherwise set
        /// from engine replies.
        /// </summary>
        public void Set(RelativeMouseSettings data)
        {
            _setting = data;
        }
    }
}
