/*
 * Receives callbacks through the _IICAClientEvents interface and passes each one on to its own
 * delegate field. Each interface method checks its delegate and, when one is set, calls it with
 * the same arguments in the same order. When no delegate is set, the callback returns without
 * doing anything. The internal constructor sets every delegate to null and m_dwCookie to zero, so
 * no callback reaches a handler until code inside the assembly assigns the delegates. The COM
 * attributes give COM callers no class interface, only the event interface, and hide the type in
 * the type library; the methods also depend on no particular order of callbacks.
 */
using System;
using System.Runtime.InteropServices;
namespace WFICALib
{
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed partial class _IICAClientEvents_SinkHelper : _IICAClientEvents
	{
		/// <summary>
		/// Passes the single int on unchanged. With no delegate set, the notification is dropped
		/// and the method returns normally, so whoever raised the callback never sees an error for
		/// a missing handler.
		/// </summary>
		public void OnReadyStateChange(int a)
        {
            // This null test is what makes every handler optional: invoking a null delegate field
            // would throw NullReferenceException back into the code that raised the callback.
            if(m_OnReadyStateChangeDelegate != null)
            {
                // If the delegate combines several handlers, they run in the order they were
                // added. An exception from any one of them skips the rest and propagates to the
                // caller of OnReadyStateChange.
                m_OnReadyStateChangeDelegate(a);
            }
        }
            /// <summary>
            /// Passes the four ints to the handler by position, a through d. Reordering them here
            /// would silently change which value each handler parameter receives.
            /// </summary>
            public void OnClick(int a, int b, int c, int d)
        {
            if(m_OnClickDelegate != null)
            {
                m_OnClickDelegate(a, b, c, d    );
            }
        }
            /// <summary>
            /// Callbacks without parameters carry no data; the handler learns only that the event
            /// happened.
            /// </summary>
            public void OnConnect()
        {
            if(m_OnConnectDelegate != null)
            {
                m_OnConnectDelegate();
            }
        }
            /// <summary>
            /// Success and failure come in as separate callbacks with separate delegates, so a
            /// handler attached only to the OnConnect delegate is not called here; each outcome
            /// needs its own assignment.
            /// </summary>
            public void OnConnectFailed()
        {
            if(m_OnConnectFailedDelegate != null)
            {
                m_OnConnectFailedDelegate();
            }
        }
            public void OnLogon()
        {
            if(m_OnLogonDelegate != null)
            {
                m_OnLogonDelegate();
            }
        }
            public void OnLogonFailed()
        {
            if(m_OnLogonFailedDelegate != null)
            {
                m_OnLogonFailedDelegate();
            }
        }
            public void OnDisconnect()
        {
            if(m_OnDisconnectDelegate != null)
            {
                m_OnDisconnectDelegate();
            }
        }
            public void OnPublishedApp()
        {
            if(m_OnPublishedAppDelegate != null)
            {
                m_OnPublishedAppDelegate();
            }
        }
            public void OnPublishedAppFailed()
        {
            if(m_OnPublishedAppFailedDelegate != null)
            {
                m_OnPublishedAppFailedDelegate();
            }
        }
            public void OnICAFile()
        {
            if(m_OnICAFileDelegate != null)
            {
                m_OnICAFileDelegate();
            }
        }
            public void OnICAFileFailed()
        {
            if(m_OnICAFileFailedDelegate != null)
            {
                m_OnICAFileFailedDelegate();
            }
        }
            public void OnInitializing()
        {
            if(m_OnInitializingDelegate != null)
            {
                m_OnInitializingDelegate();
            }
        }
            public void OnConnecting()
        {
            if(m_OnConnectingDelegate != null)
            {
                m_OnConnectingDelegate();
            }
        }
            public void OnInitialProp()
        {
            if(m_OnInitialPropDelegate != null)
            {
                m_OnInitialPropDelegate();
            }
        }
            public void OnDisconnectFailed()
        {
            if(m_OnDisconnectFailedDelegate != null)
            {
                m_OnDisconnectFailedDelegate();
            }
        }
            public void OnLogoffFailed()
        {
            if(m_OnLogoffFailedDelegate != null)
            {
                m_OnLogoffFailedDelegate();
            }
        }
            /// <summary>
            /// Passes the string on as the same reference, with no check or copy, so a null or
            /// empty string reaches the handler as it is.
            /// </summary>
            public void OnChannelDataReceived(String a)
        {
            if(m_OnChannelDataReceivedDelegate != null)
            {
                m_OnChannelDataReceivedDelegate(a);
            }
        }
            /// <summary>
            /// Passes the three ints on in the order received, with no range checks, so zero or
            /// negative values go straight to the handler.
            /// </summary>
            public void OnWindowSized(int a, int b, int c)
        {
            if(m_OnWindowSizedDelegate != null)
            {
                m_OnWindowSizedDelegate(a, b, c);
            }
        }
            public void OnWindowMoved(int a, int b, int c)
        {
            if(m_OnWindowMovedDelegate != null)
            {
                m_OnWindowMovedDelegate(a, b, c);
            }
        }
            /// <summary>
            /// Five ints go through, a through e, in the order received; the delegate must take
            /// five parameters in that order.
            /// </summary>
            public void OnWindowCreated(int a, int b, int c, int d, int e)
        {
            if(m_OnWindowCreatedDelegate != null)
            {
                m_OnWindowCreatedDelegate(a, b, c, d, e);
            }
        }
            /// <summary>
            /// Uses the same forwarding pattern as the other callbacks, with one int and no check
            /// on its value.
            /// </summary>
            public void OnWindowDestroyed(int a)
        {
            if(m_OnWindowDestroyedDelegate != null)
            {
                m_OnWindowDestroyedDelegate(a);
            }
        }
            public void OnWindowDocked()
        {
            if(m_OnWindowDockedDelegate != null)
            {
                m_OnWindowDockedDelegate();
            }
        }
            public void OnWindowUndocked()
        {
            if(m_OnWindowUndockedDelegate != null)
            {
                m_OnWindowUndockedDelegate();
            }
        }
            public void OnWindowMinimized()
        {
            if(m_OnWindowMinimizedDelegate != null)
            {
                m_OnWindowMinimizedDelegate();
            }
        }
            public void OnWindowMaximized()
        {
            if(m_OnWindowMaximizedDelegate != null)
            {
                m_OnWindowMaximizedDelegate();
            }
        }
            public void OnWindowRestored()
        {
            if(m_OnWindowRestoredDelegate != null)
            {
                m_OnWindowRestoredDelegate();
            }
        }
            public void OnWindowFullscreened()
        {
            if(m_OnWindowFullscreenedDelegate != null)
            {
                m_OnWindowFullscreenedDelegate();
            }
        }
            public void OnWindowHidden(int a)
        {
            if(m_OnWindowHiddenDelegate != null)
            {
                m_OnWindowHiddenDelegate(a);
            }
        }
            public void OnWindowDisplayed(int a)
        {
            if(m_OnWindowDisplayedDelegate != null)
            {
                m_OnWindowDisplayedDelegate(a);
            }
        }
            public void OnWindowCloseRequest()
        {
            if(m_OnWindowCloseRequestDelegate != null)
            {
                m_OnWindowCloseRequestDelegate();
            }
        }
            /// <summary>
            /// Unlike most callbacks above, the session callbacks take long values. These are
            /// passed through without narrowing, so values outside the int range reach the handler
            /// intact.
            /// </summary>
            public void OnDisconnectSessions(long a)
        {
            if(m_OnDisconnectSessionsDelegate != null)
            {
                m_OnDisconnectSessionsDelegate(a);
            }
        }
            public void OnDisconnectSessionsFailed(long a)
        {
            if(m_OnDisconnectSessionsFailedDelegate != null)
            {
                m_OnDisconnectSessionsFailedDelegate(a);
            }
        }
            public void OnLogoffSessions(long a)
        {
            if(m_OnLogoffSessionsDelegate != null)
            {
                m_OnLogoffSessionsDelegate(a);
            }
        }
            public void OnLogoffSessionsFailed(long a)
        {
            if(m_OnLogoffSessionsFailedDelegate != null)
            {
                m_OnLogoffSessionsFailedDelegate(a);
            }
        }
            /// <summary>
            /// Passes two long values on as a then b, unchanged.
            /// </summary>
            public void OnSessionSwitch(long a, long b)
        {
            if(m_OnSessionSwitchDelegate != null)
            {
                m_OnSessionSwitchDelegate(a, b);
            }
        }
            /// <summary>
            /// Mixes a long and an int; the handler receives the long first and the int second,
            /// exactly as they arrived.
            /// </summary>
            public void OnSessionEventPending(long a, int b)
        {
            if(m_OnSessionEventPendingDelegate != null)
            {
                m_OnSessionEventPendingDelegate(a, b);
            }
        }
            public void OnSessionAttach(long a)
        {
            if(m_OnSessionAttachDelegate != null)
            {
                m_OnSessionAttachDelegate(a);
            }
        }
            public void OnSessionDetach(long a)
        {
            if(m_OnSessionDetachDelegate != null)
            {
                m_OnSessionDetachDelegate(a);
            }
        }
            /// <summary>
            /// Warn and unwarn are separate callbacks with separate delegates, so a handler that
            /// needs both must be assigned to each one.
            /// </summary>
            public void OnCGPWarn()
        {
            if(m_OnCGPWarnDelegate != null)
            {
                m_OnCGPWarnDelegate();
            }
        }
            public void OnCGPUnwarn()
        {
            if(m_OnCGPUnwarnDelegate != null)
            {
                m_OnCGPUnwarnDelegate();
            }
        }
            public void OnCGPDisconnect()
        {
            if(m_OnCGPDisconnectDelegate != null)
            {
                m_OnCGPDisconnectDelegate();
            }
        }
            public void OnCGPReconnect()
        {
            if(m_OnCGPReconnectDelegate != null)
            {
                m_OnCGPReconnectDelegate();
            }
        }
            /// <summary>
            /// Reconnected, reconnect-failed and reconnecting each have their own callback and
            /// delegate; each one runs only its own handler.
            /// </summary>
            public void OnACRReconnected()
        {
            if(m_OnACRReconnectedDelegate != null)
            {
                m_OnACRReconnectedDelegate();
            }
        }
            public void OnACRReconnectFailed()
        {
            if(m_OnACRReconnectFailedDelegate != null)
            {
                m_OnACRReconnectFailedDelegate();
            }
        }
            public void OnNewDesktopInfo()
        {
            if(m_OnNewDesktopInfoDelegate != null)
            {
                m_OnNewDesktopInfoDelegate();
            }
        }
            public void OnACRReconnecting()
        {
            if(m_OnACRReconnectingDelegate != null)
            {
                m_OnACRReconnectingDelegate();
            }
        }
            /// <summary>
            /// Passes two ints on in the order received; this is the only lease callback that
            /// carries data.
            /// </summary>
            public void OnLeaseLaunchEvent(int a, int b)
        {
            if(m_OnLeaseLaunchEventDelegate != null)
            {
                m_OnLeaseLaunchEventDelegate(a, b);
            }
        }
            public void OnLeaseLaunchFailed()
        {
            if(m_OnLeaseLaunchFailedDelegate != null)
            {
                m_OnLeaseLaunchFailedDelegate();
            }
        }
            public void OnVisuallyReady()
        {
            if(m_OnVisuallyReadyDelegate != null)
            {
                m_OnVisuallyReadyDelegate();
            }
        }
            /// <summary>
            /// Uses the same check-then-invoke pattern; with no handler assigned, the notification
            /// is dropped.
            /// </summary>
            public void OnDisconnectByBroker()
        {
            if(m_OnDisconnectByBrokerDelegate != null)
            {
                m_OnDisconnectByBrokerDelegate();
            }
        }
            /// <summary>
            /// Internal, so only code in this assembly can create the helper. After construction it
            /// sends nothing to any handler until its delegate fields are assigned.
            /// </summary>
            internal _IICAClientEvents_SinkHelper()
            {
                // m_dwCookie starts at zero. None of the callback methods in this class read it.
                m_dwCookie = 0;
                // There is one delegate for each callback method, fifty in all. Setting every one
                // to null means each callback starts out as a no-op.
                m_OnReadyStateChangeDelegate = null;
                m_OnClickDelegate = null;
                m_OnConnectDelegate = null;
                m_OnConnectFailedDelegate = null;
                m_OnLogonDelegate = null;
                m_OnLogonFailedDelegate = null;
                m_OnDisconnectDelegate = null;
                m_OnPublishedAppDelegate = null;
                m_OnPublishedAppFailedDelegate = null;
                m_OnICAFileDelegate = null;
                m_OnICAFileFailedDelegate = null;
                m_OnInitializingDelegate = null;
                m_OnConnectingDelegate = null;
                m_OnInitialPropDelegate = null;
                m_OnDisconnectFailedDelegate = null;
                m_OnLogoffFailedDelegate = null;
                m_OnChannelDataReceivedDelegate = null;
                m_OnWindowSizedDelegate = null;
                m_OnWindowMovedDelegate = null;
                m_OnWindowCreatedDelegate = null;
                m_OnWindowDestroyedDelegate = null;
                m_OnWindowDockedDelegate = null;
                m_OnWindowUndockedDelegate = null;
                m_OnWindowMinimizedDelegate = null;
                m_OnWindowMaximizedDelegate = null;
                m_OnWindowRestoredDelegate = null;
                m_OnWindowFullscreenedDelegate = null;
                m_OnWindowHiddenDelegate = null;
                m_OnWindowDisplayedDelegate = null;
                m_OnWindowCloseRequestDelegate = null;
                m_OnDisconnectSessionsDelegate = null;
                m_OnDisconnectSessionsFailedDelegate = null;
                m_OnLogoffSessionsDelegate = null;
                m_OnLogoffSessionsFailedDelegate = null;
                m_OnSessionSwitchDelegate = null;
                m_OnSessionEventPendingDelegate = null;
                m_OnSessionAttachDelegate = null;
                m_OnSessionDetachDelegate = null;
                m_OnCGPWarnDelegate = null;
                m_OnCGPUnwarnDelegate = null;
                m_OnCGPDisconnectDelegate = null;
                m_OnCGPReconnectDelegate = null;
                m_OnACRReconnectedDelegate = null;
                m_OnACRReconnectFailedDelegate = null;
                m_OnNewDesktopInfoDelegate = null;
                m_OnACRReconnectingDelegate = null;
                m_OnLeaseLaunchEventDelegate = null;
                m_OnLeaseLaunchFailedDelegate = null;
                m_OnVisuallyReadyDelegate = null;
                // A callback added later needs a matching delegate field; listing it here keeps
                // the set of starting values in one place, in the same order as the methods.
                m_OnDisconnectByBrokerDelegate = null;
            }
	}
}
