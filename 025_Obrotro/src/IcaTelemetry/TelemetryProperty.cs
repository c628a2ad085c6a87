using System;
using System.Runtime.InteropServices;

namespace Obrotro.IcaTelemetry
{
    /// <summary>
    /// One name/value pair of a native telemetry property list (two string pointers).
    /// </summary>
    internal struct TelemetryProperty
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string name;

        [MarshalAs(UnmanagedType.LPStr)]
        public string value;
    }
}
