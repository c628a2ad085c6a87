using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// A message the program sends to the Enterprise Browser, numbered by BrowserMessageId. A reply
    /// to a browser request carries the request's id as correlationId.
    /// </summary>
    public class BrowserMessage
    {
        [JsonProperty(PropertyName = "id")]
        public BrowserMessageId Id { get; set; }

        [JsonProperty(PropertyName = "correlationId", NullValueHandling = NullValueHandling.Ignore)]
        public string CorrelationId { get; set; }

        public BrowserMessage(BrowserMessageId id)
        {
            Id = id;
        }
    }
}
