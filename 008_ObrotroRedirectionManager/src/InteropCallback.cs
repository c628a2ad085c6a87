using System;
using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager
{
    /// <summary>
    /// Holds the host's native callbacks for one client as delegate fields; each stays null until
    /// its code is registered, so callers must check before invoking.
    /// </summary>
    public class InteropCallback
    {
        /// <summary>
        /// The class will do nothing if VC already exists
        /// </summary>
        /// <param name="sessionUniqueId">
        /// uint associated with a session, supplied by ICA Client
        /// </param>
        /// <param name="channelName">
        /// 7 character VC channel name, such as CTXANNO
        /// </param>
        /// <param name="pipeName">
        /// The name of the pipe to connect to if created
        /// </param>
        /// <returns>
        /// True if new channel was created, false if already existed.
        /// </returns>
        public delegate bool Delegate_for_CreateChannelComms(uint sessionUniqueId, [MarshalAs(UnmanagedType.LPWStr)] string channelName, [MarshalAs(UnmanagedType.LPWStr)] string pipeName);

        /// <summary>
        /// Allow ICA Client to find out the global channel number of the pipe associated with the channel name
        /// </summary>
        /// <param name="sessionUniqueId">
        /// uint associated with a session, supplied by ICA Client
        /// </param>
        /// <param name="channelName">
        /// 7 character string (8 with NULL) such as CTXANNO
        /// </param>
        /// <returns>
        /// int.MaxValue or -1 if pipe does not exist
        /// </returns>
        public delegate int Delegate_for_GetGlobalChannelNumber(uint sessionUniqueId, [MarshalAs(UnmanagedType.LPWStr)] string channelName);

        /// <summary>
        /// Get session window.
        /// </summary>
        /// <param name="sessionUniqueId">
        /// The unique identifier.
        /// </param>
        /// <returns>
        /// The System.Int64.
        /// </returns>
        public delegate long Delegate_for_GetSessionMainWindow(uint sessionUniqueId);

        /// <summary>
        /// Start or end seamless mode.
        /// </summary>
        /// <param name="sessionUniqueId">Session handle</param>
        /// <param name="start">
        /// TRUE start
        /// FALSE end
        /// </param>
        /// <returns>True is successful</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool Delegate_for_StartOrEndSeamlessModalMode(uint sessionUniqueId, bool start);

        /// <summary>
        /// Wait for the client UI to have shown up.
        /// </summary>
        /// <param name="sessionUniqueId">
        /// Session handle
        /// </param>
        /// <returns>
        /// True if connected
        /// </returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool Delegate_for_WaitForUIShowup(uint sessionUniqueId);

        /// <summary>
        /// Null until RegisterCallback is called with GetGlobalChannelNumber.
        /// </summary>
        public Delegate_for_GetGlobalChannelNumber GetGlobalChannelNumber = null;

        public Delegate_for_CreateChannelComms CreateChannelComms = null;

        public Delegate_for_WaitForUIShowup WaitForUIShowup = null;

        public Delegate_for_StartOrEndSeamlessModalMode StartOrEndSeamlessModalMode = null;

        public Delegate_for_GetSessionMainWindow GetSessionMainWindow = null;

        /// <summary>
        /// Wraps a raw native function pointer in the managed delegate type matching the code, then
        /// stores it through the Delegate overload.
        /// </summary>
        public void RegisterCallback(InteropCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Stays null for a code not listed below, and GetDelegateForFunctionPointer then
            // throws ArgumentNullException instead of storing anything.
            Type dType = null;

            switch (code)
            {
                case InteropCallbackFunction.GetGlobalChannelNumber:
                    dType = typeof(Delegate_for_GetGlobalChannelNumber);
                    break;
                case InteropCallbackFunction.CreateChannelComms:
                    dType = typeof(Delegate_for_CreateChannelComms);
                    break;
                case InteropCallbackFunction.WaitForUIShowup:
                    dType = typeof(Delegate_for_WaitForUIShowup);
                    break;
                case InteropCallbackFunction.StartOrEndSeamlessModalMode:
                    dType = typeof(Delegate_for_StartOrEndSeamlessModalMode);
                    break;
                case InteropCallbackFunction.GetSessionMainWindow:
                    dType = typeof(Delegate_for_GetSessionMainWindow);
                    break;
            }

            // The pointer must stay valid for as long as the delegate is used; the marshaller only
            // wraps it and does not own the native function.
            this.RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, dType));
        }

        /// <summary>
        /// Stores an already managed delegate; the cast throws InvalidCastException if its type
        /// does not match the code.
        /// </summary>
        public void RegisterCallback(InteropCallbackFunction code, Delegate method)
        {
            // An unlisted code falls through and leaves every field unchanged.
            switch (code)
            {
                case InteropCallbackFunction.GetGlobalChannelNumber:
                    this.GetGlobalChannelNumber = (Delegate_for_GetGlobalChannelNumber)method;
                    break;
                case InteropCallbackFunction.CreateChannelComms:
                    this.CreateChannelComms = (Delegate_for_CreateChannelComms)method;
                    break;
                case InteropCallbackFunction.WaitForUIShowup:
                    this.WaitForUIShowup = (Delegate_for_WaitForUIShowup)method;
                    break;
                case InteropCallbackFunction.StartOrEndSeamlessModalMode:
                    this.StartOrEndSeamlessModalMode = (Delegate_for_StartOrEndSeamlessModalMode)method;
                    break;
                case InteropCallbackFunction.GetSessionMainWindow:
                    this.GetSessionMainWindow = (Delegate_for_GetSessionMainWindow)method;
                    break;
            }
        }
    }
}
