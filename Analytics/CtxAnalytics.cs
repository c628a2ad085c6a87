using System;
using System.Linq;
using Dazzle.Logger;

namespace Analytics
{
    /// <summary>
    /// The program's usage events. There is no analytics service here: each event is written to
    /// the trace log and raised as EventLogged for the program's own listeners.
    /// </summary>
    public class CtxAnalytics : ICtxAnalytics
    {
        private static readonly TraceModule Trace = new TraceModule("Analytics");
        private static CtxAnalytics instance;

        public static event Action<string, string, string, int> EventLogged;

        public static ICtxAnalytics GetAnalytics()
        {
            return instance ?? (instance = new CtxAnalytics());
        }

        public void LogEvent(string category, string action, string label, int value = 0)
        {
            Trace.Trace("event {0}/{1}/{2} = {3}", category, action, label, value);
            EventLogged?.Invoke(category, action, label, value);
        }

        public void LogEventWithProperties(string category, string action, string label, int value, AnalyticsProperty[] properties, int propertyCount, bool sendNow)
        {
            var shown = (properties ?? new AnalyticsProperty[0]).Take(propertyCount);
            Trace.Trace("event {0}/{1}/{2} = {3} [{4}]", category, action, label, value, string.Join(", ", shown));
            EventLogged?.Invoke(category, action, label, value);
        }
    }
}
