/*
 * Reports passthrough and published-app session state, and decides whether a resource connection
 * or a named app launch is allowed.
 */
namespace Dazzle.Model
{
    public interface IPassthroughClientHelper
    {
        bool IsPassthroughClient { get; }
        string PublishedAppName { get; }
        bool IsPublishedAppSession { get; }
        bool ExitCWAInPublishedAppSession { get; }
        bool IsConnectionToResourceAllowed(IResource resource);
        bool IsAppLaunchAllowed(string appName);
    }
}
