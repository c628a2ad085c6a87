using System;
using System.Runtime.InteropServices;

namespace SSOnChecker
{
    /// <summary>
    /// Wrapper of com object InternetSecurityManager 
    /// </summary>
    /// <see cref="https://learn.microsoft.com/en-us/previous-versions/windows/internet-explorer/ie-developer/platform-apis/ms537183(v=vs.85)"/>
    public sealed class InternetSecurityManager : IDisposable
    {
        // COM object wrapper (C# RCW).
        private IInternetSecurityManager ism;

        /// <summary>
        /// Constructor for InternetSecurityManager, init RCW for COM object of interface IInternetSecurityManager
        /// </summary>
        public InternetSecurityManager()
        {
            // Need the COM interface type
            Type ismType = Type.GetTypeFromCLSID(new Guid("7b8a2d94-0ac9-11d1-896c-00c04Fb6bfc4"));

            // If the object does not support the interface, the cast leaves ism null.
            // getZoneFromUrl then throws inside its try and returns 0.
            ism = Activator.CreateInstance(ismType) as IInternetSecurityManager;
        }

        /// <summary>
        /// Gets the zone from the URL.
        /// </summary>
        /// <param name="url">A URL</param>
        /// <returns>URLZONE</returns>
        /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/urlmon/ne-urlmon-urlzone"/>
        public int getZoneFromUrl(string url)
        {
            int pdwZone = 0;
            try
            {
                const int URL_MAPPING_FLAGS = 0;
                ism.MapUrlToZone(url, out pdwZone, URL_MAPPING_FLAGS);
            }
            catch (Exception)
            {
            }

            return pdwZone;
        }

        void IDisposable.Dispose()
        {
            if (ism != null)
            {
                // Releases the wrapper right away instead of waiting for garbage collection.
                // Setting the field to null makes a second Dispose a no-op.
                Marshal.ReleaseComObject(ism);
                ism = null;
            }
            GC.SuppressFinalize(this);
        }
    }

}
