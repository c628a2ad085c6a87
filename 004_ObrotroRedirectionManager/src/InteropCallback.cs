/*
 * Holds one delegate for each of five session callbacks and fills them from either managed
 * delegates or native function pointers. The pointer overload picks the delegate type matching the
 * code, wraps the pointer with Marshal.GetDelegateForFunctionPointer, then passes the result to
 * the delegate overload, which casts it and stores it in the matching public field. Callers then
 * invoke those fields directly, passing the session's unique id.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager
{
    public class InteropCallback
    {
        #region Callback Delegates
        public delegate int Delegate_for_GetGlobalChannelNumber(uint sessionUniqueId, string channelName);

        public delegate bool Delegate_for_CreateChannelComms(uint sessionUniqueId, string channelName, string pipeName);

        public delegate bool Delegate_for_WaitForUIShowup(uint sessionUniqueId);

        public delegate bool Delegate_for_StartOrEndSeamlessModalMode(uint sessionUniqueId, bool start);

        public delegate Int64 Delegate_for_GetSessionMainWindow(uint sessionUniqueId);
        #endregion

        /// <summary>
        /// Each field stays null until RegisterCallback is called with its code, so invoking it
        /// earlier throws NullReferenceException.
        /// </summary>
        public Delegate_for_GetGlobalChannelNumber GetGlobalChannelNumber;
        public Delegate_for_CreateChannelComms CreateChannelComms;
        public Delegate_for_WaitForUIShowup WaitForUIShowup;
        public Delegate_for_StartOrEndSeamlessModalMode StartOrEndSeamlessModalMode;
        public Delegate_for_GetSessionMainWindow GetSessionMainWindow;

        /// <summary>
        /// Helper method for managers to marshal and register the native function pointer to the specified delegates
        /// </summary>
        public void RegisterCallback(InteropCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // If the code matches no case this stays null, and GetDelegateForFunctionPointer then
            // throws ArgumentNullException.
            Type delegateType = null;
            switch (code)
            {
                case InteropCallbackFunction.GetGlobalChannelNumber:
                    delegateType = typeof(Delegate_for_GetGlobalChannelNumber);
                    break;

                case InteropCallbackFunction.CreateChannelComms:
                    delegateType = typeof(Delegate_for_CreateChannelComms);
                    break;

                case InteropCallbackFunction.WaitForUIShowup:
                    delegateType = typeof(Delegate_for_WaitForUIShowup);
                    break;

                case InteropCallbackFunction.StartOrEndSeamlessModalMode:
                    delegateType = typeof(Delegate_for_StartOrEndSeamlessModalMode);
                    break;

                case InteropCallbackFunction.GetSessionMainWindow:
                    delegateType = typeof(Delegate_for_GetSessionMainWindow);
                    break;
            }

            // The wrapper takes its signature from the chosen delegate type, and the other
            // overload does the assignment, so both paths share the same field mapping.
            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, delegateType));
        }

        /// <summary>
        /// Public implementation for callback registration
        /// </summary>
        public void RegisterCallback(InteropCallbackFunction code, Delegate method)
        {
            // The method must be of exactly the delegate type for its code or the cast throws
            // InvalidCastException; a null method clears the field, an unmatched code is ignored,
            // and registering again replaces the earlier delegate.
            switch (code)
            {
                case InteropCallbackFunction.GetGlobalChannelNumber:
                    GetGlobalChannelNumber = (Delegate_for_GetGlobalChannelNumber)method;
                    break;
                case InteropCallbackFunction.CreateChannelComms:
                    CreateChannelComms = (Delegate_for_CreateChannelComms)method;
                    break;
                case InteropCallbackFunction.WaitForUIShowup:
                    WaitForUIShowup = (Delegate_for_WaitForUIShowup)method;
                    break;
                case InteropCallbackFunction.StartOrEndSeamlessModalMode:
                    StartOrEndSeamlessModalMode = (Delegate_for_StartOrEndSeamlessModalMode)method;
                    break;
                case InteropCallbackFunction.GetSessionMainWindow:
                    GetSessionMainWindow = (Delegate_for_GetSessionMainWindow)method;
                    break;
            }
        }

    }
}
