using System;
using System.Collections.Concurrent;
using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary.AADSSO
{
    /// <summary>
    /// Waits, per session, for the session manager's Azure AD ready event; each handler is used
    /// once (popped when its event arrives).
    /// </summary>
    public class CcmLaunchHandler
    {
        private static readonly ConcurrentDictionary<int, CcmLaunchHandler> handlers = new ConcurrentDictionary<int, CcmLaunchHandler>();

        public event EventHandler OnAADSSOEvent;

        public static void Add(int ccmSessionId, CcmLaunchHandler handler)
        {
            handlers[ccmSessionId] = handler;
        }

        public static CcmLaunchHandler PopCcmLaunchHandler(int ccmSessionId)
        {
            handlers.TryRemove(ccmSessionId, out CcmLaunchHandler handler);
            return handler;
        }

        public void RaiseEvent(AADSSOCCMEventArgs args)
        {
            if (OnAADSSOEvent == null)
            {
                Tracer.AADSSO.Trace("No AAD SSO handler for CCM session {0}", args.CcmSessionId);
                return;
            }
            OnAADSSOEvent(this, args);
        }
    }
}
