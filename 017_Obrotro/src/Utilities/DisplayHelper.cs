#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Obrotro.Utilities
{
  /// <summary>
  /// Reads the connected displays, in the order the system reports them (that order gives each
  /// display its index). On Windows: the monitors the desktop enumerates. Under an X server:
  /// the Xinerama screens of $DISPLAY (one per monitor), or the whole root screen without
  /// Xinerama. No display at all gives an empty list.
  /// </summary>
  internal static class DisplayHelper
  {
    public static IReadOnlyList<DisplayInfo> GetDisplayLayout()
    {
      var displays = new List<DisplayInfo>();
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        foreach (var screen in System.Windows.Forms.Screen.AllScreens)
        {
          displays.Add(new DisplayInfo(displays.Count, screen.Bounds, screen.Primary));
        }

        return displays;
      }

      lock (Connections)
      {
        IntPtr display = Connect();
        if (display == IntPtr.Zero)
        {
          return displays;
        }

        IntPtr screens = IntPtr.Zero;
        int count = 0;
        try
        {
          if (NativeMethods.XineramaIsActive(display) != 0)
          {
            screens = NativeMethods.XineramaQueryScreens(display, out count);
          }
        }
        catch (DllNotFoundException)
        {
        }

        if (screens == IntPtr.Zero)
        {
          int screen = NativeMethods.XDefaultScreen(display);
          var bounds = new Rectangle(0, 0, NativeMethods.XDisplayWidth(display, screen), NativeMethods.XDisplayHeight(display, screen));
          displays.Add(new DisplayInfo(0, bounds, true));
          return displays;
        }

        int size = Marshal.SizeOf(typeof(XineramaScreenInfo));
        for (int i = 0; i < count; i++)
        {
          var info = (XineramaScreenInfo)Marshal.PtrToStructure(screens + (i * size), typeof(XineramaScreenInfo));
          var bounds = new Rectangle(info.x_org, info.y_org, info.width, info.height);
          // The primary display is the one at the origin of the global coordinates.
          displays.Add(new DisplayInfo(info.screen_number, bounds, bounds.Location == Point.Empty));
        }

        NativeMethods.XFree(screens);
        return displays;
      }
    }

    /// <summary>
    /// One connection per X display, kept open as X clients do (the server answers each query
    /// with the current layout).
    /// </summary>
    private static readonly Dictionary<string, IntPtr> Connections = new Dictionary<string, IntPtr>();

    private static IntPtr Connect()
    {
      string name = Environment.GetEnvironmentVariable("DISPLAY") ?? string.Empty;
      if (!Connections.TryGetValue(name, out IntPtr display) || display == IntPtr.Zero)
      {
        display = NativeMethods.XOpenDisplay(name);
        Connections[name] = display;
      }

      return display;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XineramaScreenInfo
    {
      public int screen_number;
      public short x_org;
      public short y_org;
      public short width;
      public short height;
    }

    private static class NativeMethods
    {
      private const string X11 = "libX11.so.6";
      private const string Xinerama = "libXinerama.so.1";

      [DllImport(X11)]
      public static extern IntPtr XOpenDisplay(string displayName);

      [DllImport(X11)]
      public static extern int XDefaultScreen(IntPtr display);

      [DllImport(X11)]
      public static extern int XDisplayWidth(IntPtr display, int screen);

      [DllImport(X11)]
      public static extern int XDisplayHeight(IntPtr display, int screen);

      [DllImport(X11)]
      public static extern int XFree(IntPtr data);

      [DllImport(Xinerama)]
      public static extern int XineramaIsActive(IntPtr display);

      [DllImport(Xinerama)]
      public static extern IntPtr XineramaQueryScreens(IntPtr display, out int number);
    }
  }
}
