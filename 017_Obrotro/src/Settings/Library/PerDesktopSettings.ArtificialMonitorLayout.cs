/*
 * Holds a simulated monitor layout, made of rectangles in fractions of the whole area plus a DPI
 * for each monitor, and persists it as string values under the viewer's HKCU registry key. The
 * property getter reloads from the registry on each read until the setter stores a new layout;
 * SaveMonitorLayoutToRegistry writes it out and clears that flag. Loading falls back to OneMonitor
 * when the table is missing or any value fails to parse, and saving a layout whose SetLayout is
 * false removes the table.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// LayoutRect is in fractions of the full area, so (0.5, 0, 0.5, 1) is the right half; saving
    /// scales it by 100 and rounds.
    /// </summary>
    public struct ArtificialMonitor
    {
        public ArtificialMonitor(RectangleF layoutRect, float dpi)
        {
            LayoutRect = layoutRect;
            DPI = dpi;
        }

        public RectangleF LayoutRect;
        public float DPI;
    }

    public struct ArtificialMonitorLayout
    {
        private int primaryMonitor;
        private bool setLayout;

        /// <summary>
        /// The fallback layout is one monitor covering the whole area at DPI 100, with SetLayout
        /// false so that saving it writes no table.
        /// </summary>
        public static ArtificialMonitorLayout OneMonitor
        {
            get
            {
                return new ArtificialMonitorLayout(
                    new ArtificialMonitor[]
                    {
                        new ArtificialMonitor(new RectangleF(0, 0, 1, 1), 100)
                    },
                    0,
                    false
                    );
            }
        }

        public ArtificialMonitor[] ArtificialMonitors;
        public readonly int PrimaryMonitor { get { return primaryMonitor; } }
        /// <summary>
        /// Throws NullReferenceException on a default-constructed struct, where ArtificialMonitors
        /// is null.
        /// </summary>
        public readonly int ArtificialMonitorCount { get { return ArtificialMonitors.Length; } }
        public readonly bool SetLayout { get { return setLayout; } }

        public ArtificialMonitorLayout(ArtificialMonitor[] artificialMonitors, int primaryMonitor, bool setLayout)
        {
            ArtificialMonitors = artificialMonitors;
            this.primaryMonitor = primaryMonitor;
            this.setLayout = setLayout;
        }
    }

    public partial class PerDesktopSettings
    {
        /// <summary>
        /// True while the setter's value is unsaved; it stops the getter from replacing that value
        /// with a registry reload.
        /// </summary>
        private bool artificialMonitorLayout_Changed = false;

        private ArtificialMonitorLayout _artificialMonitorLayout;
        public ArtificialMonitorLayout ArtificialMonitorLayout
        {
            get
            {
                // A read reloads from the registry unless the setter stored a value not yet saved.
                if (!artificialMonitorLayout_Changed)
                    LoadMonitorLayoutFromRegistry();
                return _artificialMonitorLayout;
            }
            set
            {
                _artificialMonitorLayout = value;
                artificialMonitorLayout_Changed = true;
            }
        }

        public void SaveMonitorLayoutToRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Obrotro\\XenDesktop\\DesktopViewer", true))
            {
                // If the key does not exist nothing is written, yet the changed flag below is
                // still cleared.
                if (key != null)
                {
                    // Removes every value whose name contains MonitorTable, so entries for monitor
                    // indexes beyond the new count do not remain.
                    foreach (string name in key.GetValueNames())
                    {
                        if (name.Contains("MonitorTable"))
                        {
                            key.DeleteValue(name);
                        }
                    }

                    if (_artificialMonitorLayout.SetLayout)
                    {
                        int numMonitors = _artificialMonitorLayout.ArtificialMonitorCount;
                        int primaryMonitor = _artificialMonitorLayout.PrimaryMonitor;

                        // The header holds the monitor count and the primary index; the loader
                        // reads only these first two fields.
                        key.SetValue("MonitorTable", String.Format("{{{0},{1},junkdatatotrickbuginreceiver}}", numMonitors, primaryMonitor), RegistryValueKind.String);

                        for (int i = 0; i < numMonitors; i++)
                        {
                            ArtificialMonitor monitor = _artificialMonitorLayout.ArtificialMonitors[i];
                            RectangleF R = monitor.LayoutRect;
                            // Edges are stored in hundredths: the right-half monitor (0.5, 0, 0.5,
                            // 1) gives l=50, t=0, r=100, b=100, written as
                            // {50,0,100,100}:{50,0,100,100}:{dpi}. The DPI is truncated, not
                            // rounded.
                            int l = (int)Math.Round(R.Left * 100);
                            int t = (int)Math.Round(R.Top * 100);
                            int r = (int)Math.Round(R.Right * 100);
                            int b = (int)Math.Round(R.Bottom * 100);
                            int dpi = (int)monitor.DPI; 

                            key.SetValue(String.Format("MonitorTable_Monitor[{0}]", i),
                                String.Format("{{{0},{1},{2},{3}}}:{{{4},{5},{6},{7}}}:{{{8}}}", l, t, r, b, l, t, r, b, dpi),
                                RegistryValueKind.String);
                        }
                    }
                }
            }

            artificialMonitorLayout_Changed = false;
        }

        private void LoadMonitorLayoutFromRegistry()
        {
            try
            {
                var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Obrotro\\XenDesktop\\DesktopViewer");
                // If the key is missing, key is null and the resulting exception is caught below,
                // which gives OneMonitor.
                string value = (string)key.GetValue("MonitorTable");
                if (value == null)
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("Monitor layout table not found in the registry.  Using default value.");
                    _artificialMonitorLayout = ArtificialMonitorLayout.OneMonitor;
                    return;
                }

                // Each field must be a single digit, so the count is 1-8 and the primary is 0-7; a
                // header that does not match leaves empty groups, and int.Parse then throws into
                // the fallback. The primary index is not checked against the count.
                Regex TableRegex = new Regex(Regex.Escape("{") + @"([1-8])," + @"([0-7])," + @".*" + Regex.Escape("}"));
                Match match = TableRegex.Match(value);
                int numMonitors = int.Parse(match.Groups[1].Value);
                int primaryMonitor = int.Parse(match.Groups[2].Value);
                // Any layout read from the registry is marked SetLayout, so saving it again
                // rewrites the table.
                bool setLayout = true;

                var artificialMonitorList = new List<ArtificialMonitor>();
                for (int i = 0; i < numMonitors; i++)
                {
                    //Format: {l,t,r,b}:{l,t,r,b}:{dpi}
                    string structure = (string)key.GetValue(String.Format("MonitorTable_Monitor[{0}]", i));
                    // Only the first rectangle (groups 1-4) and the DPI (group 9) are used, and
                    // the digit groups take no minus sign. A missing per-monitor value makes Match
                    // throw, which also ends in the fallback.
                    Regex re = new Regex(
                        Regex.Escape("{") + @"(\d+),(\d+),(\d+),(\d+)" + Regex.Escape("}")
                        + ":"
                        + Regex.Escape("{") + @"(\d+),(\d+),(\d+),(\d+)" + Regex.Escape("}")
                        + ":"
                        + Regex.Escape("{") + @"(\d+)" + Regex.Escape("}")
                    );
                    Match m = re.Match(structure);
                    int l = int.Parse(m.Groups[1].Value);
                    int t = int.Parse(m.Groups[2].Value);
                    int r = int.Parse(m.Groups[3].Value);
                    int b = int.Parse(m.Groups[4].Value);
                    int dpi = int.Parse(m.Groups[9].Value);

                    // Converts edges back to a position and a size: {50,0,100,100} gives (0.5, 0,
                    // 0.5, 1).
                    float fl = l / 100F, ft = t / 100F, fw = (r - l) / 100F, fh = (b - t) / 100F;

                    RectangleF layoutRect = new RectangleF(fl, ft, fw, fh);
                    ArtificialMonitor monitor = new ArtificialMonitor(layoutRect, dpi);
                    artificialMonitorList.Add(monitor);
                }

                _artificialMonitorLayout = new ArtificialMonitorLayout(artificialMonitorList.ToArray(), primaryMonitor, setLayout);
            }
            catch (Exception e)
            {
                TraceModule<MyTraceModuleInstaller>.TraceError("Error loading monitor layout settings from registry. {0}", e.Message);
                TraceModule<MyTraceModuleInstaller>.TraceInformation("Using default monitor layout value.");
                _artificialMonitorLayout = ArtificialMonitorLayout.OneMonitor;
            }
        }
    }
}
