using Dazzle.LaunchUtils.Launcher;
using LaunchUtils.Launcher;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// Creates the launchers of the two launch modes: by ICA file and by connection lease.
    /// </summary>
    public static class LauncherFactory
    {
        public static IICALauncher GetICALauncher(ICALauncherType type)
        {
            return new ICALauncher(type);
        }

        public static CLLauncher GetCLLauncher()
        {
            return new CLLauncher();
        }
    }
}
