using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Visible to COM under a fixed GUID, so its fields and their order are part of the interop
    /// contract.
    /// </summary>
    [ComVisible(true), Guid("F7906376-78E9-4AC9-A168-7F8B935B838C")]
    public struct ArtificialMonitor
    {
        /// <summary>
        /// The layout rectangle of the monitor specific DPI. The layout rectangle is in a virtual space in which 
        /// the top-left pixel of the primary monitor is the origin. 
        /// </summary>
        public RectangleF LayoutRect;

        /// <summary>
        /// The monitor specific DPI.
        /// </summary>
        public float DPI;

        public ArtificialMonitor(RectangleF layoutRect, float dpi)
        {
            this.LayoutRect = layoutRect;
            this.DPI = dpi;
        }
    }
}
