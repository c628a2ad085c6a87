/*
 * Declares what the GACS client offers on configurations, each named by a handle. The Async
 * methods report through the callback passed in, whose result carries an Error when the call
 * fails. The other methods return bool and pass an error back through a ref argument.
 * GacsConfigurationHelper.GetConfigurationByUrl builds a configuration of the kind
 * AsyncAddConfigurationAndGetHandle takes, with the environment and channel read from the
 * registry.
 */
using System.Collections.Generic;
using CtxUtils.CLI;
using MeldeTo.CLI;

namespace LibGacsClientService.Net
{
    /// <summary>
    /// The GACS client: discovery, public settings, and configurations (one per store, named by a
    /// handle) whose setting documents it keeps in sync with the configuration service.
    /// </summary>
    public partial interface IGacsClientService
    {
        IGacsClientHandleCLI GetOrCreateDefaultHandle();
        void AsyncFetchDiscoveryDocument(string address, GacsEnvironmentCLI environment, Dictionary<string, string> httpHeaders, GacsFetchDiscoveryDocumentCallbackCLI callback);
        void AsyncFetchPublicDocument(IGacsClientHandleCLI handle, IGacsStoreCLI store, GacsChannelCLI channel, Dictionary<string, string> httpHeaders, GacsFetchPublicDocumentCallbackCLI callback);
        void AsyncFinalizeConfigurationAndGetHandle(IGacsClientHandleCLI handle, IGacsStoreCLI store, IGacsUserCLI user, GacsConfigurationCallbackCLI callback);
        void AsyncAddConfigurationAndGetHandle(IGacsConfigurationCLI configuration, GacsConfigurationCallbackCLI callback);
        void AsyncAddHybridConfigurationFromJsonAndGetHandle(string payload, IGacsUserCLI user, GacsChannelCLI channel, GacsEnvironmentCLI environment, Dictionary<string, string> httpHeaders, GacsConfigurationCallbackCLI callback);
        void AsyncSyncDocuments(IGacsClientHandleCLI handle, GacsDocumentsSyncTypeCLI syncType, GacsSyncDocumentsCallbackCLI callback);
        /// <summary>
        /// The error arguments are ref rather than out, so the caller must pass a variable that is
        /// already assigned; null is enough.
        /// </summary>
        bool RemoveAndDeleteGacsConfiguration(IGacsClientHandleCLI handle, ref ICtxErrorCLI error);
        bool AddConfigurationObserver(IGacsClientHandleCLI handle, IGacsConfigurationObserver observer, ref ICtxErrorCLI error);
        bool RemoveConfigurationObserver(IGacsClientHandleCLI handle, IGacsConfigurationObserver observer, ref ICtxErrorCLI error);
        bool IsPublicSettingsConfigured(IGacsClientHandleCLI handle, ref ICtxErrorCLI error);
    }
}
