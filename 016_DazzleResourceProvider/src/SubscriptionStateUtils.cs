using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Tests on the client's subscription state of a resource.
    /// </summary>
    public static class SubscriptionStateUtils
    {
        public static bool IsLogicallySubscribed(SubscriptionState state)
        {
            return (state & SubscriptionState.LogicallyGot) != 0;
        }

        public static bool IsDisabled(SubscriptionState state)
        {
            return (state & (SubscriptionState.DisabledApp | SubscriptionState.DisabledProvider)) != 0;
        }

        /// <summary>
        /// A request to the server is still pending: adding, removing, cancelling or updating.
        /// </summary>
        public static bool IsATranssitionState(SubscriptionState state)
        {
            return (state & (SubscriptionState.Adding | SubscriptionState.Removing | SubscriptionState.RequestCancel | SubscriptionState.UpdateSelected)) != 0;
        }
    }
}
