using System;

namespace AccountConfig.SessionRecording
{
    /// <summary>
    /// Message received EventArgs.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// sets / gets Message string.
        /// </summary>
        public string Message { get; set; }
    }
}
