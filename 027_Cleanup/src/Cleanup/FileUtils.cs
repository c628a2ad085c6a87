/*
 * Deletes files and folders for the cleanup steps without letting errors escape. Paths are
 * expanded from environment variables first, and failures are traced and swallowed. A shared
 * static list names folders that directory deletion must keep, so NoteDirectoryToLeave must run
 * before SafeDeleteDirectory for a folder to be protected. Directory deletion first tries one
 * recursive delete. If a protected folder lies inside, or that delete throws, it falls back to
 * deleting file by file and recursing into each subfolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dazzle;
using Dazzle.Logger;

namespace Cleanup
{
    static class FileUtils
    {
        /// <summary>
        /// A protected folder is matched as an exact string after expansion. Example with C:\x\keep
        /// protected: C:\x is not deleted in one call. Its files are removed, the recursive call
        /// skips C:\x\keep, C:\x\other is deleted, and C:\x itself is kept.
        /// </summary>
        internal static void SafeDeleteDirectory(string dir)
        {
            dir = Utils.ExpandEnvironmentVariables(dir);

            if (!Directory.Exists(dir))
            {
                return;
            }

            bool left = false;

            using (Tracer.CleanUp.Block("TryScrubDir {0}", dir))
            {
                try
                {
                    foreach (string leaveDirectory in leaveDirectories)
                    {
                        if (leaveDirectory.Equals(dir, StringComparison.OrdinalIgnoreCase))
                        {
                            // Returning inside the using still disposes the trace block. A
                            // protected folder is left untouched, its files included.
                            return;
                        }

                        // The trailing separator stops a sibling from matching on a shared prefix.
                        // For example, protecting C:\a\bc does not count as being inside C:\a\b.
                        if (leaveDirectory.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        {
                            Tracer.CleanUp.Trace("Leave sub directory {0}", leaveDirectory);
                            left = true;
                            break;
                        }
                    }

                    if (!left)
                    {
                        Directory.Delete(dir, true);
                        return;
                    }
                    else
                    {
                        Tracer.CleanUp.Trace("Leave directory child - care");
                    }
                }
                catch (Exception ex)
                {
                    Tracer.CleanUp.Error(ex, "Fast Scrub failed- do slow ");
                }

                // chances are one of the files is locked - try to delete as many as possible

                // first scrub the files
                try
                {
                    // Reached both when a protected child exists and when the fast delete threw.
                    // Read-only is cleared first because File.Delete fails on read-only files, and
                    // a file that still fails is traced while the rest are still tried.
                    foreach (string path in Directory.GetFiles(dir))
                    {
                        try
                        {
                            File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
                            File.Delete(path);
                        }
                        catch (Exception ex)
                        {
                            Tracer.CleanUp.Error(ex, "Failed to delete {0}", path);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.CleanUp.Error(ex, "Error scrubbing files in {0} (ignore)", dir);
                }

                try
                {
                    foreach (string subdir in Directory.GetDirectories(dir))
                    {
                        // Each subfolder gets the full protection check again, so a protected
                        // folder is honoured at any depth.
                        SafeDeleteDirectory(subdir);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.CleanUp.Error(ex, "Scrub5");
                }

                // A folder holding a protected child is never deleted itself. Otherwise a second
                // recursive delete is tried once the files that could go are gone.
                if (!left)
                {
                    try
                    {
                        File.SetAttributes(dir, File.GetAttributes(dir) & ~FileAttributes.ReadOnly);
                    }
                    catch (Exception ex)
                    {
                        Tracer.CleanUp.Error(ex, "Error setting directory attributes");
                    }
                    // then scrub the folder
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception ex)
                    {
                        Tracer.CleanUp.Error(ex, "Error deleting directory");
                    }
                }

                Tracer.CleanUp.Trace("Scrub done");
            }
        }

        internal static void SafeDeleteFile(string file)
        {
            try
            {
                file = Utils.ExpandEnvironmentVariables(file);

                if (System.IO.File.Exists(file))
                {
                    System.IO.File.SetAttributes(file, System.IO.File.GetAttributes(file) & ~System.IO.FileAttributes.ReadOnly);
                    System.IO.File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                Tracer.CleanUp.Error(ex, "Error deleting file (ignore)");
            }
        }

        /// <summary>
        /// Stores the expanded path with no check for duplicates or existence, and the entry stays
        /// for the life of the process.
        /// </summary>
        internal static void NoteDirectoryToLeave(string dir)
        {
            dir = Utils.ExpandEnvironmentVariables(dir);
            leaveDirectories.Add(dir);
        }

        private static readonly IList<string> leaveDirectories = new List<string>();
    }
}
