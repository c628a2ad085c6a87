using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Part of the browser's start data; nothing here reads its fields, so it keeps the JSON it
    /// was given as is.
    /// </summary>
    public class AccessControlServiceConfig
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}
