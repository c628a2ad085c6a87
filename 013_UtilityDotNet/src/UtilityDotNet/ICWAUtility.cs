namespace UtilityDotNet
{
    /// <summary>
    /// File lookups of CWAHelper, behind an interface so that other sources can be handed in.
    /// </summary>
    public interface ICWAUtility
    {
        /// <summary>
        /// The package version in the given AppxManifest.xml; empty when it cannot be read.
        /// </summary>
        string GetStoredVersion(string manifestPath);

        /// <summary>
        /// The branch the build was made from, as named in the given BuildInformation.txt; empty
        /// when it cannot be read.
        /// </summary>
        string GetBranchName(string buildInformationPath);

        /// <summary>
        /// The Obrotro folder under Program Files.
        /// </summary>
        string GetProgramFilesObrotroLocation();
    }
}
