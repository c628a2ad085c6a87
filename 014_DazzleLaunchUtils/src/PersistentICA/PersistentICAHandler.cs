using System;
using Dazzle.BaseClassLibrary.PersistentICA;

namespace Dazzle.LaunchUtils.PersistentICA
{
    /// <summary>
    /// The launcher's side of a persistent ICA launch: which resource the session belongs to and
    /// what to do when the session stops persisting.
    /// </summary>
    public class PersistentICAHandler
    {
        private readonly EventHandler<PersistentICAEventArgs> onPersistentICA;

        public PersistentICAHandler(string resourceId, string resourceName, EventHandler<PersistentICAEventArgs> onPersistentICA)
        {
            ResourceId = resourceId;
            ResourceName = resourceName;
            this.onPersistentICA = onPersistentICA;
        }

        public string ResourceId { get; }

        public string ResourceName { get; }

        public void RaiseEvent(object sender, PersistentICAEventArgs args)
        {
            onPersistentICA?.Invoke(sender, args);
        }
    }
}
