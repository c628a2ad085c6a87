/*
 * Builds providers from the registry: Load reads one from a key, and Create makes one under a
 * parent key, with its optional flags and endpoints defaulting to false or empty.
 * ValidateURLEnteredByUser returns a ValidateURLStatus, plus the URL it actually validated through
 * an out parameter.
 */
using Microsoft.Win32;

namespace Dazzle.Model
{
	public interface IProviderFactory
	{
		IProvider Load(IGlobalState state, RegistryKey key);
		IProvider Create(IGlobalState state,
						 RegistryKey parentKey,
						 string name,
						 string configURL,
						 string fromAdmin,
						 bool isCloudAccount = false,
						 bool isCustomPortal = false,
						 bool isDiscoveredByEmail = false,
						 string email = "",
						 string publicGACSEndpoint = "",
						 string privateGACSEndpoint = "",
						 string gacsStoreAdditionAllowedType = "");
		bool ValidateURLFormat(string configURL);
		ValidateURLStatus ValidateURLEnteredByUser(string configURL, out string actualURLValidated, bool useNetwork);
	}
}
