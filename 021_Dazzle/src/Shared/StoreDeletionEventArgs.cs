using System;

namespace Shared
{
    /// <summary>"StoreDeletion" event: a store being deleted.</summary>
    public class StoreDeletionEventArgs : EventArgs
    {
        public string serviceRecordId;
        public string storeUrl;
    }
}
