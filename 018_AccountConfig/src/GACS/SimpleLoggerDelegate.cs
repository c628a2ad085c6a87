/*
 * Forwards log callbacks from a native utility library into the app's GACS tracer, formatting each
 * as "[file:line] function: message". Fatal and error messages go to the error log, warnings go to
 * the trace only, and info, verbose and AOL messages all go to the info log, so the configured log
 * level decides which of them appear.
 */
using System.Runtime.Versioning;
using Dazzle;
using Dazzle.Logger;
using CtxUtils.CLI;

namespace AccountConfig.GACS
{
    /// <summary>
    /// GACS LogCallback Logger Implementation in C# to do CWA-style logging
    /// The Log level that we configure controls what messages are logged
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SimpleLoggerDelegate : ICtxUtilsLoggerDelegateCLI
    {
        public void LogFatal(string fileName, string functionName, string message, uint lineNumber)
        {
            Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"[{fileName}:{lineNumber}] {functionName}: {message}");
        }
        public void LogError(string fileName, string functionName, string message, uint lineNumber)
        {
            Log.LogErrorWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"[{fileName}:{lineNumber}] {functionName}: {message}");
        }
        public void LogWarning(string fileName, string functionName, string message, uint lineNumber)
        {
            // Warnings are only traced and never reach the supportability log, unlike every other
            // level here.
            Tracer.GACS.Trace($"[{fileName}:{lineNumber}] {functionName}: {message}");
        }
        public void LogInfo(string fileName, string functionName, string message, uint lineNumber)
        {
            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"[{fileName}:{lineNumber}] {functionName}: {message}");
        }
        public void LogVerbose(string fileName, string functionName, string message, uint lineNumber)
        {
            // Verbose has no separate level here and is logged the same way as info.
            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"[{fileName}:{lineNumber}] {functionName}: {message}");
        }
        public void LogAOL(string fileName, string functionName, string message, uint lineNumber)
        {
            Log.LogInfoWithAOT(Tracer.GACS, Config.SupportabilityGACS, $"[{fileName}:{lineNumber}] {functionName}: {message}");
        }
    }
}
