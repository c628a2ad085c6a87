/*
 * Thin static wrappers around aolog.dll. Start and Stop bracket a logging session and Enable
 * registers a provider by GUID, each returning the native int result unchanged.
 */
#nullable enable
using System;
using System.Runtime.InteropServices;

namespace Obrotro.Utilities
{
  internal partial class AlwaysOnLogging
  {
    public static int Start()
    {
      return NativeMethods.CtxAoLogStart();
    }

    public static int Stop()
    {
      // Flushes before stopping. The flush result is discarded, and only the stop result reaches
      // the caller.
      NativeMethods.CtxAoLogFlush();
      return NativeMethods.CtxAoLogStop();
    }

    public static int Enable(Guid provider)
    {
      return NativeMethods.CtxAoLogEnableProvider(provider);
    }

    private static partial class NativeMethods
    {
      private const string aolog = "aolog.dll";

      /// <summary>
      /// Limits where the loader looks for aolog.dll to the application directory, System32 and
      /// directories added to the search path.
      /// </summary>
      [DllImport(aolog), DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
      public static extern int CtxAoLogEnableProvider(Guid providerGuid);

      [DllImport(aolog), DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
      public static extern int CtxAoLogFlush();

      [DllImport(aolog), DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
      public static extern int CtxAoLogStart();

      [DllImport(aolog), DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
      public static extern int CtxAoLogStop();
    }

  }
}
