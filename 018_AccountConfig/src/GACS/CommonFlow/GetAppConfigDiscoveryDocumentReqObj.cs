namespace AccountConfig.GACS.CommonFlow
{
    /// <summary>
    /// Request parameters for getting the app config discovery document.
    /// </summary>
    public class GetAppConfigDiscoveryDocumentReqObj
    {
        /// <summary>
        /// Address to look up the discovery document for.
        /// </summary>
        public string address;

        /// <summary>
        /// Correlates the request with its completion callback.
        /// </summary>
        public string transactionId;
    }
}
