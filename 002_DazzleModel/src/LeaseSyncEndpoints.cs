namespace Dazzle.Model
{
    /// <summary>
    /// Model capturing the DS endpoints for metadata/file endpoints needed for sync.
    /// </summary>
    public class LeaseSyncEndpoints
    {
        public string getRootMetadata { get; set; }
        public string getChildrenMetadata { get; set; }
        public string getFile { get; set; }

        /// <summary>
        /// Following CL endpoint will be used to fetch files.
        /// </summary>
        public string getFiles { get; set; }

        /// <summary>
        /// To determine if the endpoints are valid. If GetFiles is enabled, then getFiles endpoint is also used for validation.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // The rule depends on the global Config.IsGetFilesEnabled, not on the context's
            // getFilesEnabled flag.
            if (Config.IsGetFilesEnabled)
            {
                return !string.IsNullOrWhiteSpace(getRootMetadata) &&
                !string.IsNullOrWhiteSpace(getChildrenMetadata) &&
                !string.IsNullOrWhiteSpace(getFile) &&
                !string.IsNullOrEmpty(getFiles); // Intentional use of IsNullOrEmpty to skip the trim&escape whitespace behaviour.
            }
            else
            {
                return !string.IsNullOrWhiteSpace(getRootMetadata) &&
                !string.IsNullOrWhiteSpace(getChildrenMetadata) &&
                !string.IsNullOrWhiteSpace(getFile);
            }
        }
    }
}
