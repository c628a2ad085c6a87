using System.Collections.Generic;
using System.Linq;
using Dazzle.Logger;

namespace Analytics
{
    /// <summary>
    /// The process's analytics: each event is written to the trace (module Misc, "Analytics"
    /// lines) and kept in order in Events; no event leaves the machine.
    /// </summary>
    public class CtxAnalytics : ICtxAnalytics
    {
        private static readonly CtxAnalytics instance = new CtxAnalytics();
        private readonly List<AnalyticsEvent> events = new List<AnalyticsEvent>();

        public static ICtxAnalytics GetAnalytics()
        {
            return instance;
        }

        /// <summary>
        /// The events logged so far in this process.
        /// </summary>
        public static IList<AnalyticsEvent> Events
        {
            get
            {
                lock (instance.events)
                {
                    return instance.events.ToList();
                }
            }
        }

        public void LogEvent(string category, string action, string label, int value = 1)
        {
            Add(new AnalyticsEvent { Category = category, Action = action, Label = label, Value = value, Properties = new AnalyticsProperty[0] });
        }

        public void LogEventWithProperties(string category, string action, string label, int value, AnalyticsProperty[] properties, int propertyCount, bool sendNow)
        {
            Add(new AnalyticsEvent { Category = category, Action = action, Label = label, Value = value, Properties = (properties ?? new AnalyticsProperty[0]).Take(propertyCount).ToArray() });
        }

        private void Add(AnalyticsEvent e)
        {
            lock (events)
            {
                events.Add(e);
            }
            Tracer.Misc.Trace("Analytics {0}/{1}/{2} = {3} {4}", e.Category, e.Action, e.Label, e.Value,
                string.Join(", ", e.Properties.Select(p => p.Name + "=" + p.Value)));
        }
    }
}
