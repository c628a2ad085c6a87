namespace Dazzle.Model
{
    /// <summary>
    /// These are extension helpers for IResource.
    /// </summary>
    public static class IResourceExtensions
    {
        /// <summary>
        /// Returns if StateOutOfSync is required or not.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static bool IsStateOutOfSync(this IResource resource)
        {
            // The resource must not be null. Any sync result other than None means the client and
            // server state differ.
            return SyncLogic.ResolveRequiredSync(resource.State,resource.ServerState) != SyncLogic.SyncResults.None;
        }
    }
}
