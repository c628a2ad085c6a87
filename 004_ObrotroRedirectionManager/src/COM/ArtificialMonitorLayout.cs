/*
 * Describes a set of artificial monitors for COM callers. Each ArtificialMonitor pairs a layout
 * rectangle with a DPI value. ArtificialMonitorLayout holds the array of monitors, the index of
 * the primary one and a SetLayout flag, and exposes the last two read-only after construction.
 */
using System.Runtime.InteropServices;
using Obrotro.Diagnostics.Tracing;
using System.Drawing;

namespace Obrotro.RedirectionManager.COM
{
    [ComVisibleAttribute(true)]
    [GuidAttribute("F7906376-78E9-4AC9-A168-7F8B935B838C")]
    public struct ArtificialMonitor
    {
        public RectangleF LayoutRect;
        public float DPI;

        public ArtificialMonitor(RectangleF layoutRect, float dpi)
        {
            LayoutRect = layoutRect;
            DPI = dpi;
        }
    }

    [ComVisibleAttribute(true)]
    [GuidAttribute("F00EB91C-CCE6-4DAA-B330-EBB225EC9AEA")]
    public struct ArtificialMonitorLayout
    {
        /// <summary>
        /// Default layout: one monitor covering the rectangle at (0,0) with width and height 1, at
        /// 100 DPI, with primary index 0 and SetLayout false. A new array is built on each get.
        /// </summary>
        public static ArtificialMonitorLayout OneMonitor {
            get {
                RectangleF rect = new RectangleF(0f, 0f, 1f, 1f);
                float dpi = 100f;
                ArtificialMonitor monitor = new ArtificialMonitor(rect, dpi);
                ArtificialMonitor[] artificialMonitors = { monitor };
                int primaryMonitor = 0;
                bool setLayout = false;
                return new ArtificialMonitorLayout(artificialMonitors, primaryMonitor, setLayout);
            }
        }

        /// <summary>
        /// Public and mutable, unlike the other two fields. The constructor stores the caller's
        /// array itself, so later changes to its elements show through. On a default-constructed
        /// layout it is null, and ArtificialMonitorCount then throws NullReferenceException.
        /// </summary>
        public ArtificialMonitor[] ArtificialMonitors;
        private int primaryMonitor;
        private bool setLayout;

        public ArtificialMonitorLayout(
                ArtificialMonitor[] artificialMonitors,
                int primaryMonitor,
                bool setLayout)
        {
            ArtificialMonitors = artificialMonitors;
            this.primaryMonitor = primaryMonitor;
            this.setLayout = setLayout;
        }

        public int PrimaryMonitor {
            get {
                return primaryMonitor;
            }
        }

        public int ArtificialMonitorCount {
            get {
                return ArtificialMonitors.Length;
            }
        }

        public bool SetLayout {
            get {
                return setLayout;
            }
        }
    }
}
