using System;
using System.Collections.Generic;
using System.Xml;
using Dazzle.DeliveryServicesClient;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// A resource listed by a store, fetched from its server or restored from the disk cache.
    /// Its icon is fetched from the store once and kept in the image cache under the store's key
    /// prefix and the icon's address.
    /// </summary>
    public sealed class StoreResource : ResourceImageCacheBase
    {
        private readonly IProvider provider;
        private readonly string rid;

        public StoreResource(IProvider provider, string storeResourceId, string name, string description, ResourceType type, string category, Uri icaLaunchUrl, Uri iconUrl)
        {
            IconUrl = iconUrl;
            this.provider = provider;
            this.rid = ResourceUtils.MakeRID(provider.ID, storeResourceId);
            IdWithinFarm = storeResourceId;
            FriendlyName = name;
            Description = description;
            ResourceType = type;
            IcaLaunchUrl = icaLaunchUrl;
            Recommended = RecommendedMode.Normal;
            ServerState = ServerSubscriptionState.NotSpecified;
            ShowOnStartmenu = true;
            if (!string.IsNullOrEmpty(category))
            {
                PublishedCategories.Add(category);
            }
        }

        /// <summary>
        /// Maps the store's description of a resource; an unknown type counts as an application.
        /// </summary>
        public static StoreResource FromStore(IProvider provider, StoreResourceData data)
        {
            if (!Enum.TryParse(data.Type, true, out ResourceType type) || type == ResourceType.None)
            {
                type = ResourceType.Application;
            }

            return new StoreResource(provider, data.Id, data.Name, data.Description, type, data.Category, data.IcaLaunchUrl, data.IconUrl)
            {
                ContentAddress = data.Url,
                ResourceKey = data.ResourceKey,
                LaunchPreference = data.LaunchPreference,
                LeaseSupported = data.LeaseSupported
            };
        }

        public Uri IconUrl { get; }

        /// <summary>
        /// Takes the icon from the image cache, or from the store when the cache lacks it; a
        /// resource without an icon, or whose store cannot be reached, keeps none.
        /// </summary>
        public override void LazyGetIcons()
        {
            if (ImageFile32 != null || IconUrl == null || !(provider is StoreProvider store))
            {
                return;
            }

            string key = store.IconKeyPrefix + ImageFileCache.GetKey(IconUrl.ToString());
            if (!ImageFileCache.Get(key, out string path))
            {
                byte[] png;
                try
                {
                    png = store.GetIcon(IconUrl);
                }
                catch (CommsError e)
                {
                    // No icon while the store cannot be reached; the next call tries again.
                    store.TraceModule.UninterestingError(e, "No icon for {0}", RID);
                    return;
                }

                if (png == null)
                {
                    return;
                }

                path = ImageFileCache.Put(key, png);
            }

            ImageFile16 = ImageFile32 = ImageFile48 = ImageFile256 = path;
        }

        public override string RID => rid;

        public override IProvider Provider => provider;

        public override bool HaveSuitableClient => true;

        public override string ExtensionClientTypes => null;

        public override IEnumerable<string> FileExtensions => null;

        public override string ToString()
        {
            return "StoreResource(" + RID + ")";
        }

        public override void DbDumpChild(XmlElement parent, string options)
        {
            DbDumpSelf(Utils.AppendChild(parent, "StoreResource"), options);
        }
    }
}
