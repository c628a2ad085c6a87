namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// A resource whose icons are fetched from its store and kept in the image cache.
    /// </summary>
    public abstract class ResourceImageCacheBase : ResourceBase
    {
        /// <summary>
        /// Fetches the icons not in the image cache yet.
        /// </summary>
        public abstract void LazyGetIcons();
    }
}
