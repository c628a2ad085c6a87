using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Sends a request to a store service and returns its answer, whatever the status.
    /// </summary>
    public interface IDeliveryWebService
    {
        DSWebResponse SendAndReceive(DSWebRequest request);
    }
}
