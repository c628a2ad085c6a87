using System;
using System.Security.Principal;
using CtxNetworking.CLI;
using CtxUtils.CLI;
using MeldeTo.CLI;
using Microsoft.Win32;

namespace LibGacsClientService.Net
{
    /// <summary>
    /// Settings of the GACS client, read from Software\Obrotro\GACS (user key first, then machine):
    /// ServiceUrl (the configuration service), Environment, Channel.
    /// </summary>
    public static class GacsConfigurationHelper
    {
        public const string KeyPath = @"Software\Obrotro\GACS";
        /// <summary>The configuration service's address (value ServiceUrl); null when none is set.</summary>
        public static string ServiceUrl
        {
            get
            {
                var url = ReadSetting("ServiceUrl");
                return string.IsNullOrWhiteSpace(url) ? null : url.TrimEnd('/') + "/";
            }
        }

        public static GacsEnvironmentCLI ResolveGacsEnvironment(ICtxUtilsLoggerDelegateCLI logger)
        {
            return Enum.TryParse(ReadSetting("Environment"), true, out GacsEnvironmentCLI env) ? env : GacsEnvironmentCLI.Production;
        }

        public static GacsChannelCLI ResolveGacsChannel(WindowsIdentity identity, ICtxUtilsLoggerDelegateCLI logger)
        {
            return Enum.TryParse(ReadSetting("Channel"), true, out GacsChannelCLI channel) ? channel : GacsChannelCLI.Default;
        }

        /// <summary>Every configuration is made for one fixed user of this machine account.</summary>
        public static string GetFixedUserDisambiguationId()
        {
            return Environment.UserName;
        }

        /// <summary>A configuration for a store address with no gateway; null and an error when the URL is not absolute.</summary>
        public static IGacsConfigurationCLI GetConfigurationByUrl(string configUrl, out ICtxErrorCLI error)
        {
            error = null;
            if (!Uri.TryCreate(configUrl, UriKind.Absolute, out _))
            {
                error = new CtxErrorCLI(GacsClientService.InvalidArgumentErrorCode, "not an absolute URL: " + configUrl);
                return null;
            }
            var store = GacsStoreFactoryCLI.CreateStore(GacsStoreTypeCLI.Cloud, new UrlComponentsCLI(configUrl), null, string.Empty);
            return GacsConfigurationFactoryCLI.CreateConfiguration(ResolveGacsEnvironment(null), store, GacsUserFactoryCLI.CreateUser(GetFixedUserDisambiguationId()), ResolveGacsChannel(null, null));
        }

        private static string ReadSetting(string name)
        {
            using (var user = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                if (user?.GetValue(name) is string value)
                {
                    return value;
                }
            }
            using (var machine = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                return machine?.GetValue(name) as string;
            }
        }
    }
}
