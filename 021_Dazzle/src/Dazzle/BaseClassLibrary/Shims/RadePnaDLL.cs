using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary.Shims
{
    /// <summary>
    /// The app streaming (RADE) client's library.
    /// </summary>
    public static class RadePnaDLL
    {
        /// <summary>
        /// Deletes the offline (streamed) copy of the app registered under the given key.
        /// </summary>
        [DllImport("RadePna.dll", CharSet = CharSet.Unicode)]
        public static extern void RadePNA_OfflineAppDelete(string appKey);
    }
}
