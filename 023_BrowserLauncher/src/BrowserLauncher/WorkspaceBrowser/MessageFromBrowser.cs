namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// Message Enums when browser sends messages to Client.
    /// </summary>
    public enum MessageFromBrowser
    {
        /// <summary>
        /// Zero is this enum's default, so an unset field reads as GenericError.
        /// </summary>
        GenericError = 0, // for non seamless flow
        StoreConfigDataError = 1, // for non seamless flow
        OIDCTokenError = 2, // for non seamless flow
        PrimaryTokenError = 3, // for non seamless flow
        BrowserHelloResponse = 4,
        SendPreInitDataToClient = 5, // for non seamless flow
        GetNGSCookieFromClient = 6, // for non seamless flow
        GetStandaloneLaunchParamsFromClient = 7, // for non seamless flow
        SendIDPCookiesToClient = 8,
        StartAppProtectionService = 9,
        GetNetworkReachability = 10, // for non seamless flow - new message during launch
        GetStoreConfigDataFromClient = 11, // for seamless flow
        GetCachedPrimaryTokenFromClient = 12, // for seamless flow
        GetCachedOIDCTokenFromClient = 13, // for seamless flow
        GetSecondaryDSAuthToken = 14, // for seamless flow
        IcaLaunch = 15, // for seamless flow
        SetStorePrimaryTokenToClient = 16, // for seamless flow
        SetStoreOIDCTokenToClient = 17, // for seamless flow
        GetAccounts = 18,
        SetStoreInfo = 19,
        ValidatePublicCertChain = 20,
        ValidateConfigSettings = 21,
        /// <summary>
        /// No member has 22 to 24, so a code in that gap casts to an unnamed value.
        /// </summary>
        ResourceEnumerationRequestMessage = 25,
        LogOffFromBrowser = 26,
        DeleteStore = 27,
        AutoUpdate = 28,
        LogCollection = 29,
        StartDataProtectionService = 30,
        ValidateCertChainAndPayload = 31,
        /// <summary>
        /// The page sends these numbers, so existing values must not change. The file and launch
        /// messages use a separate range starting at 1200.
        /// </summary>
        SaveFile = 1200,
        GetFileUriRequestMessage = 1201,
        LaunchResourceRequestMessage = 1202, // resource launch
    }
}
