using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Sets and clears single flags of a resource's subscription state.
    /// </summary>
    public static class ResourceSubscriptionStateUtils
    {
        public static void SetFlag(IResource resource, SubscriptionState flag)
        {
            resource.State |= flag;
        }

        public static void ClearFlag(IResource resource, SubscriptionState flag)
        {
            resource.State &= ~flag;
        }
    }
}
