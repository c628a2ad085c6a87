namespace Dazzle.Logger {
    using System;

    /// <summary>
    ///     Writes user-activity (AOT) log lines through a given trace module.
    /// </summary>
    public static class Log {
        public static void LogInfoWithAOT(TraceModule module, string supportability, string message) {
            module.LogInfoWithAOT(supportability, message);
        }

        public static void LogErrorWithAOT(TraceModule module, string supportability, string message, Exception exception = null) {
            module.LogErrorWithAOT(supportability, message, exception);
        }
    }
}
