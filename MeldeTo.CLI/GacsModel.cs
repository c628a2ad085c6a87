/*
 * Holds the plain data of the GACS client: the handle, enumerations for store type, environment,
 * channel and sync kind, the store, user and configuration, the discovery and public documents,
 * and the result and callback types of the asynchronous calls. Stores, users and configurations
 * come from factories that return private classes behind interfaces with no setters, so what a
 * caller holds can't be changed through them. Each result type derives from GacsResultCLI, where
 * success means only that no error is set.
 */
using System;
using System.Collections.Generic;
using CtxNetworking.CLI;
using CtxUtils.CLI;

namespace MeldeTo.CLI
{
    /// <summary>
    /// Keeps the handle string as given, null included; ToString returns it, so a handle prints as
    /// its name.
    /// </summary>
    public class GacsClientHandleCLI : IGacsClientHandleCLI
    {
        public GacsClientHandleCLI(string handleString)
        {
            HandleString = handleString;
        }

        public string HandleString { get; }

        public override string ToString()
        {
            return HandleString;
        }
    }

    public enum GacsStoreTypeCLI
    {
        Cloud,
        OnPrem,
        UnifiedWorkspace,
        CustomPortal
    }

    /// <summary>
    /// Production is the first member and so the enum's default value. GacsConfigurationHelper also
    /// falls back to it when the registry value is missing or doesn't parse, just as it falls back
    /// to Default for the channel.
    /// </summary>
    public enum GacsEnvironmentCLI
    {
        Production,
        Staging,
        Development
    }

    public enum GacsChannelCLI
    {
        Default,
        Preview
    }

    public enum GacsDocumentsSyncTypeCLI
    {
        LATEST,
        Full,
        SyncRefreshDue
    }

    public interface IGacsStoreCLI
    {
        GacsStoreTypeCLI StoreType { get; }
        UrlComponentsCLI ConfigUrlComponents { get; }
        UrlComponentsCLI GatewayUrlComponents { get; }
        string DomainOverride { get; }
    }

    public interface IGacsUserCLI
    {
        string DisambiguationId { get; }
    }

    public interface IGacsConfigurationCLI
    {
        GacsEnvironmentCLI Environment { get; }
        bool HasStoreDetails { get; }
        IGacsStoreCLI StoreDetails { get; }
        IGacsUserCLI User { get; }
        GacsChannelCLI Channel { get; }
    }

    public static class GacsStoreFactoryCLI
    {
        /// <summary>
        /// Stores the arguments as given, without checking them. GacsConfigurationHelper passes a
        /// null gateway and an empty domain override for a Cloud store.
        /// </summary>
        public static IGacsStoreCLI CreateStore(GacsStoreTypeCLI storeType, UrlComponentsCLI configUrl, UrlComponentsCLI gatewayUrl, string domainOverride)
        {
            return new GacsStore { StoreType = storeType, ConfigUrlComponents = configUrl, GatewayUrlComponents = gatewayUrl, DomainOverride = domainOverride };
        }

        private class GacsStore : IGacsStoreCLI
        {
            public GacsStoreTypeCLI StoreType { get; set; }
            public UrlComponentsCLI ConfigUrlComponents { get; set; }
            public UrlComponentsCLI GatewayUrlComponents { get; set; }
            public string DomainOverride { get; set; }
        }
    }

    public static class GacsUserFactoryCLI
    {
        public static IGacsUserCLI CreateUser(string disambiguationId)
        {
            return new GacsUser { DisambiguationId = disambiguationId };
        }

        private class GacsUser : IGacsUserCLI
        {
            public string DisambiguationId { get; set; }
        }
    }

    public static class GacsConfigurationFactoryCLI
    {
        public static IGacsConfigurationCLI CreateConfiguration(GacsEnvironmentCLI environment, IGacsStoreCLI store, IGacsUserCLI user, GacsChannelCLI channel)
        {
            return new GacsConfiguration { Environment = environment, StoreDetails = store, User = user, Channel = channel };
        }

        private class GacsConfiguration : IGacsConfigurationCLI
        {
            public GacsEnvironmentCLI Environment { get; set; }
            /// <summary>
            /// Derived rather than stored, so it is false whenever StoreDetails is null, for
            /// example in a configuration created with a null store.
            /// </summary>
            public bool HasStoreDetails => StoreDetails != null;
            public IGacsStoreCLI StoreDetails { get; set; }
            public IGacsUserCLI User { get; set; }
            public GacsChannelCLI Channel { get; set; }
        }
    }

    /// <summary>One entry of a discovery document: a URL and how it is matched.</summary>
    public class GacsDiscoveryUrlCLI
    {
        public Uri Url { get; set; }
        public string Match { get; set; }
        public string SettingsAvailability { get; set; }
        public string StoreAdditionAllowType { get; set; }
    }

    public class GacsDiscoveryDocumentCLI
    {
        public string StoreAdditionAllowType { get; set; }
        public List<GacsDiscoveryUrlCLI> ServiceURLs { get; set; }
        public List<GacsDiscoveryUrlCLI> AllowedWebStoreURLs { get; set; }
        public GacsDiscoveryUrlCLI PreferredServiceUrl { get; set; }
    }

    public class GacsPublicDocumentCLI
    {
        public string SettingsPayloadString { get; set; }
        public string SettingType { get; set; }
        public bool RequiresClientAuthentication { get; set; }
        public string ObrotroCloudCustomerId { get; set; }
    }

    public class GacsResultCLI
    {
        /// <summary>
        /// Computed from Error, so a result whose Error is never set reports success, and setting
        /// any error, whatever its code, makes it a failure.
        /// </summary>
        public bool IsSuccess => Error == null;
        public ICtxErrorCLI Error { get; set; }
    }

    public class GacsFetchDiscoveryDocumentResultCLI : GacsResultCLI
    {
        public GacsDiscoveryDocumentCLI Document { get; set; }
        public IGacsClientHandleCLI ClientHandle { get; set; }
    }

    public class GacsFetchPublicDocumentResultCLI : GacsResultCLI
    {
        public GacsPublicDocumentCLI Document { get; set; }
    }

    public class GacsConfigurationResultCLI : GacsResultCLI
    {
        public IGacsClientHandleCLI Handle { get; set; }
    }

    public class GacsSyncDocumentsResultCLI : GacsResultCLI
    {
    }

    /// <summary>
    /// Callback types for the Async methods of IGacsClientService, one per result type.
    /// GacsSyncDocumentsResultCLI adds nothing of its own, so a sync reports only success or its
    /// error.
    /// </summary>
    public delegate void GacsFetchDiscoveryDocumentCallbackCLI(GacsFetchDiscoveryDocumentResultCLI result);
    public delegate void GacsFetchPublicDocumentCallbackCLI(GacsFetchPublicDocumentResultCLI result);
    public delegate void GacsConfigurationCallbackCLI(GacsConfigurationResultCLI result);
    public delegate void GacsSyncDocumentsCallbackCLI(GacsSyncDocumentsResultCLI result);

    /// <summary>Told when a sync of a configuration's documents has finished.</summary>
    public interface IGacsSyncObserverCLI
    {
        /// <summary>
        /// Takes the concrete CtxErrorCLI rather than ICtxErrorCLI, so only that class or a
        /// subclass of it can be passed.
        /// </summary>
        void OnSyncComplete(IGacsClientHandleCLI handle, CtxErrorCLI error);
    }
}
