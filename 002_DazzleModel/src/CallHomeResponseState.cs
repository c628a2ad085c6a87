using System;

namespace Dazzle.Model
{
    /// <summary>
    /// Model to capture CallHome Http response state
    /// </summary>
    public class CallHomeResponseState
    {
        /// <summary>
        /// Response bytes
        /// </summary>
        public byte[] ResponseBytes { get; set; }
        /// <summary>
        /// Response Status
        /// </summary>
        public string ResponseStatus { get; set; }

        /// <summary>
        /// API to check whether the HTTP response is successful or not
        /// </summary>
        /// <returns>Returns true, if the response status is Success or NoContent, otherwise false.</returns>
        public bool IsSuccessfulResponse()
        {
            // ResponseStatus must be set before calling, since a null status throws instead of
            // returning false. "NoContent" is accepted as well because a 204 reply still counts as
            // success.
            return ResponseStatus.Equals("Success", StringComparison.OrdinalIgnoreCase) ||
                ResponseStatus.Equals(nameof(System.Net.HttpStatusCode.NoContent), StringComparison.OrdinalIgnoreCase);
        }
    }
}
