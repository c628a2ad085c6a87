using System;

namespace SSOnChecker
{
    /// <summary>A store whose single sign-on readiness can be checked</summary>
    public interface IStore
    {
        /// <summary>The name of the store</summary>
        String Name { get; set; }

        /// <summary>The URL of the store</summary>
        Uri Url { get; }

        /// <summary>Gets whether the client allows passthrough (integrated Windows authentication) to the store</summary>
        /// <returns>true if the client sends the logged-on user's credentials to the store</returns>
        bool IsPassthroughAllowed();
    }
}
