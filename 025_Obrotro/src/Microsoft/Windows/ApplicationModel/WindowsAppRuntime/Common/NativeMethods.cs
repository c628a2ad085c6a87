/*
 * Runs at module load, so the Windows App SDK runtime is loaded before other code in the module
 * runs. The initializer first stores the application base directory in an environment variable,
 * then asks the native layer to make sure the runtime is loaded.
 */
namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    using Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;
    using System;

    internal class AutoInitialize
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            // Fully qualified because both namespaces declare a class named AutoInitialize.
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System;

    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // workaround for https://github.com/microsoft/WindowsAppSDK/issues/5518
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);

            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
