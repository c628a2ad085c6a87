namespace AccountConfig.GACS.CommonFlow
{
    using System;
    using System.Runtime.Versioning;
    using AccountConfig.SessionRecording;
    using MeldeTo.CLI;
    using CtxUtils.CLI;
    using Dazzle;
    using Dazzle.Logger;
    using Dazzle.Model;
    using LibGacsClientService.Net;

    /// <summary>
    /// Gacs backend observer implementation.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class GacsConfigurationObserver : LibGacsClientService.Net.IGacsConfigurationObserver, MeldeTo.CLI.IGacsSyncObserverCLI
    {
        // IGacsSyncObserverCLI: every sync completion tells the GACS flow that the settings may have changed, so they are pulled again.
        // This is intentionally unconditional: an error completion re-pulls as well.
        public void OnSyncComplete(MeldeTo.CLI.IGacsClientHandleCLI handle, CtxUtils.CLI.CtxErrorCLI error)
        {
            // Any exception is caught and logged so a failure here never propagates back into the
            // sync client's callback thread.
            try
            {
                // A notification from an observer registered by an older backend generation is dropped.
                var senderGen = GacsHandleRegistry.GetObserverGeneration(handle?.HandleString);
                // A negative generation means the handle is not in the registry; such
                // notifications are still processed, only a known older generation is dropped.
                if (senderGen >= 0 && senderGen != GacsClientService.BackendGeneration)
                {
                    Tracer.GACS.InfoWithAOT(Config.SupportabilityGACS, $"GacsConfigurationObserver.OnSyncComplete: dropping stale notification (observer generation {senderGen}, live {GacsClientService.BackendGeneration}) from a leaked old-backend observer.");
                    return;
                }

                // Attribute the completion to the service record subscribed by this handle.
                string sync_completion_srid = GacsHandleRegistry.GetServiceRecordIdForHandle(handle);
                // The service record id may be null or empty if the handle was never registered;
                // it is still passed on to the logging and the config-changed call.
                if (error != null)
                {
                    Tracer.GACS.InfoWithAOT(Config.SupportabilityGACS, $"GacsConfigurationObserver.OnSyncComplete: sync completed with error for srId ({sync_completion_srid}): {error.Description}.");
                }
                else
                {
                    // Only a successful sync marks the store network-synced.
                    GacsHandleRegistry.MarkStoreSynced(sync_completion_srid);
                    Tracer.GACS.InfoWithAOT(Config.SupportabilityGACS, $"GacsConfigurationObserver.OnSyncComplete: sync completed for srId ({sync_completion_srid}).");
                }

                // Runs for both success and error completions, after the synced mark, so a
                // listener sees the store already synced on success.
                GacsCommonFlow.OnGacsConfigChanged(sync_completion_srid);
            }
            catch (Exception e)
            {
                Tracer.GACS.Error($"GacsConfigurationObserver.OnSyncComplete error: {e}.");
            }
        }

        /// <summary>
        /// Called when the default configuration handle changes; the new handle is only logged,
        /// never registered or swapped in here.
        /// </summary>
        public void OnDefaultConfigurationDidChange(MeldeTo.CLI.IGacsClientHandleCLI newHandle)
        {
            // No-op apart from logging.
            Tracer.GACS.InfoWithAOT(Config.SupportabilityGACS, $"GacsConfigurationObserver.OnDefaultConfigurationDidChange: new handle: {(newHandle != null ? newHandle.HandleString : "null")}.");
        }
    }
}
