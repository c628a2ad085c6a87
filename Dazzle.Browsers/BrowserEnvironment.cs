/*
 * Keeps the user data folder given at construction, unchanged, for browsers to share.
 */
namespace Dazzle.Browsers
{
    public class BrowserEnvironment : IBrowserEnvironment
    {
        public BrowserEnvironment(string userDataFolder)
        {
            UserDataFolder = userDataFolder;
        }

        public string UserDataFolder { get; }
    }
}
