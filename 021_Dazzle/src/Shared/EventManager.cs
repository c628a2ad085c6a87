using System;
using System.Collections.Generic;
using Dazzle.Logger;

namespace Shared
{
    /// <summary>
    /// Program-wide named events: modules register handlers by event name, and any module sends an
    /// event by name to all handlers registered for it.
    /// </summary>
    public static class EventManager
    {
        private static readonly Dictionary<string, List<EventHandler>> handlers = new Dictionary<string, List<EventHandler>>();
        private static readonly object sync = new object();

        public static void Register(string eventName, EventHandler handler)
        {
            lock (sync)
            {
                if (!handlers.TryGetValue(eventName, out var list))
                {
                    list = new List<EventHandler>();
                    handlers[eventName] = list;
                }
                list.Add(handler);
            }
        }

        public static void Register(IEnumerable<string> eventNames, EventHandler handler)
        {
            foreach (var eventName in eventNames)
            {
                Register(eventName, handler);
            }
        }

        public static void Unregister(string eventName, EventHandler handler)
        {
            lock (sync)
            {
                if (handlers.TryGetValue(eventName, out var list))
                {
                    list.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Calls every handler of the event in registration order; a handler that throws is traced
        /// and the others still run.
        /// </summary>
        public static void SendEvent(string eventName, object sender, EventArgs args)
        {
            EventHandler[] toCall;
            lock (sync)
            {
                if (!handlers.TryGetValue(eventName, out var list))
                {
                    return;
                }
                toCall = list.ToArray();
            }
            foreach (var handler in toCall)
            {
                try
                {
                    handler(sender, args);
                }
                catch (Exception ex)
                {
                    Tracer.Misc.Error(ex, "Handler of event {0} failed", eventName);
                }
            }
        }
    }
}
