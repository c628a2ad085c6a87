using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Lanrora.Launcher.WorkspaceBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dazzle
{
    /// <summary>
    /// The Enterprise Browser's workspace calls, done by the program's own classes: the stores'
    /// resources and icons from the providers, launches through the launcher, log off and store
    /// deletion. Calls with a request id answer through the handler's callback dispatcher.
    /// </summary>
    public class CebWSUIHandler : ICebWSUIHandler
    {
        private readonly GlobalState state;
        private readonly AccountHost host;
        private readonly SendCebWSUICallbackDispatcher reply;

        public CebWSUIHandler(GlobalState state, AccountHost host, SendCebWSUICallbackDispatcher reply)
        {
            this.state = state;
            this.host = host;
            this.reply = reply;
        }

        private IProvider FindStore(string storeUrl)
        {
            return state.Providers.FirstOrDefault(p => string.Equals(p.ConfigURL, storeUrl, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// iconId is the resource's RID; the answer is the file URI of its largest icon, taken from
        /// the image cache or else from its store.
        /// </summary>
        public void GetFileUri(string requestId, string iconId)
        {
            IResource resource = state.Resources.FirstOrDefault(r => r.RID == iconId);
            (resource as ResourceImageCacheBase)?.LazyGetIcons();
            string file = resource == null ? null
                : new[] { resource.ImageFile256, resource.ImageFile48, resource.ImageFile32, resource.ImageFile16 }.FirstOrDefault(f => !string.IsNullOrEmpty(f));
            reply(requestId, JsonConvert.SerializeObject(new { iconId, fileUri = file == null ? null : new Uri(file).AbsoluteUri }));
        }

        /// <summary>
        /// wsuiJsonParams names the resource ({"resourceId": its RID, id at the store or name});
        /// the launcher launches it as the launch job does. The answer carries the callback id and
        /// the launch result.
        /// </summary>
        public void LaunchResource(string requestId, string callbackId, string wsuiJsonParams, string storeUrl)
        {
            IProvider provider = FindStore(storeUrl);
            string resourceId = (string)JObject.Parse(wsuiJsonParams ?? "{}")["resourceId"];
            string result = provider == null ? "StoreNotFound"
                : Program.Launch(state, provider, resourceId, string.Empty, string.Empty).ToString();
            Tracer.CEB.Trace("Launch of {0} from {1} for the browser: {2}", resourceId, storeUrl, result);
            reply(requestId, JsonConvert.SerializeObject(new { callbackId, resourceId, result }));
        }

        /// <summary>
        /// The store's resources: fetched from its server unless preferCached and a list is at hand.
        /// </summary>
        public void EnumerateResources(string requestId, string storeUrl, bool preferCached)
        {
            IProvider provider = FindStore(storeUrl);
            if (provider == null)
            {
                reply(requestId, JsonConvert.SerializeObject(new { storeUrl, error = "Store not found" }));
                return;
            }

            if (!preferCached || !state.Resources.Any(r => r.Provider == provider))
            {
                Refresh(state, provider);
            }

            var resources = state.Resources.Where(r => r.Provider == provider).OrderBy(r => r.DisplayOrder).Select(r => new
            {
                id = r.RID,
                name = r.FriendlyName,
                description = r.Description,
                type = r.ResourceType.ToString(),
                categories = r.PublishedCategories
            }).ToList();
            reply(requestId, JsonConvert.SerializeObject(new { storeUrl, resources }));
        }

        /// <summary>
        /// Signs the user out of the store; false when no store has that URL.
        /// </summary>
        public bool LogOffFromBrowser(string storeUrl)
        {
            IProvider provider = FindStore(storeUrl);
            if (provider == null)
            {
                return false;
            }

            provider.FlushCredentials(false);
            return true;
        }

        /// <summary>
        /// Removes the store as the account side removes an account (signed out, its settings
        /// state dropped, then deleted).
        /// </summary>
        public bool DeleteStore(IProvider provider)
        {
            host.RemoveStore(provider);
            return true;
        }

        /// <summary>
        /// Refreshes one store from its server; when the server cannot be reached its list stays
        /// as it was (from the disk cache).
        /// </summary>
        public static void Refresh(IGlobalState state, IProvider provider)
        {
            List<IResource> local = state.Resources.Where(r => r.Provider == provider).ToList();
            try
            {
                provider.RefreshResources(local, RefreshMode.Forced, false, null, UserIntent.Refresh);
                provider.CacheResourceList(true, state.Resources.Where(r => r.Provider == provider));
            }
            catch (CommsError e)
            {
                Tracer.CEB.Trace("Store {0} not reached: {1}", provider.ConfigURL, e.Message);
            }
        }
    }
}
