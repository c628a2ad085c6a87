using System;

namespace Shared
{
    /// <summary>
    /// "AddStore" event: a store to add, sent by another module (e.g. the workspace browser).
    /// </summary>
    public class AddStoreArgs : EventArgs
    {
        public string requestId;
        public int storeType;
        public string storeInfo;
        public string source;
        public Action<string, string> callback;
    }
}
