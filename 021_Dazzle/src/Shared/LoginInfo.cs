namespace Shared
{
    /// <summary>
    /// The sign-in details of one store that the settings fetch uses.
    /// </summary>
    public class LoginInfo
    {
        public string configUrl { get; set; }
        public string authDomain { get; set; }
        public string privateGacsEndPoint { get; set; }
        public string userSid { get; set; }
        public string serviceRecordId { get; set; }
    }
}
