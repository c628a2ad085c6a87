namespace MeldeTo.CLI
{
    /// <summary>
    /// The value of one GACS setting; SettingValue is null when the lookup failed (Error says why).
    /// </summary>
    public class GacsGetSettingResultCLI<T> : GacsResultCLI where T : struct
    {
        public T? SettingValue { get; set; }
    }
}
