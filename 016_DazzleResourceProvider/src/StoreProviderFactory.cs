/*
 * Builds store providers from registry keys. Load wraps an existing key, and Create first writes a
 * new, uniquely named subkey holding the store's values and then loads it through Load. The two
 * validation methods check a URL the user typed. The format check runs first, and a network check,
 * which asks the store for its resource list, runs only when the caller requests it.
 */
using System;
using System.Linq;
using Dazzle.DeliveryServicesClient;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Makes StoreProviders from the store keys under Software\Obrotro\Dazzle\Sites.
    /// </summary>
    public class StoreProviderFactory : IProviderFactory
    {
        public const string SitesKey = @"Software\Obrotro\Dazzle\Sites";

        public IProvider Load(IGlobalState state, RegistryKey key)
        {
            return new StoreProvider(state, key, this);
        }

        /// <summary>
        /// Writes a new store key under parentKey, named after the store (made unique), and loads
        /// it.
        /// </summary>
        public IProvider Create(IGlobalState state, RegistryKey parentKey, string name, string configURL, string fromAdmin, bool isCloudAccount = false, bool isCustomPortal = false, bool isDiscoveredByEmail = false, string email = "", string publicGACSEndpoint = "", string privateGACSEndpoint = "", string gacsStoreAdditionAllowedType = "")
        {
            // Only the name's letters and digits are kept, so "My Store!" gives "MyStore". A name
            // with none of them falls back to "Store".
            string baseId = new string(name.Where(char.IsLetterOrDigit).ToArray());
            if (baseId.Length == 0)
            {
                baseId = "Store";
            }

            string id = baseId;
            string[] existing = parentKey.GetSubKeyNames();
            // The loop appends 2, 3 and so on until no existing subkey matches, ignoring case.
            // With "MyStore" and "mystore2" already present, id becomes "MyStore2" and then
            // "MyStore3".
            for (int n = 2; existing.Contains(id, StringComparer.OrdinalIgnoreCase); n++)
            {
                id = baseId + n;
            }

            using (RegistryKey key = parentKey.CreateSubKey(id))
            {
                key.SetValue("name", name);
                key.SetValue("configUrl", configURL);
                // Each created store gets a new random service record id.
                key.SetValue("serviceRecordId", Guid.NewGuid().ToString());
                key.SetValue("configuredByAdministrator", fromAdmin ?? string.Empty);
                // The flag is written as the text "True" or "False", not as a registry number.
                key.SetValue("isDiscoveredByEmail", isDiscoveredByEmail.ToString());
                if (!string.IsNullOrEmpty(email))
                {
                    key.SetValue("userName", email);
                }

                // Load runs inside the using block, so the provider is built while the new key is
                // still open.
                return Load(state, key);
            }
        }

        public bool ValidateURLFormat(string configURL)
        {
            return Uri.TryCreate(configURL, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// With useNetwork the store's resource list is asked for as well.
        /// </summary>
        public ValidateURLStatus ValidateURLEnteredByUser(string configURL, out string actualURLValidated, bool useNetwork)
        {
            // The trimmed URL is handed back even when validation fails. A null URL stays null and
            // fails the format check.
            actualURLValidated = configURL?.Trim();
            if (!ValidateURLFormat(actualURLValidated))
            {
                return ValidateURLStatus.FormatError;
            }

            if (!useNetwork)
            {
                return ValidateURLStatus.Success;
            }

            try
            {
                var web = new AuthenticatingAuthManDeliveryWebService(AuthManager.CreateConnection(), new BasicAuthManDeliveryWebService());
                new StoreService(new Uri(actualURLValidated), web).GetResources();
                return ValidateURLStatus.Success;
            }
            catch (CommsError e) when (e.WasCertificateError)
            {
                return ValidateURLStatus.CertificateError;
            }
            catch (CommsError)
            {
                return ValidateURLStatus.ComunicationError;
            }
        }
    }
}
