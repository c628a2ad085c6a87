namespace UtilityDotNet
{
    /// <summary>
    /// One store as kept under Software\Obrotro\Dazzle\Sites\&lt;StoreId&gt;. CWAHelper fills every
    /// writable property from the registry value of the same name, so the property names are the
    /// value names.
    /// </summary>
    public class StoreInfo
    {
        public string serviceRecordId { get; set; }

        public string configUrl { get; set; }

        /// <summary>
        /// The name of the store's key under Sites.
        /// </summary>
        public string StoreId { get; set; }

        /// <summary>
        /// The first-time-use address kept for the store's service record.
        /// </summary>
        public string FtuUrl { get; set; }

        // Values the account module (018) reads: sign-in domain, configuration (GACS) endpoints
        // and flags, and the session recording endpoints.
        public string authDomain { get; set; }

        public string cloudAccount { get; set; }

        public string customerId { get; set; }

        public string PublicGACSEndpoint { get; set; }

        public string PrivateGACSEndpoint { get; set; }

        public string requiresClientAuthentication { get; set; }

        public string SessionRecordingPolicy { get; set; }

        public string SessionRecordingCloudEndpointsService { get; set; }
    }
}
