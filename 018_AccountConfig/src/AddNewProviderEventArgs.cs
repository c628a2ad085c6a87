/*
 * Event data passed as public, settable fields: an identifier, two string-keyed string
 * dictionaries, a raw response string and a callback response.
 */
using System;
using System.Collections.Generic;

namespace AccountConfig
{
    public class AddNewProviderEventArgs : EventArgs
    {
        public string Id;
        public IDictionary<string, string> DiscoveryEndpointsJson;
        public IDictionary<string, string> RoamingAccountsEndpointsJson;
        public string RawRoamingAccountsResponse;
        public AccountConfigCallbackResponse CallbackResponse;
    }
}
