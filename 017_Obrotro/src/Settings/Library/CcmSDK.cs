/*
 * Declares the P/Invoke entry points into CCMSDK.dll and the option enum that selects which ICA
 * profile string is read.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Values are implicit, 0 through 3, and are passed to native code as a uint.
    /// </summary>
    internal enum CCMIcaProfileStringOption : uint
    {
	    ApplicationServersSection_ServerName,
	    ServerSection_ConnectionBar,
	    ServerSection_InitialProgram,
	    UniqueId,
    }
    
    internal static class NativeMethods
    {
        private const string CCMSDK = "CCMSDK.dll";

        [DllImport(CCMSDK)]
        public static extern CCMResult CCMGetIcaProfileString(uint ccmSessionId, CCMIcaProfileStringOption option, out IntPtr ppString);

        [DllImport(CCMSDK)]
        public static extern CCMResult CCMInitialize(string pConnectionName);

        [DllImport(CCMSDK)]
        public static extern CCMResult CCMUninitialize();
    }
}
