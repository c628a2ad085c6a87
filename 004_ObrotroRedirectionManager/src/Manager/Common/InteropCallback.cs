namespace Obrotro.RedirectionManager.Manager.Common
{
    using Obrotro.RedirectionManager.COM;
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// public class to define the interop delegates and methods to satisfy the interop interface
    /// </summary>
    public class InteropCallback : IInteropCallback
    {
        /// <summary>
        /// delegate to get the number of the channel (if created) or -1
        /// </summary>
        public Delegate_for_GetGlobalChannelNumber GetGlobalChannelNumber;
        /// <summary>
        /// delegate to create a communication channel between two host components
        /// </summary>
        public Delegate_for_CreateChannelComms CreateChannelComms;
        /// <summary>
        /// delegate to wait for pending UI output
        /// </summary>
        public Delegate_for_WaitForUIShowup WaitForUIShowup;
        /// <summary>
        /// delegate to perform modal dialog processing
        /// </summary>
        public Delegate_for_StartOrEndSeamlessModalMode StartOrEndSeamlessModalMode;
        /// <summary>
        /// delegate which returns the session's main window handle
        /// </summary>
        public Delegate_for_GetSessionMainWindow GetSessionMainWindow;

        #region IInteropCallback Members

        /// <summary>
        /// RegisterCallback
        /// </summary>
        /// <param name="code"></param>
        /// <param name="ptrNativeFunction"></param>
        public void RegisterCallback(InteropCallbackFunction code, IntPtr ptrNativeFunction)
        {
            // Turns a native function pointer into the managed delegate type that matches the
            // code. An unknown code leaves type null, and the marshal call throws.
            Type type = null;
            switch (code)
            {
                case InteropCallbackFunction.GetGlobalChannelNumber:
                    type = typeof(Delegate_for_GetGlobalChannelNumber);
                    break;
                case InteropCallbackFunction.CreateChannelComms:
                    type = typeof(Delegate_for_CreateChannelComms);
                    break;
                case InteropCallbackFunction.WaitForUIShowup:
                    type = typeof(Delegate_for_WaitForUIShowup);
                    break;
                case InteropCallbackFunction.StartOrEndSeamlessModalMode:
                    type = typeof(Delegate_for_StartOrEndSeamlessModalMode);
                    break;
                case InteropCallbackFunction.GetSessionMainWindow:
                    type = typeof(Delegate_for_GetSessionMainWindow);
                    break;
            }

            // Routes through the Delegate overload, so both ways of registering store the callback
            // in the same field.
            this.RegisterCallback(code, Marshal.GetDelegateForFunctionPointer(ptrNativeFunction, type));
        }

        /// <summary>
        /// RegisterCallback
        /// </summary>
        /// <param name="code"></param>
        /// <param name="method"></param>
        public void RegisterCallback(InteropCallbackFunction code, Delegate method)
        {
            // Each code fills exactly one field. Registering the same code again replaces the
            // earlier delegate, and an unknown code is ignored.
            switch (code)
            {
                case InteropCallbackFunction.GetGlobalChannelNumber:
                    // The cast throws InvalidCastException if the delegate's type does not match
                    // this code.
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
        #endregion

        /// <summary>
        /// delegate to create a communication channel between two host components
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <param name="channelName"></param>
        /// <param name="pipeName"></param>
        /// <returns></returns>
        public delegate bool Delegate_for_CreateChannelComms(int sessionUniqueId, string channelName, string pipeName);

        /// <summary>
        /// delegate to get the number of the channel (if created) or -1
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <param name="channelName"></param>
        /// <returns></returns>
        public delegate int Delegate_for_GetGlobalChannelNumber(int sessionUniqueId, string channelName);

        /// <summary>
        /// delegate which returns the session's main window handle
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <returns></returns>
        public delegate long Delegate_for_GetSessionMainWindow(int sessionUniqueId);

        /// <summary>
        /// delegate to perform modal dialog processing
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public delegate bool Delegate_for_StartOrEndSeamlessModalMode(int sessionUniqueId, bool start);

        /// <summary>
        /// delegate to wait for pending UI output
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <returns></returns>
        public delegate bool Delegate_for_WaitForUIShowup(int sessionUniqueId);
    }
}
