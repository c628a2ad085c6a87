/*
 * Deletes three per-user folders under local app data through SafeDeleteDirectory, so protected
 * paths are kept and failures are traced, not thrown.
 */
using Microsoft.Win32;
using Dazzle;
using Dazzle.Install;
using Dazzle.Logger;
using Dazzle.Install.Env;

namespace Cleanup
{
	public static class AuthManActions
	{
        public static void CleanFolders()
        {
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Obrotro\AuthManager\Data");
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Obrotro\AuthManager\Logs");
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Obrotro\AuthManager\Tracing");
        }

	}
}
