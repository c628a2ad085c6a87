namespace Dazzle.Model
{
    /// <summary>
    /// CLSyncTask parameters
    /// </summary>
    public class CLSyncTaskContext
    {
        /// <summary>
        /// Authenticated customerId.
        /// </summary>
        public string customerId { get; set; }

        /// <summary>
        /// Authenticated deviceId.
        /// </summary>
        public string deviceId { get; set; }

        /// <summary>
        /// Endpoints needed for performing the file sync.
        /// </summary>
        public LeaseSyncEndpoints endpoints { get; set; }

        /// <summary>
        /// DS Auth token. This could be null in case the customer didn't receive a token but has a dual side auth credential.
        /// </summary>
        public string dsAuthToken { get; set; }

        /// <summary>
        /// Store GUID for which the sync is being done.
        /// </summary>
        public string storeGuid { get; set; }

        /// <summary>
        /// UserId associated with the authenticated device.
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// Sync frequency(mins) between two CLSyncWorker threads.
        /// </summary>
        public long syncFrequency { get; set; }

        /// <summary>
        /// Initial delay (in mins) between both HTTP and CL sync.
        /// </summary>
        public long initialSyncDelay { get; set; }

        /// <summary>
        /// Flag to determine is LLT feature is enabled.
        /// </summary>
        public bool longLivedTokenSupport { get; set; }

        /// <summary>
        /// Flag to determine if GetFiles is supported.
        /// </summary>
        public bool getFilesEnabled { get; set; }

        /// <summary>
        /// Method to determine if all the required params are set.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // A context without endpoints is invalid. dsAuthToken is deliberately not checked,
            // since it may be null.
            return !string.IsNullOrWhiteSpace(customerId) &&
                !string.IsNullOrWhiteSpace(deviceId) &&
                endpoints != null &&
                endpoints.IsValid() &&
                !string.IsNullOrWhiteSpace(storeGuid) &&
                !string.IsNullOrWhiteSpace(userId);
        }
    }
}
