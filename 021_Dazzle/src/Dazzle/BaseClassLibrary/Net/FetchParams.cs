using System.Collections.Generic;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// One HTTP request made for the page (or native code) by HTTPFetch. ReferenceUri names the
    /// store whose client (cookies) the request uses.
    /// </summary>
    public class FetchParams
    {
        public string Id { get; set; }
        public string Method { get; set; }
        public string Url { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public string Body { get; set; }
        public string ReferenceUri { get; set; }
    }
}
