/*
 * The two request methods; SendAndReceive writes a body only for POST.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public enum HttpMethod
    {
        GET,
        POST,
    }
}
