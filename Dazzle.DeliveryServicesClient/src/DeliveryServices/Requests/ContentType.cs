namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// The kind of body a request sends.
    /// </summary>
    public enum ContentType
    {
        None,
        Json,
        FormUrlEncoded,
    }
}
