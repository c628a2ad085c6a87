using UtilityDotNet;

namespace Dazzle
{
    public static partial class ConfigUtils
    {
        /// <summary>
        /// Install folder of the ICA client (the client's own install record).
        /// </summary>
        public static string GetIcaClientInstallPath()
        {
            return new CWAHelper().GetClientInstallPath();
        }
    }
}
