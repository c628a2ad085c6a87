using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary.Helper.Diagnostics
{
    /// <summary>
    /// Marks the end of a traced call that completed without a problem.
    /// </summary>
    public static class ProblemReporter
    {
        public static void CallComplete()
        {
            Tracer.Misc.Trace(TraceKind.Result, "Call completed without problem");
        }
    }
}
