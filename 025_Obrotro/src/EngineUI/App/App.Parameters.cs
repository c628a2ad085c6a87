namespace Obrotro.EngineUI.App
{
    /// <summary>
    /// The engine UI application. Its WinUI part (window, launch) is not in this build; this part
    /// holds the launch parameters of the session that the application's classes read.
    /// </summary>
    internal static partial class App
    {
        public static AppParameters Parameters { get; set; }
    }

    /// <summary>
    /// The parameters the session was launched with.
    /// </summary>
    internal sealed class AppParameters
    {
        /// <summary>
        /// The launch transaction that telemetry events are reported under.
        /// </summary>
        public string TransactionId { get; set; }
    }
}
