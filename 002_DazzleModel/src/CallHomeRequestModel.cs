using Dazzle.BaseClassLibrary;

namespace Dazzle.Model
{
    /// <summary>
    /// Model to capture state of HTTP request CallHome
    /// </summary>
    public class CallHomeRequestModel
    {
        /// <summary>
        /// Connection lease Types
        /// </summary>
        public ConnectionLeaseTypes[] connectionLeaseTypes { get; set; }
        /// <summary>
        /// Device id
        /// </summary>
        public string endpointDeviceId { get; set; }
        /// <summary>
        /// Device public key
        /// </summary>
        public JsonWebKey endpointDevicePublicKey { get; set; }
        /// <summary>
        /// Device client type
        /// </summary>
        public string endpointDeviceClientType { get; set; }
        /// <summary>
        /// Device client name
        /// </summary>
        public string endpointDeviceClientName { get; set; }
        /// <summary>
        /// Device Address
        /// </summary>
        public string endpointDeviceAddress { get; set; }
        /// <summary>
        /// Device OS type
        /// </summary>
        public string endpointDeviceOSType { get; set; }
        /// <summary>
        /// Device OS version
        /// </summary>
        public string endpointDeviceOSVersion { get; set; }
        /// <summary>
        /// Endpoint client version
        /// </summary>
        public string endpointClientVersion { get; set; }
        /// <summary>
        /// Endpoint client type
        /// </summary>
        public string endpointClientType { get; set; }
        /// <summary>
        /// True if endpoint device is capable of app protection
        /// </summary>
        public bool endpointDeviceAppProtectionCapable { get; set; }
        /// <summary>
        /// Dazzle Model constructor
        /// </summary>
        public CallHomeRequestModel() { }

    }

    /// <summary>
    /// Model to capture Connection lease types sent in CallHome request
    /// </summary>
    public class ConnectionLeaseTypes
    {
        /// <summary>
        /// Lease type
        /// </summary>
        public string leaseType { get; set; }
        /// <summary>
        /// Lease version
        /// </summary>
        public string leaseVersion { get; set; }
    }
}
