using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle
{
    /// <summary>
    /// Settings and store property names of the Enterprise Browser channel.
    /// </summary>
    public static partial class Config
    {
        // Names of the store properties (IProvider.GetProperty) the browser's store data reads.
        public const string propertyCustomerId = "CustomerId";
        public const string propertyOidcConfiguration = "OidcConfiguration";
        public const string propertyAcrValues = "AcrValues";
        public const string propertyPromptLoginEnabled = "PromptLoginEnabled";

        /// <summary>
        /// Port on 127.0.0.1 of the channel the Enterprise Browser connects to (value
        /// EnterpriseBrowserPort; 0 or missing: the channel is not opened).
        /// </summary>
        public static int EnterpriseBrowserPort => ReadInt("EnterpriseBrowserPort", 0);

        /// <summary>
        /// Domains of the identity providers whose cookies the browser gets at its start (value
        /// IdentityProvidersToSync: a multi-string, or one string of comma-separated domains).
        /// </summary>
        public static IEnumerable<string> IdentityProvidersToSync
        {
            get
            {
                object value = ReadValue("IdentityProvidersToSync");
                IEnumerable<string> domains = value as string[] ?? (value?.ToString() ?? string.Empty).Split(',');
                return domains.Select(d => d.Trim()).Where(d => d.Length > 0).ToList();
            }
        }
    }
}
