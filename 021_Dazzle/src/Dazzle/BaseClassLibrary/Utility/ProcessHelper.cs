using System;
using System.Diagnostics;
using System.Security.Principal;

namespace Dazzle.BaseClassLibrary.Utility
{
    public class ProcessHelper
    {
        /// <summary>
        /// The integrity level of the first running process of that name: "Not running" when there
        /// is none, "High" when it runs as an administrator, otherwise "Medium". Only the current
        /// user's view is taken: a process of another user reads as the current user's level.
        /// </summary>
        public string GetProcessIntegrityLevel(string processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                if (processes.Length == 0)
                {
                    return "Not running";
                }
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator) ? "High" : "Medium";
                }
            }
            catch (Exception e)
            {
                return "Unknown (" + e.Message + ")";
            }
        }
    }
}
