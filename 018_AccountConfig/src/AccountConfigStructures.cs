namespace AccountConfig
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Structure to return GACS config push response.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ConfigCRStatusParams
    {
        /// <summary>
        /// Marshalled as a native int; laid out first, so field order must match the native
        /// structure.
        /// </summary>
        public int result;

        /// <summary>
        /// Marshalled as a wide-character string pointer, matching the Unicode char set of the
        /// structure.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string preservedRequestID;
    }

    /// <summary>
    /// Structure to get GACS network location response.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NetworkLocationParams
    {
        /// <summary>
        /// Each bit is one location test; a set bit means that location matched.
        /// </summary>
        public uint location; // bit vector for location (=1 if match, otherwise, 0)

        [MarshalAs(UnmanagedType.LPWStr)]
        public string storeUrl;
    }
}
