using System;

namespace Dazzle.Model
{
    /// <summary>
    /// Event arguments for event EventCrossProcessStoreLogOff
    /// </summary>
    public class InActivityLogOffStoreArgs : EventArgs
    {
        /// <summary>
        /// Configuration URL of the store
        /// </summary>
        public string ConfigUrl;
    }
}
