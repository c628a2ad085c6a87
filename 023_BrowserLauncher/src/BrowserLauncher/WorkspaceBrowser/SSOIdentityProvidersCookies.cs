using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// The identity providers' cookies, by domain, that the program hands to the browser.
    /// </summary>
    public class SSOIdentityProvidersCookies
    {
        [JsonProperty(PropertyName = "cookies")]
        public Dictionary<string, List<SerializableCookie>> Cookies { get; set; }

        public SSOIdentityProvidersCookies(Dictionary<string, List<SerializableCookie>> cookies)
        {
            Cookies = cookies;
        }
    }
}
