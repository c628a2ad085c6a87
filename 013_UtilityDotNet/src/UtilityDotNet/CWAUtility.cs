/*
 * Implements ICWAUtility by reading a package manifest and a build information file from disk and
 * by building the Obrotro path under Program Files. Both readers catch every exception and return
 * an empty string, so a missing, unreadable or malformed file looks the same to callers as an
 * absent value.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UtilityDotNet
{
    public class CWAUtility : ICWAUtility
    {
        private const string ObrotroBaseFolderName = "Obrotro";
        private const string BranchKey = "Branch";

        /// <summary>
        /// Reads the Version attribute of the manifest's Identity element, for example
        /// &lt;Identity Name="..." Version="24.3.0.64" /&gt;.
        /// </summary>
        public string GetStoredVersion(string manifestPath)
        {
            try
            {
                if (string.IsNullOrEmpty(manifestPath) || !File.Exists(manifestPath))
                    return string.Empty;

                // Only direct children of the root are searched, matched by local name so any XML
                // namespace on the manifest is ignored.
                var identity = XDocument.Load(manifestPath).Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Identity");
                // The string cast of a null attribute gives null, which becomes empty.
                return (string)identity?.Attribute("Version") ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the line "Branch: name" (or "Branch=name") of the build information file.
        /// </summary>
        public string GetBranchName(string buildInformationPath)
        {
            try
            {
                if (!File.Exists(buildInformationPath))
                    return string.Empty;

                foreach (string line in File.ReadAllLines(buildInformationPath))
                {
                    int separator = line.IndexOfAny(new[] { ':', '=' });
                    // Example: "  branch = main " splits at index 9; the key trims to "branch",
                    // matches case-insensitively, and "main" is returned. The first matching line
                    // wins, and a separator at index 0 is skipped.
                    if (separator > 0 && line.Substring(0, separator).Trim().Equals(BranchKey, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(separator + 1).Trim();
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        public string GetProgramFilesObrotroLocation()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ObrotroBaseFolderName);
        }
    }
}
