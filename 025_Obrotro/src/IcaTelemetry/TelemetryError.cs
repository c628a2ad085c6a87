namespace Obrotro.IcaTelemetry
{
    /// <summary>
    /// Status codes of the ICATelemetryWrapper exports.
    /// </summary>
    internal enum TelemetryError : int
    {
        TELEMETRY_ERROR_SUCCESS = 0,
        TELEMETRY_ERROR_FAILURE = 1,
    }
}
