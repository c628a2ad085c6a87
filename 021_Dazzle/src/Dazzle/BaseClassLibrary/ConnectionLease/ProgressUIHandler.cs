using System;
using System.Collections.Concurrent;
using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary.ConnectionLease
{
    /// <summary>
    /// The progress UI of one connection lease launch, registered by launch box id: counts the
    /// resolution events it receives and keeps the lease session id (so a cancel can end it).
    /// It stops forwarding events once its display timeout (milliseconds) has passed.
    /// </summary>
    public class ProgressUIHandler
    {
        private static readonly ConcurrentDictionary<uint, ProgressUIHandler> handlers = new ConcurrentDictionary<uint, ProgressUIHandler>();
        private readonly DateTime shownUntil;
        private uint tryCount;
        private long clSessionId;

        public event EventHandler<CLResolutionEventArgs> OnCLResolutionEvent;

        public ProgressUIHandler(int displayTimeout)
        {
            shownUntil = displayTimeout > 0 ? DateTime.Now.AddMilliseconds(displayTimeout) : DateTime.MaxValue;
        }

        public static void Add(uint launchBoxId, ProgressUIHandler handler)
        {
            handlers[launchBoxId] = handler;
        }

        public static bool Contains(uint launchBoxId)
        {
            return handlers.ContainsKey(launchBoxId);
        }

        public static ProgressUIHandler Get(uint launchBoxId)
        {
            return handlers.TryGetValue(launchBoxId, out ProgressUIHandler handler) ? handler : null;
        }

        public static void SetCLSessionId(uint launchBoxId, long clSessionId)
        {
            ProgressUIHandler handler = Get(launchBoxId);
            if (handler != null)
            {
                handler.clSessionId = clSessionId;
            }
        }

        public static long GetCLSessionId(uint launchBoxId)
        {
            return Get(launchBoxId)?.clSessionId ?? 0;
        }

        /// <summary>
        /// How many resolution events this launch has received so far.
        /// </summary>
        public uint GetCLResolutionTryCount()
        {
            return tryCount;
        }

        public void RaiseEvent(CLResolutionEventArgs args)
        {
            tryCount++;
            if (DateTime.Now > shownUntil)
            {
                Tracer.ConnectionLeasing.Trace("Progress UI timed out, resolution state {0} not shown", args.state);
                return;
            }
            OnCLResolutionEvent?.Invoke(this, args);
        }
    }
}
