/*
 * Why an HTTP request failed; sent to the native API as its uint value.
 */
namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public enum HttpFailureReason : uint
    {
        Unknown = 0,
        ConnectionFailed = 1,
        Timeout = 2,
        CertificateError = 3,
    }
}
