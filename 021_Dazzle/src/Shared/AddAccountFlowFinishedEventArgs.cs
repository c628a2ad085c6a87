using System;

namespace Shared
{
    /// <summary>"AddAccountFlowFinished" event: a store that has just been added.</summary>
    public class AddAccountFlowFinishedEventArgs : EventArgs
    {
        public string serviceRecordId;
        public string storeUrl;
        public string gacsClientHandle;
    }
}
