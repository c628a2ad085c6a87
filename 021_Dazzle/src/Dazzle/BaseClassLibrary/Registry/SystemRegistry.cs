/*
 * Implements IRegistry over the real registry: each property returns the process-wide root key for
 * the current user or the local machine.
 */
namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// The machine's own registry.
    /// </summary>
    public class SystemRegistry : IRegistry
    {
        public Microsoft.Win32.RegistryKey CurrentUser => Microsoft.Win32.Registry.CurrentUser;

        public Microsoft.Win32.RegistryKey LocalMachine => Microsoft.Win32.Registry.LocalMachine;
    }
}
