using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.Install
{
    public static class InstallAPI
    {
        /// <summary>
        /// Uninstalls a locally installed app: removes its registration, the HKCU key named by its
        /// LocalRegistryKey (its uninstall entry). A resource without one has nothing installed.
        /// </summary>
        public static void Uninstall(IResource resource)
        {
            if (string.IsNullOrEmpty(resource.LocalRegistryKey))
            {
                return;
            }

            Tracer.Install.Trace("Uninstall {0} ({1})", resource.RID, resource.LocalRegistryKey);
            Registry.CurrentUser.DeleteSubKeyTree(resource.LocalRegistryKey, false);
        }
    }
}
