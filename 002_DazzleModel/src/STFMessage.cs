namespace Dazzle.Model
{
    /// <summary>
    /// Message object to be sent to SendToFriend plugin
    /// </summary>
    public class STFMessage
    {
        /// <summary>
        /// Secondary ShareFile token.
        /// </summary>
        public string SecondaryToken;

        /// <summary>
        /// Primary ShareFile Auth token for resource(file,folder) access.
        /// </summary>
        public string ShareFileData;

        /// <summary>
        /// ShareFile username
        /// </summary>
        public string UserName;

        /// <summary>
        /// Display name of authenticated Sharefile Customer.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// Sharefile server url.
        /// </summary>
        public string Address;

        /// <summary>
        /// ShareFile Server error description.
        /// </summary>
        public string ErrMsg = null;

        /// <summary>
        /// ShareFile Server error code.
        /// </summary>
        public int ErrCode =0;
    }
}
