/*
 * Defines the JSON message contracts exchanged between the launcher and a browser process, one
 * class per BrowserMessageId. Each message class derives from BrowserMessage and hands its own id
 * to the base constructor, so the id is fixed by the type rather than set by callers.
 * Newtonsoft.Json attributes pin the wire names of every payload member, so property names can
 * change in C# while the JSON stays the same. Most ids come in request/reply pairs, such as
 * GetReachability followed by SetReachability, and the classes mirror that pairing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Three-part version carried by the hello handshake. It has no parameterless constructor, so
    /// Newtonsoft builds it through this constructor, matching the JSON names majorVersion,
    /// minorVersion and patchVersion to the parameter names. Renaming a parameter would leave that
    /// part at zero on deserialization.
    /// </summary>
    public class ComponentVersion
    {

        [JsonProperty(PropertyName = "majorVersion")]
        public int MajorVersion { get; set; }

        [JsonProperty(PropertyName = "minorVersion")]
        public int MinorVersion { get; set; }

        [JsonProperty(PropertyName = "patchVersion")]
        public int PatchVersion { get; set; }

        public ComponentVersion(int majorVersion, int minorVersion, int patchVersion)
        {
            this.MajorVersion = majorVersion;
            this.MinorVersion = minorVersion;
            this.PatchVersion = patchVersion;
        }
    }


    /// <summary>
    /// The numbers are explicit wire values and the other side must agree on them, so existing
    /// values must not be renumbered. The gaps at 3, 6 and 11 are never assigned here, and a new id
    /// should take an unused number.
    /// </summary>
    public enum BrowserMessageId
    {
        Initialize = 0,
        Launch = 1,
        Exit = 2,
        // cookie probing messages
        GetNGSCookie = 4,
        SendNGSCookie = 5,

        GetStandAloneParams = 7,
        SendStandAloneParams = 8,

        SendIDPCookiesToClient = 9,
        SendIDPCookiesToBrowser = 10,
        //version handshake between native browser and browser
        ClientHelloRequest = 12,
        BrowserHelloResponse = 13,

        GetPreInitDataFromBrowser = 14,
        PreInitDataFromBrowser = 15,

        StartAppProtectionService = 16,
        AppPRunningStatus = 17,

        GetReachability = 18,
        SetReachability = 19,

        GetStoreConfigDataFromCWA = 20,
        SetStoreConfigDataToBrowser = 21,

        GetCachedPrimaryTokenFromCWA = 22,
        SetCachedPrimaryTokenToBrowser = 23,

        /// <summary>
        /// Unlike the neighbouring Get/Set pairs, this id and SetStoreOIDCTokenToCWA have no
        /// matching reply id in this enum.
        /// </summary>
        SetStorePrimaryTokenToCWA = 24,
        
        GetCachedOIDCTokenFromCWA = 25,
        SetCachedOIDCTokenToBrowser = 26,
        
        SetStoreOIDCTokenToCWA = 27,
        IcaLaunch = 28,
        GetSecondaryDSAuthToken = 29,
        SetSecondaryDSAuthToken = 30,
        NetworkChange = 31
    }

    /// <summary>
    /// Opens the version handshake. The payload is sent under "clientVersion", while the reply in
    /// BrowserHelloResponseMessage uses "browserVersion", even though both C# properties are named
    /// Version.
    /// </summary>
    public class ClientHelloRequestMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "clientVersion")]
        public ComponentVersion Version { get; set; }

        public ClientHelloRequestMessage() : base(BrowserMessageId.ClientHelloRequest)
        {
        }
    }

    //sent from browser in response to ClientHelloRequest
    public class BrowserHelloResponseMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "browserVersion")]
        public ComponentVersion Version { get; set; }

        public BrowserHelloResponseMessage() : base(BrowserMessageId.BrowserHelloResponse)
        {
        }
    }

    /// <summary>
    /// Has no payload of its own; the message id alone is the request, and
    /// PreInitDataFromBrowserMessage carries the answer.
    /// </summary>
    public class GetPreInitDataFromBrowserMessage : BrowserMessage
    {
        public GetPreInitDataFromBrowserMessage() : base(BrowserMessageId.GetPreInitDataFromBrowser)
        {
        }

    }

    public class PreInitDataFromBrowserMessage : BrowserMessage
    {
        /// <summary>
        /// The wire name is "appConfigPolicyInfo" although the property is called
        /// AppConfigPolicyNames; the JSON name is the one the other side sees.
        /// </summary>
        [JsonProperty(PropertyName = "appConfigPolicyInfo")]
        public List<PolicyMetaData> AppConfigPolicyNames { get; set; }

        public PreInitDataFromBrowserMessage() : base(BrowserMessageId.PreInitDataFromBrowser)
        {
        }
    }

    /// <summary>
    /// Feature switches nested under "ldFlags" in InitializeMessage. A flag missing from incoming
    /// JSON stays false, the bool default, because Newtonsoft only assigns members that are
    /// present.
    /// </summary>
    public class LdFlags
    {
        [JsonProperty(PropertyName = "policyDocVerificationEnabled")]
        public bool PolicyDocVerificationEnabled { get; set; }
        [JsonProperty(PropertyName = "makeWorkBrowserEnabled")]
        public bool MakeWorkBrowserEnabled { get; set; }

        [JsonProperty(PropertyName = "spaOnPremWithCEBEnabled")]
        public bool SPAOnPremWithCEBEnabled { get; set; }

        [JsonProperty(PropertyName = "amlWithCEBEnabled")]
        public bool AMLWithCEBEnabled { get; set; }
    }
    /// <summary>
    /// The largest payload, sent with the Initialize id. It mixes one public field,
    /// identityProvidersCookies, with properties; Newtonsoft serializes both because each carries a
    /// JsonProperty attribute.
    /// </summary>
    public class InitializeMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "ssoIdentityProvidersCookies")]
        public SSOIdentityProvidersCookies identityProvidersCookies;
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl { get; set; }
        [JsonProperty(PropertyName = "serviceRecordId")]
        public string ServiceRecordId { get; set; }
        [JsonProperty(PropertyName = "customerId")]
        public string CustomerId { get; set; }
        [JsonProperty(PropertyName = "accessControlServiceConfig")]
        public AccessControlServiceConfig ACSConfig { get; set; }
        /// <summary>
        /// This name and AppProtectionActive start with a capital letter, unlike the camelCase
        /// names around them. The JSON is written with exactly the casing given here.
        /// </summary>
        [JsonProperty(PropertyName = "AppProtectionInstalled")]
        public bool AppProtectionInstalled { get; set; }
        [JsonProperty(PropertyName = "AppProtectionActive")]
        public bool AppProtectionActive { get; set; }
        [JsonProperty(PropertyName = "basicProxyAuthConfig")]
        public BasicProxyAuthConfig BasicAuthProxyConfig { get; set; }
        [JsonProperty(PropertyName = "identityProvidersToSync")]
        public List<string> IdentityProvidersToSync { get; set; }
        [JsonProperty(PropertyName = "launchMode")]
        public LaunchModeType LaunchMode { get; set; }
        [JsonProperty(PropertyName = "ldFlags")]
        public LdFlags LdFlags { get; set; }
        /// <summary>
        /// Kept as a raw JObject so an arbitrary policy document passes through without a typed
        /// model.
        /// </summary>
        [JsonProperty(PropertyName = "appConfigPolicy")]
        public Newtonsoft.Json.Linq.JObject AppConfigPolicy { get; set; }
        [JsonProperty(PropertyName = "transactionId")]
        public string TransactionId { get; set; }
        [JsonProperty(PropertyName = "isCloudAccount")]
        public bool IsCloudAccount { get; set; }
        [JsonProperty(PropertyName = "onPremGatewayUrl")]
        public string OnPremGatewayUrl { get; set; }

        [JsonProperty(PropertyName = "secondaryDSAuthToken")]
        public string SecondaryDSAuthToken { get; set; }
        /// <summary>
        /// Uses the same StoreReachability values as SetReachabilityMessage.
        /// </summary>
        [JsonProperty(PropertyName = "reachabilityMode")]
        public StoreReachability ReachabilityMode { get; set; }


        public InitializeMessage() : base(BrowserMessageId.Initialize)
        {
        }
    }


    public class LaunchMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
        [JsonProperty(PropertyName = "appName")]
        public string AppName { get; set; }
        /// <summary>
        /// Sent under the same "transactionId" name as in InitializeMessage.
        /// </summary>
        [JsonProperty(PropertyName = "transactionId")]
        public string TransactionId { get; set; }

        public LaunchMessage() : base(BrowserMessageId.Launch)
        {
        }
    }

    public class ExitMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "reason")]
        public string Reason { get; set; }

        public ExitMessage() : base(BrowserMessageId.Exit)
        {
        }
    }

    public class GetNGSCookieMessage : BrowserMessage
    {
        /// <summary>
        /// The wire name is "storeURL", with URL in capitals, here and in
        /// GetSecondaryDSAuthTokenMessage. Other messages use "storeUrl", so each class must keep
        /// its own spelling.
        /// </summary>
        [JsonProperty(PropertyName = "storeURL")]
        public string StoreURL { get; set; }

        public GetNGSCookieMessage() : base(BrowserMessageId.GetNGSCookie)
        {
        }

    }

    public class GetSecondaryDSAuthTokenMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "storeURL")]
        public string StoreURL { get; set; }

        public GetSecondaryDSAuthTokenMessage() : base(BrowserMessageId.GetSecondaryDSAuthToken)
        {
        }

    }


    /// <summary>
    /// The class name says Send, but it passes the SetSecondaryDSAuthToken id to the base
    /// constructor. It is the reply to GetSecondaryDSAuthTokenMessage.
    /// </summary>
    public class SendSecondaryDSAuthTokenMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "secondaryDSAuthToken")]
        public string secondaryDSAuthToken { get; set; }

        public SendSecondaryDSAuthTokenMessage() : base(BrowserMessageId.SetSecondaryDSAuthToken)
        {
        }

    }

    public class SendNGSCookieMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "NGSCookie")]
        public string NGSCookie { get; set; }

        public SendNGSCookieMessage() : base(BrowserMessageId.SendNGSCookie)
        {
        }

    }

    public class AppPRunningStatusMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "AppPRunning")]
        public bool AppPRunning { get; set; }

        public AppPRunningStatusMessage() : base(BrowserMessageId.AppPRunningStatus)
        {
        }
    }

    /// <summary>
    /// The members take the implicit values Unknown = 0, Internal = 1 and External = 2. If enums
    /// are written as numbers, reordering these members changes what goes on the wire.
    /// </summary>
    public enum StoreReachability
    {
        Unknown,
        Internal,
        External
    }

    public class GetReachabilityMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl { get; set; }

        public GetReachabilityMessage() : base(BrowserMessageId.GetReachability)
        {
        }

    }

    public class SetReachabilityMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "reachabilityMode")]
        public StoreReachability ReachabilityMode { get; set; }

        public SetReachabilityMessage() : base(BrowserMessageId.SetReachability)
        {
        }

    }

    /// <summary>
    /// The launcher's own version as three static ints, currently 1.0.0, matching the parts of
    /// ComponentVersion. They are plain static fields, not constants, so they can be assigned at
    /// run time.
    /// </summary>
    class LauncherVersion
    {

        public static int MajorVersion = 1;
        public static int MinorVersion = 0;
        public static int PatchVersion = 0;
    }

    public class GetStoreConfigMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl { get; set; }

        public GetStoreConfigMessage() : base(BrowserMessageId.GetStoreConfigDataFromCWA)
        {
        }

    }

    public class SetBrowserStoreConfigMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "activeStore")]
        public string ActiveStore { get; set; }

        /// <summary>
        /// Serialized as a JSON array of objects, each mapping string keys to StoreConfigData. It
        /// goes together with ActiveStore in the reply to GetStoreConfigMessage.
        /// </summary>
        [JsonProperty(PropertyName = "stores")]
        public List<Dictionary<string, StoreConfigData>> Stores { get; set; }
        public SetBrowserStoreConfigMessage() : base(BrowserMessageId.SetStoreConfigDataToBrowser)
        {
        }

    }

    public class SendIDPCookiesToClientMessage : BrowserMessage
    {
        /// <summary>
        /// URL and Cookies are public fields rather than properties. The URL is sent under the name
        /// "domain".
        /// </summary>
        [JsonProperty(PropertyName = "domain")]
        public string URL;
        [JsonProperty(PropertyName = "cookies")]
        public List<SerializableCookie> Cookies;

        public SendIDPCookiesToClientMessage() : base(BrowserMessageId.SendIDPCookiesToClient)
        {
        }
    }

    public class SendIDPCookiesToBrowserMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "ssoIdentityProvidersCookies")]
        public SSOIdentityProvidersCookies identityProvidersCookies;

        /// <summary>
        /// The only message here that needs its payload at construction. There is no parameterless
        /// constructor, so every sender must supply the cookie set.
        /// </summary>
        public SendIDPCookiesToBrowserMessage(SSOIdentityProvidersCookies idpCookies) : base(BrowserMessageId.SendIDPCookiesToBrowser)
        {
            identityProvidersCookies = idpCookies;
        }
    }

    /// <summary>
    /// Has no payload; the StartAppProtectionService id alone is the request.
    /// </summary>
    public class StartAppProtectionServiceMessage : BrowserMessage
    {
        public StartAppProtectionServiceMessage() : base(BrowserMessageId.StartAppProtectionService)
        {
        }
    }

    public class GetCachedPrimaryTokenMessage : BrowserMessage
    {
        /// <summary>
        /// The request side of the primary-token pair. It carries TokenRequestData and is answered
        /// by SetCachedPrimaryTokenMessage, which carries the token as a plain string.
        /// </summary>
        [JsonProperty(PropertyName = "primaryTokenReqData")]
        public TokenRequestData PrimaryTokenReqData { get; set; }

        public GetCachedPrimaryTokenMessage() : base(BrowserMessageId.GetCachedPrimaryTokenFromCWA)
        {
        }

    }

    public class SetCachedPrimaryTokenMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "primaryToken")]
        public string PrimaryToken { get; set; }

        public SetCachedPrimaryTokenMessage() : base(BrowserMessageId.SetCachedPrimaryTokenToBrowser)
        {
        }

    }

    public class GetCachedOIDCTokenMessage : BrowserMessage
    {
        /// <summary>
        /// Mirrors GetCachedPrimaryTokenMessage for the OIDC token. The reply is
        /// SetCachedOIDCTokenMessage.
        /// </summary>
        [JsonProperty(PropertyName = "oidcTokenReqData")]
        public TokenRequestData OidcTokenReqData { get; set; }

        public GetCachedOIDCTokenMessage() : base(BrowserMessageId.GetCachedOIDCTokenFromCWA)
        {
        }

    }

    public class SetCachedOIDCTokenMessage : BrowserMessage
    {
        [JsonProperty(PropertyName = "oidcToken")]
        public string OIDCToken { get; set; }

        public SetCachedOIDCTokenMessage() : base(BrowserMessageId.SetCachedOIDCTokenToBrowser)
        {
        }

    }

    public class SetStorePrimaryTokenToCWAMessage : BrowserMessage
    {
        /// <summary>
        /// Unlike the cached-token replies, this sends a typed PrimaryToken entry rather than a
        /// string.
        /// </summary>
        [JsonProperty(PropertyName = "primaryTokenEntry")]
        public PrimaryToken PrimaryTokenEntry { get; set; }

        public SetStorePrimaryTokenToCWAMessage() : base(BrowserMessageId.SetStorePrimaryTokenToCWA)
        {
        }

    }

    public class SetStoreOIDCTokenToCWAMessage : BrowserMessage
    {
        /// <summary>
        /// Sends a typed OIDCToken entry under "oidcTokensEntry"; note the plural "Tokens" in the
        /// wire name.
        /// </summary>
        [JsonProperty(PropertyName = "oidcTokensEntry")]
        public OIDCToken OIDCTokensEntry { get; set; }

        public SetStoreOIDCTokenToCWAMessage() : base(BrowserMessageId.SetStoreOIDCTokenToCWA)
        {
        }

    }
}
