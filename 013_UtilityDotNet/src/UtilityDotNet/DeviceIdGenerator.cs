using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace UtilityDotNet
{
    /// <summary>
    /// Makes the client (device) id: a GUID derived from the machine id and the user's SID, so
    /// that the same user on the same machine always gets the same id.
    /// </summary>
    public static class DeviceIdGenerator
    {
        private const string MachineIdRegPath = @"SOFTWARE\Microsoft\Cryptography";
        private const string MachineIdRegValue = "MachineGuid";

        /// <summary>
        /// A token of zero means the process user.
        /// </summary>
        public static string CreateClientID(IntPtr loggedOnUserToken)
        {
            string source = GetMachineId() + "\\" + GetUserId(loggedOnUserToken);
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                byte[] guidBytes = new byte[16];
                Array.Copy(hash, guidBytes, guidBytes.Length);
                return new Guid(guidBytes).ToString();
            }
        }

        private static string GetMachineId()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MachineIdRegPath))
                {
                    string machineGuid = key?.GetValue(MachineIdRegValue) as string;
                    if (!string.IsNullOrWhiteSpace(machineGuid))
                        return machineGuid;
                }
            }
            catch (Exception)
            {
            }

            return Environment.MachineName;
        }

        private static string GetUserId(IntPtr loggedOnUserToken)
        {
            try
            {
                using (WindowsIdentity identity = loggedOnUserToken == IntPtr.Zero ? WindowsIdentity.GetCurrent() : new WindowsIdentity(loggedOnUserToken))
                {
                    string sid = identity.User?.Value;
                    if (!string.IsNullOrEmpty(sid))
                        return sid;
                }
            }
            catch (Exception)
            {
            }

            return Environment.UserName;
        }
    }
}
