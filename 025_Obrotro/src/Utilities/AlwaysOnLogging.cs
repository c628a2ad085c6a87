#nullable enable
using System;
using System.Runtime.InteropServices;

namespace Obrotro.Utilities
{
  internal partial class AlwaysOnLogging
  {
    /// <summary>
    /// Returns the native status code unchanged.
    /// </summary>
    public static int Start()
    {
      return NativeMethods.CtxAoLogStart();
    }

    public static int Stop()
    {
      // Flushing first writes buffered events before logging stops. The flush result is discarded
      // and only Stop's status is returned.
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

      [LibraryImport(aolog), DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
      public static partial int CtxAoLogEnableProvider(Guid providerGuid);

      [LibraryImport(aolog), DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
      public static partial int CtxAoLogFlush();

      [LibraryImport(aolog), DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
      public static partial int CtxAoLogStart();

      [LibraryImport(aolog), DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
      public static partial int CtxAoLogStop();
    }

  }
}
