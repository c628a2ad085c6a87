/*
 * Holds the five host-supplied callbacks that a session's managers call out through, one public
 * delegate field per COM.InteropCallbackFunction code. A native caller passes a function pointer
 * to the IntPtr overload of RegisterCallback. That overload picks the matching delegate type,
 * wraps the pointer with Marshal.GetDelegateForFunctionPointer and passes the result to the
 * Delegate overload, which managed callers can also use directly. Each field stays null until its
 * code is registered, and registering the same code again replaces the earlier delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.Manager.Common
{
    public class InteropCallback : COM.IInteropCallback
    {
        /// <summary>
        /// Data type call back functions
        /// </summary>
        public Delegate_for_GetGlobalChannelNumber GetGlobalChannelNumber;
        public Delegate_for_CreateChannelComms CreateChannelComms;
        public Delegate_for_WaitForUIShowup WaitForUIShowup;
        public Delegate_for_StartOrEndSeamlessModalMode StartOrEndSeamlessModalMode;
        public Delegate_for_GetSessionMainWindow GetSessionMainWindow;

        /// <summary>
        /// Register method.
        /// </summary>
        /// <param name="code">Enum specifying the type of callback.</param>
        /// <param name="ptrNativeFunction">Pointer to the native function.</param>
        public void RegisterCallback(COM.InteropCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Stays null for any code not listed below, and Marshal.GetDelegateForFunctionPointer
            // throws ArgumentNullException for a null type, so only these five codes can be
            // registered from a pointer.
            Type delegateTypeFromCallbackUI = null;

            switch (code)
            {
                case COM.InteropCallbackFunction.GetGlobalChannelNumber:
                    delegateTypeFromCallbackUI = typeof(Delegate_for_GetGlobalChannelNumber);
                    break;
                case COM.InteropCallbackFunction.CreateChannelComms:
                    delegateTypeFromCallbackUI = typeof(Delegate_for_CreateChannelComms);
                    break;
                case COM.InteropCallbackFunction.WaitForUIShowup:
                    delegateTypeFromCallbackUI = typeof(Delegate_for_WaitForUIShowup);
                    break;
                case COM.InteropCallbackFunction.StartOrEndSeamlessModalMode:
                    delegateTypeFromCallbackUI = typeof(Delegate_for_StartOrEndSeamlessModalMode);
                    break;
                case COM.InteropCallbackFunction.GetSessionMainWindow:
                    delegateTypeFromCallbackUI = typeof(Delegate_for_GetSessionMainWindow);
                    break;
            }

            // The native function must match the chosen delegate's signature exactly, because that
            // type decides how arguments such as the String channel and pipe names are marshalled.
            RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, delegateTypeFromCallbackUI));
        }

        /// <summary>
        /// Register method.
        /// </summary>
        /// <param name="code">Enum specifying the type of callback.</param>
        /// <param name="method">Delegate to the method.</param>
        public void RegisterCallback(COM.InteropCallbackFunction code, Delegate method)
        {
            // Each cast throws InvalidCastException if the delegate is not of the type declared
            // for that code, and a code not listed here is ignored and changes no field.
            switch (code)
            {
                case COM.InteropCallbackFunction.GetGlobalChannelNumber:
                    GetGlobalChannelNumber = (Delegate_for_GetGlobalChannelNumber)method;
                    break;
                case COM.InteropCallbackFunction.CreateChannelComms:
                    CreateChannelComms = (Delegate_for_CreateChannelComms)method;
                    break;
                case COM.InteropCallbackFunction.WaitForUIShowup:
                    WaitForUIShowup = (Delegate_for_WaitForUIShowup)method;
                    break;
                case COM.InteropCallbackFunction.StartOrEndSeamlessModalMode:
                    StartOrEndSeamlessModalMode = (Delegate_for_StartOrEndSeamlessModalMode)method;
                    break;
                case COM.InteropCallbackFunction.GetSessionMainWindow:
                    GetSessionMainWindow = (Delegate_for_GetSessionMainWindow)method;
                    break;
            }
        }

        /// <summary>
        /// These signatures are shared with the native side, and every callback takes the session's
        /// unique id as its first argument.
        /// </summary>
        public delegate Int32 Delegate_for_GetGlobalChannelNumber(Int32 sessionUniqueId, String channelName);
        public delegate Boolean Delegate_for_CreateChannelComms(Int32 sessionUniqueId, String channelName, String pipeName);
        public delegate Boolean Delegate_for_WaitForUIShowup(Int32 sessionUniqueId);
        public delegate Boolean Delegate_for_StartOrEndSeamlessModalMode(Int32 sessionUniqueId, Boolean start); // start if true; end if false;
        public delegate Int64 Delegate_for_GetSessionMainWindow(Int32 sessionUniqueId);
    }
}
