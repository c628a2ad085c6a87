/*
 * Defines the data passed between account-configuration requests and their handlers: event
 * argument types for each provider flow, account records, and a request context for waiting on
 * replies. AccountInfo parses a semicolon-separated account string into Account objects and offers
 * a selection that is consumed once it is read. AccountDetails.GetCtxAccountIds reads the current
 * user's registry to map each store key to the account key it sits under.
 * AccountConfigRequestContext lets a caller either block on an event or await a task until a
 * handler sets Response and calls GotResponse.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Microsoft.Win32;
using Dazzle.Model;
using Dazzle.Logger;
using System.Threading;

namespace AccountConfig
{
    public class GetAccountsEventArgs : EventArgs
    {
        public string Id;
        public AccountConfigCallbackResponse AccountsString;
        public Action<string, string> Callback;
    }

    public class AddAccountWithoutUIErrorEventArgs : EventArgs
    {
        public string StoreUrl;
    }

    /// <summary>
    /// Carries what a cloud provider flow needs in one object: endpoint maps, the raw
    /// roaming-accounts response alongside its dictionary form, identity client settings, admin and
    /// store policy strings, and Callback for the reply.
    /// </summary>
    public class AddNewCloudProviderEventArgs : EventArgs
    {
        public string Id;
        public IDictionary<string, string> DiscoveryEndpointsJson;
        public IDictionary<string, string> RoamingAccountsEndpointsJson;
        public string RawRoamingAccountsResponse;
        public JToken IdpClientConfig;
        public string Digest;
        public string FTUUrl;
        public Action<string, string> Callback;
        public GacsSettingsEndPoints GACSSettingsEndpointsJson;
        public string ConfiguredByAdmin;
        public string GACSStoreAllowType;
        public bool AllowCredUi;
    }

    public class AddNewCustomPortalProviderEventArgs : EventArgs
    {
        public string Id;
        public string Url;
        public AccountConfigCallbackResponse CallbackResponse;
        public GacsSettingsEndPoints gacsSettingsEndPoints;
        public string FTUUrl;
        public string configuredByAdmin;
        public bool isSelected;
        public string GACSStoreAllowType;
        public string storeID;
    }

    public class AddNewOnPremProviderEventArgs : EventArgs
    {
        public string Id;
        public IDictionary<string, string> DiscoveryEndpointsJson;
        public RoamingAccountsEndpoints RoamingAccountsEndpointsJson;
        public string RawRoamingAccountsResponse;
        public string StoreType;
        public string FtuUrl;
        public Action<string, string> Callback;
        public bool AllowCredUi;
        public GacsSettingsEndPoints GACSSettingsEndpoints;
        public string GACSStoreAllowType;
    }

    public class GetRefreshDiscoveryDocEventArgs : EventArgs
    {
        public string Id;
        public string DiscoveryUrl;
        public bool AllowCredUi;
        public IAccountConfigRequestContext ReqContext;
    }

    public class AccountDetails : IAccountDetails
    {
        public string storeName { get; set; }
        public string storeID { get; set; }
        public string storeURL { get; set; }
        public string ctxAccountId { get; set; }
        public bool enabled { get; set; }
        public bool allAccounts { get; set; }
        public bool isCurrentStore { get; set; }

        /// <summary>
        /// Builds a map from store key name to the account key it sits under, using the two-level
        /// subkey tree below a current-user registry key. For example, account subkey A1 holding
        /// store subkeys S1 and S2 gives {S1: A1, S2: A1}. If S1 also sits under A2, whichever
        /// account is enumerated later wins. A missing key yields an empty map. An exception is
        /// traced, and the method returns whatever entries were collected before it.
        /// </summary>
        public static IDictionary<string, string> GetCtxAccountIds()
        {
            var ctxAccountIds = new Dictionary<string, string>();
            try
            {
                using (RegistryKey accountsKey = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Receiver\CtxAccount"))
                {
                    if (accountsKey != null)
                    {
                        foreach (string accKey in accountsKey.GetSubKeyNames())
                        {
                            using (RegistryKey storesKey = accountsKey.OpenSubKey(accKey))
                            {
                                if (storesKey != null)
                                {
                                    foreach (string storeKey in storesKey.GetSubKeyNames())
                                        ctxAccountIds[storeKey] = accKey;
                                    storesKey.Close();
                                }
                            }
                        }
                        accountsKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Dazzle.Logger.Tracer.AccountConfig.Trace("GetCtxAccountIds failed with exception " + ex.Message);
            }
            return ctxAccountIds;
        }
    }


    //-----holds account information of the discoveryURL---
    public class Account
    {
        public string storeName;
        public string description;
        public string ctxAccountId;
        public string storeURL;
        public string ftuURL;

        /// <summary>
        /// storeURL and ftuURL are left null, while the other text fields start empty.
        /// </summary>
        public Account()
        {
            ctxAccountId = "";
            storeName = "";
            description = "";
        }
    }

    public class AccountInfo
    {
        public AccountInfo()
        {
            discoveredAccounts = new List<Account>();
            selectedAccount = null;
        }

        /// <summary>
        /// Parsing appends to the existing list, so the single-account check also counts accounts
        /// from earlier calls unless ClearAccountInfo ran first. Exactly one account is
        /// auto-selected; zero or several leave no selection.
        /// </summary>
        public void HandleAccountInfo(string param)
        {
            ParseAccountInfo(param);
            if (discoveredAccounts.Count == 1)
            {
                selectedAccount = discoveredAccounts[0];
            }
            else
            {
                selectedAccount = null;
            }
        }
        /// <summary>
        /// Expects "id:name:description" segments separated by semicolons. Empty segments are
        /// dropped and fields after the third are ignored, while a segment with fewer than three
        /// fields throws IndexOutOfRangeException. For example, "a1:Store:Main;a2:Lab:Test" adds
        /// two accounts.
        /// </summary>
        private void ParseAccountInfo(string param)
        {
            var accountStrings = param.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var accountString in accountStrings)
            {
                var accountProperty = accountString.Split(':');

                var account = new Account();
                account.ctxAccountId = accountProperty[0];
                account.storeName = accountProperty[1];
                account.description = accountProperty[2];

                discoveredAccounts.Add(account);
            }
        }
        /// <summary>
        /// Returns the selected account's id once and then clears the selection, so a second call
        /// yields an empty string until HandleAccountInfo selects again.
        /// </summary>
        public string GetSelectedAccountId()
        {
            string accountId = string.Empty;
            if (selectedAccount != null)
            {
                accountId = selectedAccount.ctxAccountId;
                selectedAccount = null;
            }
            return accountId;
        }
        /// <summary>
        /// Returns the live list rather than a copy, so ClearAccountInfo and later parses are
        /// visible to the caller.
        /// </summary>
        public List<Account> GetDiscoveredAccountList()
        {
            return discoveredAccounts;
        }
        public void ClearAccountInfo()
        {
            discoveredAccounts.Clear();
        }

        //------private member variable---
        private List<Account> discoveredAccounts;
        private Account selectedAccount;
    }


    public class AccountConfigRequestContext : IAccountConfigRequestContext
    {
        /// <summary>
        /// The constructor's blocking flag decides which one of ev and responseCompletion is
        /// created; the other stays null, which the null-conditional calls below rely on.
        /// </summary>
        private ManualResetEventSlim ev;

        public string Response { get; set; }

        public AccountConfigRequestContext(bool blocking)
        {
            if (blocking)
                ev = new ManualResetEventSlim(false);
            else
                responseCompletion = new System.Threading.Tasks.TaskCompletionSource<string>();
        }

        /// <summary>
        /// Response must be set before this call, because the task result is taken from it at this
        /// moment. In non-blocking mode a second call throws, since a TaskCompletionSource result
        /// can be set only once.
        /// </summary>
        public void GotResponse()
        {
            ev?.Set();
            responseCompletion?.SetResult(Response);
        }

        /// <summary>
        /// Returns at once in non-blocking mode, where ev is null; callers then await
        /// responseCompletion.Task instead.
        /// </summary>
        public void WaitForResponse()
        {
            ev?.Wait();
        }

        public System.Threading.Tasks.TaskCompletionSource<string> responseCompletion { get; private set; }
    }

    public interface IAccountConfigRequestContext
    {
        string Response { get; set; }
        System.Threading.Tasks.TaskCompletionSource<string> responseCompletion { get; }
        void WaitForResponse();
        void GotResponse();
    }

    /// Interface to hold an account info
    public interface IAccountDetails
    {
        string storeName { get; set; }
        string storeID { get; set; }
        string storeURL { get; set; }
        string ctxAccountId { get; set; }
    }
}
