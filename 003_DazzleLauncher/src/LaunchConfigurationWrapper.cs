/*
 * Reads launch settings from HKEY_LOCAL_MACHINE and resolves mapped client drives through Win32
 * platform calls. Each registry check opens a key, reads one value and closes the handle in a
 * finally block. When the key cannot be opened, each check returns its fixed default. The drive
 * helpers turn a path whose drive points at a \\Client\ share back into the letter named in that
 * share, using '0' to mean no mapping.
 */
using System.Runtime.InteropServices;
using System;
using System.Text;
using Dazzle.Logger;

namespace Dazzle.Launcher
{
    public class LaunchConfigurationWrapper
    {
        private static nuint HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        [DllImport("Advapi32.dll")]
        private static extern uint RegOpenKeyEx(nuint hKey,
          string lpSubKey,
          uint ulOptions,
          int samDesired,
          out int phkResult);
        [DllImport("Advapi32.dll")]
        private static extern uint RegCloseKey(int hKey);
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")]
        private static extern int RegQueryValueStr(int hKey, string lpValueName, int lpReserved, ref uint lpType, StringBuilder lpData, ref uint lpcbData);
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegQueryValueEx(int hKey, [In] string lpValueName, IntPtr lpReserved, out int lpType, [Out] byte[] lpData, ref int lpcbData);

        [DllImport("kernel32.dll")]
        private static extern int GetDriveType(string lpRootPathName);

        [DllImport("mpr.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// Defaults to true: a missing key, or a value whose reported type is not 4, leaves the
        /// feature on. Otherwise the first four buffer bytes, read as an Int32, decide: zero
        /// disables and any other value enables.
        /// </summary>
        public static bool ISUNCFetureEnabled()
        {
            bool isUNCEnabled = true;
            int subKey = 0;
            try
            {
                uint uHR = RegOpenKeyEx(HKEY_LOCAL_MACHINE, @"Software\Obrotro\UncLinks", 0, 0x101, out subKey);
                if (0 != uHR)
                {
                    return isUNCEnabled;
                }

                int type = 0;
                // Passed by ref: on entry it gives the buffer size in bytes, and the call may
                // overwrite it.
                int cdbData = 5; /* Size of buffer supplied */
                byte[] pBuf = new byte[cdbData];
                RegQueryValueEx(subKey, "UNCEnabled", IntPtr.Zero, out type, pBuf, ref cdbData);

                if (type == 4)
                    isUNCEnabled = BitConverter.ToInt32(pBuf, 0) != 0;
            }
            finally
            {
                // Close key on all return paths
                if (0 != subKey)
                {
                    // subKey stays 0 unless the open succeeded, so the early return closes
                    // nothing.
                    RegCloseKey(subKey);
                }
            }
            Tracer.Launch.Trace("ISUNCFetureEnabled {0}", isUNCEnabled);
            return isUNCEnabled;
        }

        /// <summary>
        /// Defaults to false. Returns true only when NativeDriveMapping reads "True" in any letter
        /// case, such as "true" or "TRUE". A missing key returns before any read.
        /// </summary>
        public static bool IsNativeMappingEnabled()
        {
            bool result = false;
            int subKey = 0;
            try
            {
                uint uHR = RegOpenKeyEx(HKEY_LOCAL_MACHINE, @"Software\Obrotro\ICA Client\Engine\Configuration\Advanced\Modules\ClientDrive", 0, 0x201, out subKey);
                if (0 != uHR)
                {
                    return result;
                }
                uint type = 0;
                uint dataStrLen = 1024;
                StringBuilder strbuffer = new StringBuilder(1024);
                // An empty or differently spelled value leaves result false.
                RegQueryValueStr(subKey, string.Format("NativeDriveMapping"), 0, ref type, strbuffer, ref dataStrLen);

                result = String.Equals(strbuffer.ToString(), "True", StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                // Close key on all return paths
                if (0 != subKey)
                {
                    RegCloseKey(subKey);
                }
            }
            Tracer.Launch.Trace("IsNativeMappingEnabled {0}", result);
            return result;
        }

        /// <summary>
        /// Returns the character that follows \\Client\ in the drive's UNC target; for example, a
        /// drive mapped to \\Client\C$ gives 'C'. Returns '0' when GetDriveType does not report 4,
        /// WNetGetConnection fails, or the target is not under \\Client\.
        /// </summary>
        public static char CdmGetOriginalDrive(char DriveLetter)
        {
            char wDriveLetter = '0';
            string szDriveString;


            szDriveString = DriveLetter + ":";

            if (GetDriveType(szDriveString) == 4)
            {

                StringBuilder szUNCPath = new StringBuilder(513);


                int nPathBuffSize = szUNCPath.Capacity;

                int nWN_Result = WNetGetConnection(szDriveString, szUNCPath, ref nPathBuffSize);
                if (nWN_Result == 0)
                {


                    if (szUNCPath.ToString().StartsWith("\\\\Client\\", StringComparison.Ordinal))
                    {
                        wDriveLetter = szUNCPath["\\\\Client\\".Length];
                    }
                }

            }

            return wDriveLetter;
        }

        /// <summary>
        /// Replaces only the first character. For example, "Z:\docs\a.txt" with Z mapped to
        /// \\Client\C$ becomes "C:\docs\a.txt". Other paths stay unchanged, and an empty path
        /// throws at filePath[0].
        /// </summary>
        public static void CheckAndAdjustCDMPath(ref string filePath)
        {
            Tracer.Launch.Trace("CheckAndAdjustCDMPath  path " + "{0} " , filePath);
            char c = CdmGetOriginalDrive(filePath[0]);
            if (c == '0')
            {
                return;
            }
            filePath = c + filePath.Substring(1);
        }

    }
}
