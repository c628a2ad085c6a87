using System;
using Dazzle.Model;

namespace Dazzle
{
    /// <summary>
    /// Tells whether the program runs inside a published-app session (SESSIONNAME starting with
    /// "ICA" and PUBLISHEDNAME naming the app): that app is not listed or launched again from
    /// inside itself.
    /// </summary>
    public class PassthroughClientHelper : IPassthroughClientHelper
    {
        public PassthroughClientHelper()
        {
            string session = Environment.GetEnvironmentVariable("SESSIONNAME");
            bool inSession = session != null && session.StartsWith("ICA", StringComparison.OrdinalIgnoreCase);
            PublishedAppName = inSession ? Environment.GetEnvironmentVariable("PUBLISHEDNAME") ?? string.Empty : string.Empty;
            IsPassthroughClient = PublishedAppName.Length > 0;
        }

        public bool IsPassthroughClient { get; }

        public string PublishedAppName { get; }

        public bool IsPublishedAppSession => PublishedAppName.Length > 0;

        public bool ExitCWAInPublishedAppSession => false;

        public bool IsConnectionToResourceAllowed(IResource resource)
        {
            return !IsPublishedAppSession || resource?.RID == null || !resource.RID.EndsWith(PublishedAppName, StringComparison.Ordinal);
        }

        public bool IsAppLaunchAllowed(string appName)
        {
            return !IsPublishedAppSession || !string.Equals(appName, PublishedAppName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
