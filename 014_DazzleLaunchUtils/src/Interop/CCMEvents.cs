using System;
using System.Runtime.InteropServices;

namespace Dazzle.LaunchUtils
{
    /// <summary>Connection events of the session manager.</summary>
    public enum CCMClientEventID
    {
        CCMClientEvent_Connect = 0,
        CCMClientEvent_Disconnect = 1,
    }

    /// <summary>Connection lease events of the session manager.</summary>
    public enum CCMCLEventError
    {
        CCM_ConnectionLeaseEvent_Invalid = 0,
        CCM_ConnectionLeaseEvent_LeaseLaunchFailed = 1,
        CCM_ConnectionLeaseEvent_VSR_ALLOW = 2,
        CCM_ConnectionLeaseEvent_VSR_ALLOWTARGET = 3,
        CCM_ConnectionLeaseEvent_VSR_DENY = 4,
        CCM_ConnectionLeaseEvent_TelemetryLaunch_Succeeded = 5,
        CCM_ConnectionLeaseEvent_TelemetryLaunch_Failed = 6,
    }

    /// <summary>Azure AD single sign-on events of the session manager.</summary>
    public enum CCMClientAADSSOEventID : uint
    {
        CCMAzureADEvent_ReadyForAADSSOnInfo = 0,
        CCMAzureADEvent_HostSSOnUnsupported = 1,
    }

    /// <summary>Session state events of the session manager.</summary>
    public enum CCMSessionStateEventID
    {
        CCMSessionStateEvent_Created = 0,
        CCMSessionStateEvent_Initialized = 1,
        CCMSessionStateEvent_Connecting = 2,
        CCMSessionStateEvent_Connected = 3,
        CCMSessionStateEvent_LogOn = 4,
        CCMSessionStateEvent_Terminated = 5,
        CCMSessionStateEvent_ACRReconnected = 6,
        CCMSessionStateEvent_ACRReconnectFailed = 7,
        CCMSessionStateEvent_ACRReconnecting = 8,
        CCMSessionStateEvent_CGPDisconnect = 9,
        CCMSessionStateEvent_CGPReconnect = 10,
        CCMSessionStateEvent_ConnectFailed = 11,
        CCMSessionStateEvent_Displayed = 12,
        CCMSessionStateEvent_FullScreen = 13,
        CCMSessionStateEvent_InvalidLicense = 14,
        CCMSessionStateEvent_LogOnFailed = 15,
        CCMSessionStateEvent_PublishedAppLaunchFailed = 16,
        CCMSessionStateEvent_RefusedByEarlyAuthentication = 17,
        CCMSessionStateEvent_ResolvingApp = 18,
        CCMSessionStateEvent_SeamlessMode = 19,
        CCMSessionStateEvent_UserCancelled = 20,
        CCMSessionStateEvent_PublishedAppLaunched = 21,
    }

    /// <summary>Application events of the session manager.</summary>
    public enum CCMApplicationEventID
    {
        CCMApplicationEvent_Launch = 0,
        CCMApplicationEvent_Terminate = 1,
        CCMApplicationEvent_IconChanged = 2,
        CCMApplicationEvent_TitleChanged = 3,
    }

    public delegate void CCMSessionEventCallbackFP(IntPtr context, int ccmSessionId, CCMSessionStateEventID eventId);

    public delegate void CCMApplicationEventCallbackFP(IntPtr context, int ccmSessionId, int ccmApplicationId, CCMApplicationEventID eventId);

    public delegate void CCMConnectionEventCallbackFP(IntPtr context, int ccmConnectionId, CCMClientEventID eventId);

    public delegate void CCMSessionSharingEventCallbackFP(IntPtr context, string transactionId, int ccmSessionId1, int ccmSessionId2, int eventId);

    public delegate void CCMConnectionLeaseEventCallbackFP(IntPtr context, int clSessionId, int ccmSessionId, string resourceId, string correlationId, int launchBoxId, int errorId, CCMCLEventError eventId);

    public delegate void CCMAzureADSSOnEventCallbackFP(IntPtr context, int clSessionId, int ccmSessionId, CCMClientAADSSOEventID eventId, int errorCode, string azureDeviceId);

    /// <summary>An application of an ICA session, as the session manager describes it.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CCMICAApplication
    {
        public int ApplicationId;
        public int SessionId;
        public string FriendlyName;
        public string Title;
    }

    /// <summary>An ICA session, as the session manager describes it. State 0 is active, 1 disconnected.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CCMICASession
    {
        public int SessionId;
        public string ServerName;
        public string ApplicationName;
        public string UserName;
        public string Domain;
        public int State;
    }

    /// <summary>One launch argument of a connection lease launch.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NameValuePair
    {
        public string Name;
        public string Value;
    }
}
