using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary.Shims
{
    /// <summary>
    /// The connection leasing crypto library: the client's key pair that signs lease requests.
    /// </summary>
    public static class CryptoLib
    {
        /// <summary>
        /// Deletes the client's private/public key pair; true when it is gone.
        /// </summary>
        [DllImport("CryptoLib.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptoDeleteCKeyPair();
    }
}
