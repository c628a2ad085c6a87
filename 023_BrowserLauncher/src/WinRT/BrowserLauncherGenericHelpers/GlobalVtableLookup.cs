/*
 * Registers two type lookups with ComWrappersSupport at module load, both describing
 * System.IO.MemoryStream to WinRT: one IDisposable vtable entry and the class name
 * Windows.Foundation.IClosable. Every other type yields null.
 */
namespace WinRT.BrowserLauncherGenericHelpers
{
    using System;
    using System.Runtime.CompilerServices;
    using static System.Runtime.InteropServices.ComWrappers;

    using IDisposableMethods = ABI.System.IDisposableMethods;

    internal static class GlobalVtableLookup
    {
        /// <summary>
        /// Runs once when the module loads, before other code in the module, so both lookups are
        /// registered before any type is queried.
        /// </summary>
        [ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }

        private static ComInterfaceEntry[] LookupVtableEntries(Type type)
        {
            // Compares the full type name from ToString, so a type derived from MemoryStream does
            // not match.
            if (type.ToString() == "System.IO.MemoryStream")
            {
                return new ComInterfaceEntry[1]
                {
                    new ComInterfaceEntry
                    {
                        IID = IDisposableMethods.IID,
                        Vtable = IDisposableMethods.AbiToProjectionVftablePtr,
                    },
                };
            }
            else
            {
                return null;
            }
        }

        private static string LookupRuntimeClassName(Type type)
        {
            // Must single out the same type as the vtable lookup so the two answers stay
            // consistent.
            if (type.ToString() == "System.IO.MemoryStream")
            {
                return "Windows.Foundation.IClosable";
            }
            else
            {
                return null;
            }
        }
    }
}
