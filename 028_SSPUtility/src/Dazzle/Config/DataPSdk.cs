using System;
using System.Runtime.InteropServices;

namespace Dazzle.Config
{
    /// <summary>
    /// The data protection SDK (DataProtectionUtil.dll): loads it, asks whether the data protection
    /// service runs, and asks the updater service to start it. A library that cannot be loaded
    /// makes Init return false.
    /// </summary>
    public class DataPSdk
    {
        private const string DataProtectionUtil = "DataProtectionUtil.dll";

        [DllImport(DataProtectionUtil, EntryPoint = "DataPSdkInit", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeInit(string installPath);

        [DllImport(DataProtectionUtil, EntryPoint = "DataPSdkIsDataProtectionRunning")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeIsDataProtectionRunning();

        [DllImport(DataProtectionUtil, EntryPoint = "DataPSdkCommunicateToUpdaterService")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeCommunicateToUpdaterService();

        /// <summary>
        /// Loads the SDK; installPath names the folder of the data protection feature (empty: the
        /// SDK's own default).
        /// </summary>
        public bool Init(string installPath)
        {
            try
            {
                return NativeInit(installPath ?? string.Empty);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                return false;
            }
        }

        public bool DataPSdkIsDataProtectionRunning() => NativeIsDataProtectionRunning();

        public bool DataPSdkCommunicateToUpdaterService() => NativeCommunicateToUpdaterService();
    }
}
