/*
 * Keeps a shared map from string keys to image file paths in the configured cache directory, with
 * the files themselves as backing store. The map is built from the directory's .bmp and .png files
 * the first time Get or Put runs, so keys persist as file names without extension. Put writes PNG
 * data to disk and records the path, Remove drops keys and files by prefix, and Flush empties
 * both. Every access to s_cache, and the file work that goes with it, runs inside a lock on
 * s_cacheLock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Dazzle.Logger;
using Shared;

namespace Dazzle.ResourceProvider
{
    public static class ImageFileCache
    {
        /// <summary>
        /// Null until first use. PopulateCache fills it, and Flush replaces it with an empty map
        /// rather than null, so the directory is not rescanned afterwards.
        /// </summary>
        private static Dictionary<string, string> s_cache;
        private static object s_cacheLock = new object();

        /// <summary>
        /// Saved in place of a null Image, so a key put without an image still maps to a real file.
        /// </summary>
        private static readonly Bitmap s_noBitmap = new Bitmap(1, 1);
        /// <summary>
        /// Sentinel that _Get returns for a missing key, so the public Get methods can tell a
        /// missing key from a key mapped to null.
        /// </summary>
        private const string FlagNoSuchObject = ":::::flagNoSuchObject";

        /// <summary>
        /// Callers hold s_cacheLock. Creates the directory if needed and keys each file by its name
        /// without extension, so abc.png becomes key abc. If abc.bmp and abc.png both exist, the
        /// one enumerated later wins. Other extensions are ignored, and a null directory leaves the
        /// map empty.
        /// </summary>
        private static void PopulateCache()
        {
            s_cache = new Dictionary<string, string>();
            if (Config.ImageCacheDir != null)
            {
                if (!Directory.Exists(Config.ImageCacheDir))
                {
                    Directory.CreateDirectory(Config.ImageCacheDir);
                }

                foreach (string f in Directory.GetFiles(Config.ImageCacheDir))
                {
                    if (f.CustomEndsWith(".bmp", StringComparison.Ordinal))
                    {
                        string s = Path.GetFileNameWithoutExtension(f);
                        s_cache[s] = f;
                    }
                    else if (f.CustomEndsWith(".png", StringComparison.Ordinal))
                    {
                        string s = Path.GetFileNameWithoutExtension(f);
                        s_cache[s] = f;
                    }
                }
            }
        }


        public static string GetKey(string text)
        {
            return Utils.StrongIDFromName(text, 20);
        }

        // out context more like a ref context, if there is no existing 
        // cache value (or their cached value is null) we want to be 
        // able to tell this apart from returning a null value, hence
        // we return true/false to indicate this.

        public static bool Get(string key, out string data)
        {
            string s = _Get(key);
            if (s == FlagNoSuchObject)
            {
                data = null;
                return false;
            }
            else
            {
                data = s;
                return true;
            }
        }

        /// <summary>
        /// Same lookup, but a missing key and a key mapped to null both come back as null.
        /// </summary>
        public static string Get(string key)
        {
            string s = _Get(key);
            return (s == FlagNoSuchObject) ? null : s;
        }

        private static string _Get(string key)
        {
            string s;
            lock (s_cacheLock)
            {
                // The first access scans the disk inside the lock, so concurrent first callers
                // never build the map twice.
                if (s_cache == null)
                {
                    PopulateCache();
                }

                if (s_cache.TryGetValue(key, out s))
                {
                    return s;
                }
                else
                {
                    return FlagNoSuchObject;
                }
            }
        }

        /// <summary>
        /// Saves the image as key.png, deleting any existing file first, and maps the key to that
        /// path. If any step throws, the error is logged, the map is left unchanged, and the path
        /// is still returned.
        /// </summary>
        public static string Put(string key, Image data)
        {
            string f = Config.ImageCacheDir + "\\" + key + ".png";
            lock (s_cacheLock)
            {
                if (s_cache == null)
                {
                    PopulateCache();
                }

                try
                {
                    if (data == null)
                    {
                        data = s_noBitmap;
                    }

                    if (File.Exists(f))
                    {
                        File.Delete(f);
                    }

                    data.Save(f, ImageFormat.Png);
                    s_cache[key] = f;
                    return f;
                }
                catch (Exception e)
                {
                    Tracer.Icon.UninterestingError(e, "Failed to overwrite bitmap");
                }
            }

            return f;
        }

        /// <summary>
        /// Writes the bytes unchanged under a .png name without checking their format. Null bytes
        /// fall back to the placeholder bitmap through the Image overload.
        /// </summary>
        public static string Put(string key, Byte[] pngData)
        {
            if (pngData == null)
            {
                return Put(key, (Image)null);
            }

            string f = Config.ImageCacheDir + "\\" + key + ".png";
            lock (s_cacheLock)
            {
                if (s_cache == null)
                {
                    PopulateCache();
                }

                try
                {
                    if (File.Exists(f))
                    {
                        File.Delete(f);
                    }

                    File.WriteAllBytes(f, pngData);
                    s_cache[key] = f;
                    return f;
                }
                catch (Exception e)
                {
                    Tracer.Icon.UninterestingError(e, "Failed to overwrite bitmap");
                }
            }

            return f;
        }

        /// <summary>
        /// Removes the images whose keys start with the prefix, from the map and from disk.
        /// </summary>
        public static void Remove(string keyPrefix)
        {
            lock (s_cacheLock)
            {
                // ToList copies the matching keys first, because removing entries from a
                // Dictionary while enumerating its Keys throws. Does nothing to the map if it was
                // never populated.
                s_cache?.Keys.Where(key => key.StartsWith(keyPrefix, StringComparison.Ordinal)).ToList().ForEach(key => s_cache.Remove(key));
                if (Config.ImageCacheDir != null && Directory.Exists(Config.ImageCacheDir))
                {
                    // Matches files by the same prefix with a wildcard, so files of any extension
                    // are deleted.
                    foreach (string f in Directory.GetFiles(Config.ImageCacheDir, keyPrefix + "*"))
                    {
                        File.Delete(f);
                    }
                }
            }
        }

        public static void Flush()
        {
            lock (s_cacheLock)
            {
                s_cache = new Dictionary<string, string>();
                if (Config.ImageCacheDir != null)
                {
                    if (Directory.Exists(Config.ImageCacheDir))
                    {
                        // Each delete is tried on its own, so one failing file does not stop the
                        // rest.
                        foreach (string f in Directory.GetFiles(Config.ImageCacheDir))
                        {
                            try
                            {
                                File.Delete(f);
                            }
                            catch (Exception e)
                            {
                                Tracer.Icon.Error(e, "Error - ignore");
                            }
                        }
                    }
                }
            }
        }
    }
}
