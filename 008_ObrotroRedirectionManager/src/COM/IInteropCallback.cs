namespace Obrotro.RedirectionManager.COM
{
    public interface IInteropCallback
    {
        /// <summary>
        /// nint is the same runtime type as the IntPtr used elsewhere.
        /// </summary>
        void RegisterCallback(InteropCallbackFunction code, nint ptrNativeFunction);
    }
}
