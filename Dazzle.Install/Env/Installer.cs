using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// What the environment has installed.
    /// </summary>
    public static partial class Installer
    {
        /// <summary>Value of an app's HKCU key that marks it as deployed by the streaming (RADE) client.</summary>
        public const string RadeDeployAppValue = "RadeDeployApp";

        /// <summary>
        /// Whether the app registered at the HKCU key was deployed by the streaming (RADE) client:
        /// its RadeDeployApp value is a nonzero DWORD or "true".
        /// </summary>
        public static bool GetRadeDeployApp_ByReg(string regKey)
        {
            using (RegistryKey app = Registry.CurrentUser.OpenSubKey(regKey))
            {
                object value = app?.GetValue(RadeDeployAppValue);
                return value is int number ? number != 0 : bool.TryParse(value as string, out bool flag) && flag;
            }
        }
    }
}
