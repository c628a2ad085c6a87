using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Tests on the subscription state that the server reports.
    /// </summary>
    public static class ServerSubscriptionStateUtils
    {
        public static bool IsSubscribed(ServerSubscriptionState state)
        {
            return state == ServerSubscriptionState.Subscribed || state == ServerSubscriptionState.SubscribedPendingUnsubscribe;
        }
    }
}
