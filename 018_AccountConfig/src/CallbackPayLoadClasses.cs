/*
 * Single-field result shapes for account requests: account lists, yes/no answers, a chosen or
 * discovered store URL, and a validity flag.
 */
using Dazzle.Model;

namespace AccountConfig
{
    using System.Collections.Generic;

    public class GetAccountsCallbackPayload
    {
        /// <summary>
        /// Uses AccountDetails, whereas LegacyStoreCallbackPayload lists the simpler Account
        /// records.
        /// </summary>
        public List<AccountDetails> accounts;
    }

    public class LegacyStoreCallbackPayload
    {
        public List<Account> accounts;
    }

    public class ShouldAddAccountProceedCallbackPayload
    {
        public bool status;
    }

    public class IsSwitchViewAllowedOnAuthUICallbackPayload
    {
        public bool status;
    }

    public class ValidateConfigSettingsCallbackPayload
    {
        public string selectedStoreUrl;
    }

    public class GetEmailDiscoveredUrlUsingDNSandDHCPCallbackPayload
    {
        public string discoveredUrl;
    }

    public class ValidateCertificateAndPayloadCallback
    {
        public bool isValid;
    }
}
