namespace Dazzle.Logger {
    /// <summary>
    ///     The kind of a trace line. Trace is the default (0), so a kind that fails to parse
    ///     is not Info.
    /// </summary>
    public enum TraceKind {
        Trace,
        Info,
        Debug,
        Verbose,
        Result,
        Error,
        Exception,
        CompletedWithError,
        Positive,
        Extra,
        Background,
        Misc,
        Extra1,
        Extra2
    }
}
