using System;

namespace AccountConfig
{
    // Arguments of the events the account flows raise for the program (which owns the stores).

    /// <summary>The settings endpoints found for a store being added.</summary>
    public class AddEndpointsEventArgs : EventArgs
    {
        public string PublicGACSEndpoint;
        public string PrivateGACSEndpoint;
        public string FtuUrl;
        public string DiscoveryUrl;
        public string AccountId;
        public string GACSStoreAllowType;
    }

    /// <summary>A store that the configuration service disables or enables.</summary>
    public class ToggleStoreByGACSArgs : EventArgs
    {
        public string ServiceRecordID;
        public string GACSStoreAllowType;
    }

    /// <summary>A store found by address discovery, added as a placeholder until it is signed in.</summary>
    public class CreateDummyProviderArgs : EventArgs
    {
        public string storeUrl;
        public string sourceAddress;
        public bool isEmail;
        public string publicGACSEndpoint;
        public string privateGACSEndpoint;
        public string configuredByAdmin;
        public string gacsStoreAllowType;
    }

    /// <summary>The store to switch to: by service record id or by store URL.</summary>
    public class SwitchStoreArgs : EventArgs
    {
        public string switchUsingStoreId;
        public string switchUsingConfigUrl;
    }
}
