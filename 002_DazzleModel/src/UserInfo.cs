namespace Dazzle.Model
{
    /// <summary>
    /// Persistent information about users.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// The user's email address.
        /// </summary>
        
        public string EmailAddress;

        /// <summary>
        /// A user's display or full name.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// A user's directory service URI.
        /// 
        /// This is all under windows.
        /// </summary>
        public string UserOid;

        /// <summary>
        /// A user's directory service ID.
        /// 
        /// This is all under windows.
        /// </summary>
        public string UserGuid;

        /// <summary>
        /// A user's directory service UPN.
        /// 
        /// This is all under windows.
        /// </summary>
        public string UserUPN;

        /// <summary>
        /// A user's directory service SID.
        /// </summary>
        public string UserSID;
    }
}
