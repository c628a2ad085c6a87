/*
 * Describes an artificial monitor layout as monitors placed on a unit square, each with its own
 * DPI, together with the index of the primary monitor and a SetLayout flag.
 */
using System.Drawing;

namespace Obrotro.RedirectionManager
{
    public struct ArtificialMonitor
    {
        // a rectangle where dimensions unitless with an upper left corner of 0,0 and bottom right corner of 1,1
        public RectangleF LayoutRect;
        // the DPI of (this) artificial monitor
        public float DPI;

        public ArtificialMonitor(RectangleF layoutRect, float dpi)
        {
            LayoutRect = layoutRect;
            DPI = dpi;
        }
    }

    public struct ArtificialMonitorLayout
    {
        public ArtificialMonitor[] ArtificialMonitors;

        /// <summary>
        /// Builds a new value on each read: one monitor covering the whole unit square at DPI 100,
        /// primary index 0, and SetLayout false.
        /// </summary>
        public static ArtificialMonitorLayout OneMonitor
        {
            get
            {
                RectangleF normalRect = new RectangleF(0.0f, 0.0f, 1, 1);
                float DPI = 100;
                var primaryMonitor = new ArtificialMonitor(normalRect, DPI);
                
                ArtificialMonitor[] artificialMonitors = { primaryMonitor };
                int primaryMonitorIndex = 0;
                bool setLayout = false;
                return new ArtificialMonitorLayout(artificialMonitors, primaryMonitorIndex, setLayout);
            }
        }
    
        public int PrimaryMonitor { get { return primaryMonitor;} }
        private int primaryMonitor;
        /// <summary>
        /// Throws NullReferenceException on a default-initialized struct, because its
        /// ArtificialMonitors array is null.
        /// </summary>
        public int ArtificialMonitorCount { get { return ArtificialMonitors.Length; } } // get only

        // indicates that the setting changed this tick
        public bool SetLayout { get { return setLayout; } }
        private bool setLayout;


        /// <summary>
        /// The array reference and the index are stored as given, so callers must keep
        /// primaryMonitor a valid index into the array.
        /// </summary>
        public ArtificialMonitorLayout(ArtificialMonitor[] artificialMonitors, int primaryMonitor, bool setLayout)
        {
            ArtificialMonitors = artificialMonitors;
            this.primaryMonitor = primaryMonitor;
            this.setLayout = setLayout;
        }
    }
}
