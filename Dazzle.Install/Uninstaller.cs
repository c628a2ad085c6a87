using System;
using System.IO;
using System.Linq;
using Dazzle.Logger;

namespace Dazzle.Install
{
    public static class Uninstaller
    {
        /// <summary>
        /// Removes dir and then each parent while it is empty, stopping at the first folder that is
        /// not empty, is missing, or is one of stopDirs (which are never removed).
        /// </summary>
        public static void RemoveEmptyParentFoldersAbove(string dir, string[] stopDirs)
        {
            while (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                string trimmed = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (stopDirs.Any(s => !string.IsNullOrEmpty(s) && s.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Equals(trimmed, StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }
                if (Directory.EnumerateFileSystemEntries(dir).Any())
                {
                    return;
                }

                Tracer.Install.Trace("Remove empty folder {0}", dir);
                Directory.Delete(dir);
                dir = Path.GetDirectoryName(trimmed);
            }
        }
    }
}
