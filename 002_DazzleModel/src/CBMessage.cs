namespace Dazzle.Model
{
    /// <summary>
    /// Message object to be sent to Obrotro Browser.
    /// </summary>
    public class CBMessage
    {
        

        /// <summary>
        /// Store NGS cookie will be used to launch resource.
        /// </summary>
        public string NgsCookie;

        
        
        /// <summary>
        /// Obrotro Server(NSIC) error description.
        /// </summary>
        public string ErrMsg = null;

        
        /// <summary>
        /// Obrotro Server(NSIC) error code.
        /// </summary>
        public int ErrCode =0;
    }
}
