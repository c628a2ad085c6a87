namespace Dazzle.Model
{
    /// <summary>
    /// Works out what the client must ask the server so that the server's subscription state of a
    /// resource matches the client's.
    /// </summary>
    public static class SyncLogic
    {
        public enum SyncResults
        {
            /// <summary>Client and server agree.</summary>
            None,

            /// <summary>The client has (or is adding) the resource; the server must store the subscription.</summary>
            Subscribe,

            /// <summary>The client is removing or cancelling the resource; the server must drop it.</summary>
            Unsubscribe
        }

        public static SyncResults ResolveRequiredSync(SubscriptionState state, ServerSubscriptionState serverState)
        {
            if ((state & SubscriptionState.Impossible) != 0)
            {
                return SyncResults.None;
            }

            bool serverHas = serverState == ServerSubscriptionState.Subscribed
                || serverState == ServerSubscriptionState.Approved
                || serverState == ServerSubscriptionState.Pending
                || serverState == ServerSubscriptionState.RequiresApproval;
            bool clientLeaving = (state & (SubscriptionState.Removing | SubscriptionState.RequestCancel)) != 0;
            bool clientWants = (state & (SubscriptionState.LogicallyGot | SubscriptionState.Adding)) != 0 && !clientLeaving;

            if (clientWants && !serverHas)
            {
                return SyncResults.Subscribe;
            }

            return clientLeaving && serverHas ? SyncResults.Unsubscribe : SyncResults.None;
        }
    }
}
