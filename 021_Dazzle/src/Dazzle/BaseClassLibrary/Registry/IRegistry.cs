using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// The registry hives the program reads, handed in so that a caller can point them elsewhere.
    /// </summary>
    public interface IRegistry
    {
        RegistryKey CurrentUser { get; }

        RegistryKey LocalMachine { get; }
    }
}
