using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Obrotro.RedirectionManager.COM
{
    [ComVisible(true), Guid("F00EB91C-CCE6-4DAA-B330-EBB225EC9AEA")]
    public struct ArtificialMonitorLayout
    {
        /// <summary>
        /// The index of the primary monitior in the ArtificialMonitors array
        /// </summary>
        private int primaryMonitor;

        public ArtificialMonitor[] ArtificialMonitors;

        /// <summary>
        /// To indicate this layout is a controller's request to the HDXoSC. HDXoSC should follow this artificial
        /// layout and change the VD's display resolution and DPI if needed.
        /// </summary>
        private bool setLayout;

        /// <summary>
        /// One monitor at the origin with a 1x1 rectangle and DPI 100, primary index 0, and
        /// setLayout false so it is not a request to change the display.
        /// </summary>
        public static ArtificialMonitorLayout OneMonitor
        {
            get
            {
                return new ArtificialMonitorLayout(new ArtificialMonitor[] { new ArtificialMonitor(new RectangleF(0, 0, 1, 1), 100) }, 0, false);
            }
        }

        public ArtificialMonitorLayout(ArtificialMonitor[] artificialMonitors, int primaryMonitor, bool setLayout)
        {
            this.ArtificialMonitors = artificialMonitors;
            this.primaryMonitor = primaryMonitor;
            this.setLayout = setLayout;
        }

        public int PrimaryMonitor { get { return primaryMonitor; } }

        /// <summary>
        /// Throws NullReferenceException when ArtificialMonitors is null, as in a
        /// default-constructed struct.
        /// </summary>
        public int ArtificialMonitorCount { get { return this.ArtificialMonitors.Length; } }

        public bool SetLayout { get { return setLayout; } }
    }
}
