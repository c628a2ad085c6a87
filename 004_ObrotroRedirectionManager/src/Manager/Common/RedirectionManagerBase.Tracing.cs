namespace Obrotro.RedirectionManager.Manager.Common
{
    using System;
    using System.Runtime.CompilerServices;
    using Obrotro.Diagnostics.Tracing;

    /// <summary>
    /// The entry/exit traces of the base class's own members (private, so that the derived managers'
    /// Trace.WriteLine calls still reach System.Diagnostics.Trace).
    /// </summary>
    public abstract partial class RedirectionManagerBase
    {
        private static class Trace
        {
            public static IDisposable Entry([CallerMemberName] string member = "")
            {
                return Log.TraceEntryExit(new TC(member));
            }
        }
    }
}
