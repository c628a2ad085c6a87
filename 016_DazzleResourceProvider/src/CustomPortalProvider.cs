using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;

namespace Dazzle.Model
{
    /// <summary>
    /// A custom web portal store (value isCustomPortal of its key): a store whose address is a web
    /// page rather than a store service; the settings and sign-in flows treat it apart.
    /// </summary>
    public class CustomPortalProvider : StoreProvider
    {
        public CustomPortalProvider(IGlobalState state, RegistryKey key, StoreProviderFactory factory)
            : base(state, key, factory)
        {
        }
    }
}
