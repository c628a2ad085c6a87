namespace Dazzle.Launcher
{
    // This class consists of all the Information needed to be displayed in resource error
    class ErrorDisplayInfo
    {
        /// <summary>
        /// Plain settable properties with no validation. Each one stays null until it is set.
        /// </summary>
        public string ErrorMessage { get; set; }
        public string ErrorTitle { get; set; }
        public string ErrorCode { get; set; }
        public string CancellationReason { get; set; }
        public string CancellationReasonText { get; set; }
        public string Recommendation { get; set; }
        public string Remedy { get; set; }
        public string ErrorComponentName { get; set; }
        public string ComponentErrorCode { get; set; }
    }
}
