using System.Collections.Generic;

namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// A settings request that the updater service asks the program to make with the user's
    /// credentials: the URL, its method and headers, and whether a sign-in prompt may be shown.
    /// </summary>
    public class GacsIpcMessage
    {
        public string Url { get; set; }
        public string Method { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public bool AllowCredUi { get; set; }
        public string StoreUrl { get; set; }
        public int StatusCode { get; set; }
        public byte[] Body { get; set; }
    }
}
