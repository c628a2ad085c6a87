using MeldeTo.CLI;

namespace LibGacsClientService.Net
{
    /// <summary>Told when the GACS client's default configuration changes.</summary>
    public interface IGacsConfigurationObserver
    {
        void OnDefaultConfigurationDidChange(IGacsClientHandleCLI newHandle);
    }
}
