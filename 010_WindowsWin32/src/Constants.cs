/*
 * Defines shared Direct3D 11 and Win32 constants.
 */
namespace Windows.Win32
{
    internal static partial class Constants
    {
        internal const uint D3D11_SDK_VERSION = 7;
        /// <summary>
        /// An HRESULT of zero signals success.
        /// </summary>
        internal static readonly Windows.Win32.Foundation.HRESULT S_OK = 0;
    }
}
