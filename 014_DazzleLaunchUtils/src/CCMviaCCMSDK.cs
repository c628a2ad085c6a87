using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


using Dazzle.BaseClassLibrary.PersistentICA;
using Dazzle.Logger;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// Each instance initializes the native library once, in its constructor, and calls its
    /// uninitialize once when the instance is finalized, provided the initialize result counted as
    /// success.
    /// </summary>
    public class CCMviaCCMSDK
    {
        /// <summary>
        /// Set to true by OnSessionStateEvents, both on every event and again on Connected; nothing
        /// in this class resets it.
        /// </summary>
        private bool sessionStateEventReceived = false;
        /// <summary>
        /// Backing field of SessionShareingEventReceived; OnSessionSharingEvent sets it through
        /// that property.
        /// </summary>
        private bool sessionSharingEventReceived = false;
        /// <summary>
        /// Set to true by every OnApplicationEvents call and never reset here.
        /// </summary>
        private bool applicationEventReceived = false;
        /// <summary>
        /// Set to true by every OnClientEvents call, whatever the event ID.
        /// </summary>
        private bool clientEventReceived = false;
        /// <summary>
        /// Becomes true only on CCMSessionStateEvent_Terminated and is never cleared, so it stays
        /// true after the first termination.
        /// </summary>
        private bool sessionTerminated = false;
        /// <summary>
        /// Static, so it is shared by every instance in the process: once one instance has
        /// subscribed, SubscribeCCMEvents on any other instance skips registration.
        /// </summary>
        private static bool eventSubscribed = false;
        /// <summary>
        /// Holds the instance whose callbacks were handed to native code, so its delegates are
        /// never collected while native code may still call them.
        /// </summary>
        private static CCMviaCCMSDK subscribedInstance = null;
        /// <summary>
        /// The only public access to sessionSharingEventReceived; the callback writes through this
        /// setter rather than to the field.
        /// </summary>
        public bool SessionShareingEventReceived
        {
            get { return this.sessionSharingEventReceived; }
            set { this.sessionSharingEventReceived = value; }
        }
        /// <summary>
        /// Gets one entry per application event of any kind, so the same application ID can appear
        /// several times, for example on Launch, TitleChanged and Terminate; cleared only when this
        /// instance subscribes.
        /// </summary>
        public List<int> applicationIDFromApplicationEvent = new List<int>();
        /// <summary>
        /// Holds the session ID of the most recent session state event; -1 means none has arrived
        /// since this instance subscribed.
        /// </summary>
        public int sessionIDFromSessionEvent = -1;

        /// <summary>
        /// These delegate fields keep each callback referenced for as long as this instance lives,
        /// which together with subscribedInstance keeps native function pointers pointing at live
        /// delegates.
        /// </summary>
        private CCMSessionEventCallbackFP sessionEventCallBack;
        private CCMApplicationEventCallbackFP applicationEventCallBack;
        private CCMConnectionEventCallbackFP connectionEventCallBack;
        private CCMSessionSharingEventCallbackFP sessionSharingEventCallBack;
        private CCMConnectionLeaseEventCallbackFP connectionLeaseEventCallBack;
        private CCMAzureADSSOnEventCallbackFP azureADSSOnEventCallback;

        /// <summary>
        /// Stays -1 until the constructor runs Initialize; afterwards it holds the raw native
        /// result, or 65523 if the native call threw. S_OK and 65522 both count as success
        /// throughout this class.
        /// </summary>
        public int ccmInitializeResult = -1;
        /// <summary>
        /// Written only by the finalizer.
        /// </summary>
        public int ccmUnInitializeResult = -1;

        public CCMviaCCMSDK(string connectionName)
        {
            // The returned code is discarded here; callers read ccmInitializeResult or rely on
            // SubscribeCCMEvents repeating the check.
            CCMInitialize(connectionName);
        }
        /// <summary>
        /// Maps the raw result to a public one: S_OK or 65522 both become 65540, and any other
        /// value is returned unchanged. For example, a native 65522 yields 65540, while a thrown
        /// exception makes Initialize return 65523, which is outside the success set and so is
        /// returned as-is.
        /// </summary>
        public int CCMInitialize(string connectionName)
        {
            ccmInitializeResult = Initialize(connectionName);
            // Same success test as SubscribeCCMEvents and the finalizer; the three must stay in
            // step, or an instance could subscribe or uninitialize without a successful
            // initialize.
            if (ccmInitializeResult != UnsafeNativeMethods.S_OK &&
                ccmInitializeResult != 65522)
            {
                return ccmInitializeResult;
            }

            return 65540;
        }

        /// <summary>
        /// Returns the stored initialize failure code untouched, otherwise 65540, whether or not
        /// this call actually registered anything.
        /// </summary>
        public int SubscribeCCMEvents(bool waitForEvents)
        {
            // If CCMInitialize did not succeed, return its result directly
            if (ccmInitializeResult != UnsafeNativeMethods.S_OK &&
                ccmInitializeResult != 65522)
            {
                return ccmInitializeResult;
            }

            // With waitForEvents false, or after any instance has already subscribed, nothing is
            // registered and this instance's ID fields are not reset; events then keep updating
            // the fields of the instance that subscribed first.
            if (waitForEvents && !eventSubscribed)
            {
                // Stored before any native registration so that the subscribing instance, and
                // through it its delegate fields, is already rooted when the first callback may
                // arrive.
                subscribedInstance = this;
                // When this flag is off, only the connection-lease and (config-dependent) AAD SSO
                // callbacks are registered below.
                if (Config.IsNewLaunchExpEnabled)
                {
                    //Subscribe to SessionStateEvents / ApplicationEvents from CCM SDK
                    sessionEventCallBack = this.OnSessionStateEvents;
                    // The delegate is stored in a field before it is passed to native code;
                    // GC.KeepAlive on the next line only holds it until that point, so the field
                    // and subscribedInstance are what keep it alive afterwards.
                    CCMSubscribeSessionStateEvents(this.sessionEventCallBack, IntPtr.Zero);
                    GC.KeepAlive(this.sessionEventCallBack);

                    // Reset after registering for session events so the field reflects only events
                    // for this subscription.
                    sessionIDFromSessionEvent = -1;

                    applicationEventCallBack = this.OnApplicationEvents;
                    CCMSubscribeApplicationEvents(this.applicationEventCallBack, IntPtr.Zero);
                    GC.KeepAlive(this.applicationEventCallBack);

                    // Cleared after registering for application events, for the same reason as the
                    // session ID reset above.
                    applicationIDFromApplicationEvent.Clear();

                    connectionEventCallBack = this.OnClientEvents;
                    CCMSubscribeConnectionEvents(this.connectionEventCallBack, IntPtr.Zero);
                    GC.KeepAlive(this.connectionEventCallBack);

                    sessionSharingEventCallBack = this.OnSessionSharingEvent;
                    CCMSubscribeSessionSharingEvents(this.sessionSharingEventCallBack, IntPtr.Zero);
                    GC.KeepAlive(this.sessionSharingEventCallBack);
                }
                // Connection-lease events are registered regardless of
                // Config.IsNewLaunchExpEnabled.
                SubscribeCLEvent();
                SubscribeAadSsoEvent();
                // Set even if individual native subscribe calls failed, because the wrappers only
                // trace their results and return nothing.
                eventSubscribed = true;
            }

            return 65540;
        }

        /// <summary>
        /// Public, so calling it directly registers the lease callback again without checking or
        /// setting eventSubscribed, and replaces connectionLeaseEventCallBack on this instance.
        /// </summary>
        public void SubscribeCLEvent()
        {
            //Subscribe to ConnectionLeaseEvents from CCM SDK
            connectionLeaseEventCallBack = this.OnConnectionLeaseEvent;
            CCMSubscribeConnectionLeaseEvents(connectionLeaseEventCallBack, IntPtr.Zero);
            GC.KeepAlive(this.connectionLeaseEventCallBack);
        }

        public void SubscribeAadSsoEvent()
        {
            // AAD SSO events are registered only when Config.AADSSOEnabled is set; otherwise
            // azureADSSOnEventCallback stays null.
            if (Config.AADSSOEnabled)
            {
                azureADSSOnEventCallback = this.OnAADSSOnEvent;
                CCMSubscribeAzureADSSOnEvents(azureADSSOnEventCallback, IntPtr.Zero);
                GC.KeepAlive(this.azureADSSOnEventCallback);
            }
        }

        /// <summary>
        /// Runs on the finalizer thread at an unpredictable time, and stores the result in a field
        /// nothing may read afterwards. Native uninitialize is called once per finalized instance
        /// whose initialize succeeded.
        /// </summary>
        ~CCMviaCCMSDK()
        {
            //UnSubscribe the events, only from a session manager that this instance initialized
            if (ccmInitializeResult == UnsafeNativeMethods.S_OK || ccmInitializeResult == 65522)
            {
                ccmUnInitializeResult = this.Uninitialize();
            }
        }

        #region Initialization CCMviaCCMSDK Methods
        /// <summary>
        /// Any exception from the native call, such as one raised when the library can't be loaded,
        /// is traced and turned into 65523, so callers see a result code instead of an exception.
        /// </summary>
        public int Initialize(string connectionName)
        {
            try
            {
                return UnsafeNativeMethods.CCMInitialize(connectionName);
            }
            catch (Exception exp)
            {
                // This may happen if CCM doesn't exist on the machine
                Tracer.Launch.Trace(exp.ToString());
                return 65523;
            }
        }

        /// <summary>
        /// Unlike Initialize, any exception from the native call is not caught here; the finalizer
        /// is its only caller in this class.
        /// </summary>
        public int Uninitialize()
        {
            return UnsafeNativeMethods.CCMUninitialize();
        }
        #endregion Initialization CCMviaCCMSDK Methods

        #region OnClientEvents Methods
        /// <summary>
        /// Marks that a connection event arrived and traces Connect and Disconnect by name; every
        /// other event ID is traced only through the connection ID line. The context pointer is not
        /// used.
        /// </summary>
        public void OnClientEvents(
            IntPtr CCMConnectionEventContext,
            int CCMConnectionID,
            CCMClientEventID CCMEventID
            )
        {
            clientEventReceived = true;
            switch (CCMEventID)
            {
                case CCMClientEventID.CCMClientEvent_Connect:
                    Tracer.Launch.Trace("CCMClientEvent_Connect event received...");
                    break;
                case CCMClientEventID.CCMClientEvent_Disconnect:
                    Tracer.Launch.Trace("CCMClientEvent_Disconnect event received...");
                    break;
                default:
                    break;
            }
            Tracer.Launch.Trace("Connection ID is: {0}", CCMConnectionID);

            return;
        }
        #endregion OnClientEvents Methods

        #region OnConnectionLeaseEvent
        /// <summary>
        /// Turns one lease event into up to three actions: a progress UI state for launchBoxId,
        /// then at most one launch-handler event, either a CRD launch or a workspace reconnect.
        /// Telemetry events instead raise their own launch-handler event inside the switch.
        /// </summary>
        public void OnConnectionLeaseEvent(
            IntPtr CCMConnectionEventContext,
            int CLSessionID,
            int CCMSessionId,
            String resourceId,
            String correlationId,
            int launchBoxId,
            int errorId,
            CCMCLEventError CCMEventID)
        {
            Tracer.ConnectionLeasing.Trace(correlationId + ":OnConnectionLeaseEvent Event received - " + CCMEventID.ToString());

            // A nonzero errorId is only logged here. It matters below only for the value 3006 and
            // in the arguments of the launch handler's events.
            if (errorId != 0)
            {
                Tracer.ConnectionLeasing.Error(correlationId + ":Error Code received - " + errorId.ToString());
            }

            // All three flags start false, so any event ID not listed in the switch ends with the
            // progress UI told CLInProgress and no launch event.
            bool shouldInitiateCRDLaunch = false;
            bool shouldReconnectWorkspace = false;
            bool shouldCompleteResolution = false;

            switch (CCMEventID)
            {
                // With errorId 3006 the launch is retried as a workspace reconnect, otherwise as a
                // CRD launch; resolution is reported complete in both cases.
                case CCMCLEventError.CCM_ConnectionLeaseEvent_LeaseLaunchFailed:
                    if (errorId == 3006)
                    {
                        shouldReconnectWorkspace = true;
                    }
                    else
                    {
                        shouldInitiateCRDLaunch = true;
                    }
                    shouldCompleteResolution = true;
                    break;
                // With errorId 3006 all flags stay false, so the progress UI gets CLInProgress and
                // no launch event is raised; any other errorId starts a CRD launch and completes
                // resolution.
                case CCMCLEventError.CCM_ConnectionLeaseEvent_VSR_DENY:
                    if (errorId != 3006)
                    {
                        shouldInitiateCRDLaunch = true;
                        shouldCompleteResolution = true;
                    }
                    break;
                // Starts a CRD launch and completes resolution whatever errorId is.
                case CCMCLEventError.CCM_ConnectionLeaseEvent_Invalid:
                    shouldInitiateCRDLaunch = true;
                    shouldCompleteResolution = true;
                    break;
                // Both allow results only complete resolution; no launch event is raised for them.
                case CCMCLEventError.CCM_ConnectionLeaseEvent_VSR_ALLOW:
                case CCMCLEventError.CCM_ConnectionLeaseEvent_VSR_ALLOWTARGET:
                    shouldCompleteResolution = true;
                    break;
                // Telemetry events leave all three flags false, so after their own event the
                // progress UI is still told CLInProgress and no launch event follows.
                case CCMCLEventError.CCM_ConnectionLeaseEvent_TelemetryLaunch_Succeeded:
                    Tracer.ConnectionLeasing.Trace(correlationId + ": Telemetry launch succeeded.");
                    Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs telemetrySucceededArgument = new Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs();
                    telemetrySucceededArgument.launchType = Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs.LaunchTypeEvent.CRDTelemetryLaunchSucceeded;
                    // The success argument carries an empty error code, while the failure case
                    // below carries errorId as text.
                    telemetrySucceededArgument.errorCode = String.Empty;
                    // Looked up by resourceId; with no handler registered for it, the telemetry
                    // event is silently dropped.
                    Dazzle.BaseClassLibrary.ConnectionLease.LaunchHandler telemetrySucceededLaunchhandler = Dazzle.BaseClassLibrary.ConnectionLease.LaunchHandler.GetLaunchHandler(resourceId);
                    if (telemetrySucceededLaunchhandler != null)
                    {
                        telemetrySucceededLaunchhandler.RaiseEvent(telemetrySucceededArgument);
                    }
                    break;
                case CCMCLEventError.CCM_ConnectionLeaseEvent_TelemetryLaunch_Failed:
                    Tracer.ConnectionLeasing.Trace(correlationId + ": Telemetry launch failed.");
                    Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs telemetryFailedArgument = new Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs();
                    telemetryFailedArgument.launchType = Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs.LaunchTypeEvent.CRDTelemetryLaunchFailed;
                    telemetryFailedArgument.errorCode = errorId.ToString();                    
                    Dazzle.BaseClassLibrary.ConnectionLease.LaunchHandler telemetryFailedLaunchhandler = Dazzle.BaseClassLibrary.ConnectionLease.LaunchHandler.GetLaunchHandler(resourceId);
                    if (telemetryFailedLaunchhandler != null)
                    {
                        telemetryFailedLaunchhandler.RaiseEvent(telemetryFailedArgument);
                    }
                    break;
            }
            // launchBoxId is cast to uint without a check, so a negative ID such as -1 is looked
            // up as 4294967295.
            if (Dazzle.BaseClassLibrary.ConnectionLease.ProgressUIHandler.Contains((uint)launchBoxId))
            {
                Dazzle.BaseClassLibrary.ConnectionLease.ProgressUIHandler progressUIHandler = Dazzle.BaseClassLibrary.ConnectionLease.ProgressUIHandler.Get((uint)launchBoxId);
                Dazzle.BaseClassLibrary.ConnectionLease.CLResolutionEventArgs state = new Dazzle.BaseClassLibrary.ConnectionLease.CLResolutionEventArgs();
                // For example, VSR_ALLOW gives CLCompleted, while VSR_DENY with errorId 3006 gives
                // CLInProgress.
                state.state = shouldCompleteResolution ? Dazzle.BaseClassLibrary.ConnectionLease.CLResolutionEventArgs.CLResolutionState.CLCompleted : Dazzle.BaseClassLibrary.ConnectionLease.CLResolutionEventArgs.CLResolutionState.CLInProgress;

                progressUIHandler?.RaiseEvent(state);
            }

            // Looked up at most once and only when one of the two launch events is needed; no case
            // sets both flags, so at most one of the two events below is raised.
            Dazzle.BaseClassLibrary.ConnectionLease.LaunchHandler launchHandler = null;
            if (shouldInitiateCRDLaunch || shouldReconnectWorkspace)
            {
                launchHandler = Dazzle.BaseClassLibrary.ConnectionLease.LaunchHandler.GetLaunchHandler(resourceId);
            }

            // Runs after the progress UI update; if no handler exists for resourceId, the launch
            // request is dropped without a trace.
            if (shouldInitiateCRDLaunch && launchHandler != null)
            {
                Tracer.ConnectionLeasing.Trace(correlationId + ":Raising an event to initiate ICA Launch");
                Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs argument = new Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs();
                argument.launchType = Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs.LaunchTypeEvent.CRDLaunchCompleted;
                argument.errorCode = errorId.ToString();
                launchHandler.RaiseEvent(argument);
            }

            // Reached only from LeaseLaunchFailed with errorId 3006; the argument still carries
            // that error code as text.
            if (shouldReconnectWorkspace && launchHandler != null)
            {
                Tracer.ConnectionLeasing.Trace(correlationId + ":Raising an event to initiate reconnect to workspace");
                Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs argument = new Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs();
                argument.launchType = Dazzle.BaseClassLibrary.ConnectionLease.LaunchTypeEventArgs.LaunchTypeEvent.CRDLaunchFailedInvalidSession;
                argument.errorCode = errorId.ToString();
                launchHandler.RaiseEvent(argument);
            }
        }
        #endregion OnConnectionLeaseEvent

        #region OnAADSSOnEvent
        /// <summary>
        /// Builds the argument from the device ID and session ID for every event, then acts only on
        /// two event IDs; for any other ID a registered launch handler stays registered.
        /// </summary>
        public void OnAADSSOnEvent(IntPtr CCMAzureADSSOnEventContext,
            [In, MarshalAs(UnmanagedType.I4)] Int32 CLSessionID,
            [In, MarshalAs(UnmanagedType.I4)] Int32 CCMSessionID,
            [In, MarshalAs(UnmanagedType.U4)] CCMClientAADSSOEventID CCMAzureADSSOnEventID,
            [In, MarshalAs(UnmanagedType.I4)] Int32 errorCode,
            string pAzureDeviceId)
        {
            BaseClassLibrary.AADSSO.AADSSOCCMEventArgs eventArgs = new BaseClassLibrary.AADSSO.AADSSOCCMEventArgs(pAzureDeviceId, CCMSessionID);
            // The device ID is written to the trace as received.
            Tracer.AADSSO.Trace($"OnAADSSOnEvent() called. CCMSessionID:{CCMSessionID}, CCMClientAADSSOEventID:{CCMAzureADSSOnEventID}, errorCode:{errorCode}, AzureDeviceID:{pAzureDeviceId}.");
            switch (CCMAzureADSSOnEventID)
            {
                case CCMClientAADSSOEventID.CCMAzureADEvent_ReadyForAADSSOnInfo:
                    // Pops the handler registered for this session and raises the event on it;
                    // with no handler the null-conditional call does nothing.
                    BaseClassLibrary.AADSSO.CcmLaunchHandler receiver = BaseClassLibrary.AADSSO.CcmLaunchHandler.PopCcmLaunchHandler(CCMSessionID);
                    Tracer.AADSSO.Trace("CCMAzureADEvent_ReadyForAADSSOnInfo event received. OnAADSSOn event raised");
                    receiver?.RaiseEvent(eventArgs);
                    break;

                case CCMClientAADSSOEventID.CCMAzureADEvent_HostSSOnUnsupported:
                    // Pops the handler and drops it, so a later ready event for this session finds
                    // nothing to raise.
                    BaseClassLibrary.AADSSO.CcmLaunchHandler.PopCcmLaunchHandler(CCMSessionID);
                    Tracer.AADSSO.Trace("Host doesn't support AAD SSO");
                    break;
            }
        }
        #endregion

        #region CCMSubscribeConnectionEvents
        /// <summary>
        /// Like the other subscribe wrappers, the native result is only traced, so a failed
        /// registration cannot be seen by the caller.
        /// </summary>
        public void CCMSubscribeConnectionEvents(Delegate onClientEventsCallBackFC, IntPtr pContext)
        {
            Int32 res = UnsafeNativeMethods.CCMSubscribeConnectionEvents(
                            onClientEventsCallBackFC,
                            pContext);
            Tracer.Misc.Trace($"CCMSubscribeConnectionEvents Result {res}");
        }

        /// <summary>
        /// Native result is traced, not returned; SubscribeCLEvent ignores the outcome.
        /// </summary>
        public void CCMSubscribeConnectionLeaseEvents(Delegate onConnectionLeaseEventsCallBackFC, IntPtr pContext)
        {
            Int32 res = UnsafeNativeMethods.CCMSubscribeConnectionLeaseEvents(
                            onConnectionLeaseEventsCallBackFC,
                            pContext);
            Tracer.Misc.Trace($"CCMSubscribeConnectionLeaseEvents Result {res}");
        }


        /// <summary>
        /// Traced to the AADSSO tracer rather than Misc, unlike the other wrappers.
        /// </summary>
        public void CCMSubscribeAzureADSSOnEvents(Delegate onAzureADSSOOnEventsCallBackFC, IntPtr pContext)
        {

            Int32 res = UnsafeNativeMethods.CCMSubscribeAzureADSSOnEvents(
                            onAzureADSSOOnEventsCallBackFC,
                            pContext);
            Tracer.AADSSO.Trace($"CCMSubscribeAzureADSSOnEvents Result {res}");
        }
        #endregion CCMSubscribeConnectionEvents

        #region OnSessionSharingEvents Methods
        /// <summary>
        /// Sets the sharing flag through its property and traces the transaction ID, both session
        /// IDs and the raw event ID; the event ID is an int here rather than an enum.
        /// </summary>
        public void OnSessionSharingEvent(
            IntPtr CCMSessionSharingEventContext,
            string TransactionId,
            int CCMSessionID1,
            int CCMSessionID2,
            int EventID
            )
        {
            SessionShareingEventReceived = true;
            Tracer.Launch.Trace("In the OnSessionSharingEvents call....");
            Tracer.Launch.Trace("Transaction ID: {0}", TransactionId);
            Tracer.Launch.Trace("Session 1 ID: {0}", CCMSessionID1);
            Tracer.Launch.Trace("Session 2 ID: {0}", CCMSessionID2);
            Tracer.Launch.Trace("CCMSessionSharingEventID: {0}", EventID);
            GC.KeepAlive(CCMSessionSharingEventContext);

            return;
        }

        #endregion OnSessionSharingEvents Methods

        #region CCMSubscribeSessionSharingEvents Methods
        /// <summary>
        /// Result traced only; callers get no indication of failure.
        /// </summary>
        public void CCMSubscribeSessionSharingEvents(Delegate onSessionSharingEventsCallBackFC, IntPtr pContext)
        {
            Int32 res = UnsafeNativeMethods.CCMSubscribeSessionSharingEvents(
                            onSessionSharingEventsCallBackFC,
                            pContext);
            Tracer.Misc.Trace($"CCMSubscribeSessionSharingEvents Result {res}");
        }
        #endregion 

        #region OnSessionStateEvents Methods
        /// <summary>
        /// Records the latest session ID and a received flag for every event, logs user activity
        /// for most event IDs, ends persistent ICA tracking on Terminated and clears
        /// LaunchUtility.ReconnectionInProgress on Connected.
        /// </summary>
        public void OnSessionStateEvents(
                                IntPtr CCMSessionEventContext,
                                int CCMSessionID,
                                CCMSessionStateEventID CCMEventID
                                )
        {
            // Overwritten on every event, so after several sessions it holds only the most recent
            // session's ID.
            sessionIDFromSessionEvent = CCMSessionID;
            sessionStateEventReceived = true;
            // Changes the color of the process console; nothing in this method sets it back.
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            switch (CCMEventID)
            {
                case CCMSessionStateEventID.CCMSessionStateEvent_ACRReconnected:
                    Tracer.Launch.Trace("CCMSessionStateEvent_ACRReconnected recieved ....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" Network was disrupted, connected back now. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_ACRReconnectFailed:
                    Tracer.Launch.Trace("CCMSessionStateEvent_ACRReconnectFailed received....");
                    Tracer.Launch.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" Network disrupted, couldn't connect back. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_ACRReconnecting:
                    Tracer.Launch.Trace("CCMSessionStateEvent_ACRReconnecting received....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" Network disrupted, reconnecting. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_CGPDisconnect:
                    Tracer.Launch.Trace("CCMSessionStateEvent_CGPDisconnect received....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" CommonGatewayProtocol(CGP) Disconnect. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_CGPReconnect:
                    Tracer.Launch.Trace("CCMSessionStateEvent_CGPReconnect received....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" CommonGatewayProtocol(CGP) Reconnect. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_ConnectFailed:
                    Tracer.Launch.Trace("CCMSessionStateEvent_ConnectFailed received....");
                    // Connect failures, invalid licenses and published-app launch failures are
                    // logged at fatal level, logon failures and failed reconnects at error level,
                    // and user cancellation as a warning.
                    Tracer.Launch.AOLogUserActivityFatal(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" ICA session launch failed. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_Connecting:
                    Tracer.Launch.Trace("CCMSessionStateEvent_Connecting received....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" ICA session connecting. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_Displayed:
                    Tracer.Launch.Trace("CCMSessionStateEvent_Displayed received....");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_FullScreen:
                    Tracer.Launch.Trace("CCMSessionStateEvent_FullScreen received....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" FullScreen mode. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_Initialized:
                    Tracer.Launch.Trace("CCMSessionStateEvent_Initialized received....");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_InvalidLicense:
                    Tracer.Launch.Trace("CCMSessionStateEvent_InvalidLicense received....");
                    Tracer.Launch.AOLogUserActivityFatal(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" Invalid license. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_LogOn:
                    Tracer.Launch.Trace("CCMSessionStateEvent_LogOn received....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" ICA session logon was Successful. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_LogOnFailed:
                    Tracer.Launch.Trace("CCMSessionStateEvent_LogOnFailed received....");
                    Tracer.Launch.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" ICA session logon failed. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_PublishedAppLaunchFailed:
                    Tracer.Launch.Trace("CCMSessionStateEvent_PublishedAppLaunchFailed received....");
                    Tracer.Launch.AOLogUserActivityFatal(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" Published app launch failed. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_RefusedByEarlyAuthentication:
                    Tracer.Launch.Trace("CCMSessionStateEvent_RefusedByEarlyAuthentication received....");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_ResolvingApp:
                    Tracer.Launch.Trace("CCMSessionStateEvent_ResolvingApp received....");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_SeamlessMode:
                    Tracer.Launch.Trace("CCMSessionStateEvent_SeamlessMode received....");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_UserCancelled:
                    Tracer.Launch.Trace("CCMSessionStateEvent_UserCancelled received....");
                    Tracer.Launch.AOLogUserActivityWarning(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" ICA session launch was cancelled. CCMSessionId - {CCMSessionID}");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_Created:
                    Tracer.Launch.Trace("CCMSessionStateEvent_Created received ....");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_Terminated:
                    Tracer.Launch.Trace("CCMSessionStateEvent_Terminated received....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" ICA session was terminated. CCMSessionId - {CCMSessionID}");
                    // Set before the persistent ICA handler is notified.
                    sessionTerminated = true;

                    //Indicate persisting/Not Persisting
                    {
                        BaseClassLibrary.PersistentICA.PersistentICAEventArgs eventArgs = new BaseClassLibrary.PersistentICA.PersistentICAEventArgs(CCMSessionID, PersistentICAEvent.PersistentICA_NotPersisting);
                        // The handler for this session is popped, so a Terminate from
                        // OnApplicationEvents for the same session finds none afterwards and
                        // raises nothing; a missing handler makes the raise a no-op.
                        BaseClassLibrary.PersistentICA.CCMPersistentICAHandler reciever = BaseClassLibrary.PersistentICA.CCMPersistentICAHandler.PopPersistentICALaunchHandler(CCMSessionID);
                        Tracer.PersistentICA.Trace("Terminate event received. OnPersistentICA event raised");
                        reciever?.RaiseEvent(eventArgs);
                    }
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_PublishedAppLaunched:
                    Tracer.Launch.Trace("CCMSessionStateEvent_PublishedAppLaunched received....");
                    break;
                case CCMSessionStateEventID.CCMSessionStateEvent_Connected:
                    Tracer.Launch.Trace("CCMSessionStateEvent_Connected received....");
                    Tracer.Launch.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch + $" ICA session connection was successful. CCMSessionId - {CCMSessionID}");
                    sessionStateEventReceived = true;
                    // Clears the static reconnection flag only when a session reaches Connected;
                    // other events leave it as it is.
                    if (Utils.LaunchUtility.ReconnectionInProgress == true)
                    {
                        Utils.LaunchUtility.ReconnectionInProgress = false;
                    }
                    break;
            }
            // Runs for every event ID, including ones with no case in the switch.
            Tracer.Launch.Trace("CCMSessionID: {0}", CCMSessionID);
            GC.KeepAlive(CCMSessionEventContext);

            return;
        }
        #endregion OnSessionStateEvents Methods

        #region CCMSubscribeSessionStateEvents Methods
        public void CCMSubscribeSessionStateEvents(Delegate onSessionStateEventsCallBackFC, IntPtr pContext)
        {
            Int32 res = UnsafeNativeMethods.CCMSubscribeSessionStateEvents(
                            onSessionStateEventsCallBackFC,
                            pContext);
            Tracer.Misc.Trace($"CCMSubscribeSessionStateEvents Result {res}");
        }
        #endregion CCMSubscribeSessionStateEvents Methods

        #region OnApplicationEvents Methods
        /// <summary>
        /// Appends the application ID and sets the received flag for every event, traces the name
        /// and title on Launch, and on Terminate pops and notifies the persistent ICA handler for
        /// the session.
        /// </summary>
        public void OnApplicationEvents(
                        IntPtr CCMApplicationEventContext,
                        int CCMSessionID,
                        int CCMApplicationID,
                        CCMApplicationEventID CCMEventID
                      )
        {
            applicationIDFromApplicationEvent.Add(CCMApplicationID);
            applicationEventReceived = true;
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            switch (CCMEventID)
            {
                case CCMApplicationEventID.CCMApplicationEvent_Launch:
                    Tracer.Launch.Trace("CCMApplicationEvent_Launch received....");
                    CCMICAApplication application;
                    // A nonzero result skips the name and title trace; the default structure
                    // returned on failure is not used.
                    if (this.CCMGetApplicationInfo(CCMApplicationID, out application) == 0)
                    {
                        Tracer.Launch.Trace("Application Name is: {0}", application.FriendlyName);
                        Tracer.Launch.Trace("Application Title is: {0}", application.Title);
                    }

                    break;
                case CCMApplicationEventID.CCMApplicationEvent_Terminate:
                    Tracer.Launch.Trace("CCMApplicationEvent_Terminate received....");
                    //Indicate persisting/Not Persisting
                    {
                        // Keyed by session ID, not application ID, so whichever terminate arrives
                        // first, application or session, pops the handler and notifies it.
                        BaseClassLibrary.PersistentICA.PersistentICAEventArgs eventArgs = new BaseClassLibrary.PersistentICA.PersistentICAEventArgs(CCMSessionID, PersistentICAEvent.PersistentICA_NotPersisting);
                        BaseClassLibrary.PersistentICA.CCMPersistentICAHandler reciever = BaseClassLibrary.PersistentICA.CCMPersistentICAHandler.PopPersistentICALaunchHandler(CCMSessionID);
                        Tracer.PersistentICA.Trace("Terminate event received. OnPersistentICA event raised");
                        reciever?.RaiseEvent(eventArgs);
                    }
                    break;
                case CCMApplicationEventID.CCMApplicationEvent_IconChanged:
                    Tracer.Launch.Trace("CCMApplicationEvent_IconChanged received....");
                    break;
                case CCMApplicationEventID.CCMApplicationEvent_TitleChanged:
                    Tracer.Launch.Trace("CCMApplicationEvent_TitleChanged received....");
                    break;
            }
            Tracer.Launch.Trace("CCMApplicationID: {0}", CCMApplicationID);
            GC.KeepAlive(CCMApplicationEventContext);

            return;
        }

        /// <summary>
        /// A native failure returns its code with a default structure. On success the unmanaged
        /// structure is copied into a managed one and the native buffer is freed; the method then
        /// returns 0 even if the copy threw, leaving a default structure.
        /// </summary>
        public int CCMGetApplicationInfo(int applicationID, out CCMICAApplication application)
        {
            IntPtr pApplicationInfo = IntPtr.Zero;

            int result = UnsafeNativeMethods.CCMGetApplicationInfo(
                applicationID,
                out pApplicationInfo
                );
            // No buffer is freed on this path.
            if (result != 0)
            {
                application = new CCMICAApplication();
                return result;
            }

            try
            {
                application = new CCMICAApplication();
                application = (CCMICAApplication)Marshal.PtrToStructure(pApplicationInfo,
                                                   typeof(CCMICAApplication));
            }
            catch (System.Exception e)
            {
                application = new CCMICAApplication();
                Tracer.Launch.Trace("CCMGetApplicationInfo: Got the exception with {0}", e.ToString());
            }

            // Freed after the copy, whether or not the copy succeeded; the managed structure does
            // not point into this buffer afterwards.
            UnsafeNativeMethods.CCMFreeICAApplication(1, pApplicationInfo);
            return 0;
        }

        #endregion OnApplicationEvents Methods

        #region CCMSubscribeApplicationEvents Methods
        public void CCMSubscribeApplicationEvents(Delegate OnApplicationEventsCallBackFC, IntPtr pContext)
        {
            Int32 res = UnsafeNativeMethods.CCMSubscribeApplicationEvents(
                            OnApplicationEventsCallBackFC,
                            pContext);
            Tracer.Misc.Trace($"CCMSubscribeApplicationEvents Result {res}");
        }
        #endregion CCMSubscribeApplicationEvents Methods

        #region CCMLaunchApplicationViaConnectionLease Methods
        /// <summary>
        /// Copies the pairs into a pinned buffer laid out as a native array, passes the caller's
        /// session handle in through an 8-byte unmanaged slot, and on success writes the handle the
        /// native call left there back to sessionHandle. Returns the native code, or 65523 if
        /// anything throws inside the try block.
        /// </summary>
        public int CCMLaunchApplicationViaConnectionLease(int numberOfNameValuePair, NameValuePair[] nameValuePairs, ref long sessionHandle)
        {
            // Allocated before the try block and sized for one Int64, which matches the ReadInt64
            // below.
            IntPtr sessionHandlePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int64)));

            // Pin the managed memory while working with it.
            GCHandle pin = GCHandle.Alloc(new byte[(Marshal.SizeOf(typeof(NameValuePair)) * numberOfNameValuePair)], GCHandleType.Pinned);
            try
            {
                // A count larger than nameValuePairs.Length makes the loop throw, which the catch
                // turns into 65523.
                for (int i = 0; i < numberOfNameValuePair; i++)
                {
                    IntPtr unmanagedPointer;

                    // Get the unmanaged pointer into the pinned memory
                    // with the proper offset.

                    unmanagedPointer = (IntPtr)((long)pin.AddrOfPinnedObject() + Marshal.SizeOf(typeof(NameValuePair)) * i);

                    // Marshal to unmanaged
                    NameValuePair Parameters = new NameValuePair();
                    Parameters.Name = nameValuePairs[i].Name;
                    Parameters.Value = nameValuePairs[i].Value;
                    // fDeleteOld is false because the buffer starts as fresh zeroed bytes with
                    // nothing to release.
                    Marshal.StructureToPtr(Parameters, unmanagedPointer, false);
                }
                // Seeds the slot with the caller's current handle before the native call.
                Marshal.StructureToPtr(sessionHandle, sessionHandlePtr, true);

                //Add call to CCM DLL to launch app
                int res = UnsafeNativeMethods.CCMLaunchApplicationViaConnectionLeaseW(numberOfNameValuePair, pin.AddrOfPinnedObject(), sessionHandlePtr);
                // On a nonzero result both buffers are freed and sessionHandle is left unchanged.
                if (res != 0)
                {
                    // Free the allocated unmanaged memory
                    pin.Free();
                    Marshal.FreeHGlobal(sessionHandlePtr);
                    return res;
                }

                // Read only on success, after the native call has filled the slot.
                sessionHandle = Marshal.ReadInt64(sessionHandlePtr);

                // Free the allocated unmanaged memory
                pin.Free();
                Marshal.FreeHGlobal(sessionHandlePtr);

                return 0;
            }
            catch (Exception e)
            {
                // Traced under the name OnConnectionLeaseEvent although it comes from this launch
                // method.
                Tracer.ConnectionLeasing.Trace(String.Format("OnConnectionLeaseEvent: Got the exception with {0}.", e.ToString()));
                Marshal.FreeHGlobal(sessionHandlePtr);
                // Same code that Initialize returns when the native call throws.
                return 65523;
            }
        }
        #endregion CCMLaunchApplicationViaConnectionLease Methods

        /// <summary>
        /// Passes the native result through unchanged; on success the count and the native array
        /// pointer go to the caller, and this method does not free that array.
        /// </summary>
        public int CCMEnumerateApplications(out ulong numberOfApplications, out IntPtr pICAApplications)
        {
            int result = UnsafeNativeMethods.CCMEnumerateApplications(out numberOfApplications, out pICAApplications);
            if (result == 0)
                return 0;
            else
                return result;
        }

        /// <summary>
        /// Passes the native result through unchanged; the returned session array pointer goes to
        /// the caller and is not freed here.
        /// </summary>
        public int CCMEnumerateSessions(out ulong numberOfSessions, out IntPtr pICASessions)
        {
            int result = UnsafeNativeMethods.CCMEnumerateSessions(out numberOfSessions, out pICASessions);
            if (result == 0)
                return 0;
            else
                return result;
        }

        /// <summary>
        /// Takes a 64-bit session ID and returns the native result unchanged; 0 means success.
        /// </summary>
        public int CCMDisconnectSession(long sessionID)
        {
            int result = UnsafeNativeMethods.CCMDisconnectSession(sessionID);
            if (result == 0)
                return 0;
            else
                return result;
        }

        /// <summary>
        /// Passes the native result through; the parameter is named sessionID though it is passed
        /// to an application terminate call.
        /// </summary>
        public int CCMTerminateApplication(long sessionID)
        {
            int result = UnsafeNativeMethods.CCMTerminateApplication(sessionID);
            if (result == 0)
                return 0;
            else
                return result;
        }

        /// <summary>
        /// Returns the native logoff result unchanged.
        /// </summary>
        public int CCMLogoffSession(long sessionID)
        {
            int result = UnsafeNativeMethods.CCMLogoffSession(sessionID);
            if (result == 0)
                return 0;
            else
                return result;
        }

        /// <summary>
        /// Returns the native result unchanged; the ID is of the same long type as the handle
        /// returned by CCMLaunchApplicationViaConnectionLease.
        /// </summary>
        public int CCMTerminateConnectionLeaseSession(long sessionId)
        {
            int result = UnsafeNativeMethods.CCMTerminateConnectionLeaseSession(sessionId);
            if (result == 0)
                return 0;
            else
                return result;
        }
    }
}
