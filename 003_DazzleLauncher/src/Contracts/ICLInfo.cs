#region Using Directives

using Dazzle.Launcher.Models;

#endregion

namespace Dazzle.Launcher.Contracts
{
/// <summary>
    /// The interface has methods will provide the basic connection lease information
    /// </summary>
    public interface ICLInfo
    {
        /// <summary>
        /// Order in which ICA and lease launches are tried for this resource.
        /// </summary>
        LaunchPreference Preference
        {
            get;
        }
        string ResourceKey
        {
            get;
        }

        bool LeaseSupported
        {
            get;
        }

        string LeaseType
        {
            get;
        }

        /// <summary>
        /// Numeric lease version of the resource, alongside LeaseType.
        /// </summary>
        double LeaseVersion
        {
            get;
        }

        string DisplayName
        {
            get;
        }
    }
}
