namespace Dazzle.Logger.CDF {
    /// <summary>
    ///     Categories of the user-activity (AOT) log entries.
    /// </summary>
    public static class CdfTrace {
        public enum Category {
            Info,
            Action,
            Warning,
            Error,
            Fatal
        }
    }
}
