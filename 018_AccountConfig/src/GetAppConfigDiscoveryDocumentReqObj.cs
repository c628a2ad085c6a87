/*
 * Carries a request's address and transaction id as two public fields, with no constructor,
 * defaults or validation, so callers must set both.
 */
using System.Collections.Concurrent;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography;

using AccountConfigLib;
using Dazzle.Logger;
using Dazzle;
using DeliveryServicesClient;
using MeldeTo.CLI;
using CtxUtils.CLI;
using BaseClassLibrary;
using UtilityDotNet;

namespace AccountConfig
{
    public class GetAppConfigDiscoveryDocumentReqObj
    {
        public string address;
        public string transactionId;
    }
}
