/*
 * Implements the CtxUtils logger delegate interface by forwarding each call to the AccountConfig
 * tracer, formatting it as a "GACS" severity tag followed by [file:line] function: message. Fatal
 * and error calls go to Error, while warning, info, verbose and AOL all go to Trace, so their
 * severity survives only in the message text.
 */
using CtxUtils.CLI;
using Dazzle.Logger;

namespace AccountConfig
{
    /// <summary>
    /// Simple logger delegate implementation that redirects GACS logging to our internal logging system
    /// </summary>
    public class SimpleLoggerDelegate : ICtxUtilsLoggerDelegateCLI
    {
        /// <summary>
        /// Fatal gets no handling beyond its tag: it is logged exactly like an error and execution
        /// continues.
        /// </summary>
        public void LogFatal(string fileName, string functionName, string message, uint lineNumber)
        {
            Tracer.AccountConfig.Error($"GACS FATAL [{fileName}:{lineNumber}] {functionName}: {message}");
        }

        public void LogError(string fileName, string functionName, string message, uint lineNumber)
        {
            Tracer.AccountConfig.Error($"GACS ERROR [{fileName}:{lineNumber}] {functionName}: {message}");
        }

        public void LogWarning(string fileName, string functionName, string message, uint lineNumber)
        {
            // Warnings drop to Trace level, so filters keyed on Error will not surface them.
            Tracer.AccountConfig.Trace($"GACS WARNING [{fileName}:{lineNumber}] {functionName}: {message}");
        }

        public void LogInfo(string fileName, string functionName, string message, uint lineNumber)
        {
            Tracer.AccountConfig.Trace($"GACS INFO [{fileName}:{lineNumber}] {functionName}: {message}");
        }

        public void LogVerbose(string fileName, string functionName, string message, uint lineNumber)
        {
            Tracer.AccountConfig.Trace($"GACS VERBOSE [{fileName}:{lineNumber}] {functionName}: {message}");
        }

        public void LogAOL(string fileName, string functionName, string message, uint lineNumber)
        {
            Tracer.AccountConfig.Trace($"GACS AOL [{fileName}:{lineNumber}] {functionName}: {message}");
        }
    }
}
