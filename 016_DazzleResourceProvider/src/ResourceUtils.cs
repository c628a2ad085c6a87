using System;
using System.IO;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Helpers for resource ids and resource images.
    /// </summary>
    public static class ResourceUtils
    {
        /// <summary>
        /// Separates the provider id from the provider's own resource id in a RID.
        /// </summary>
        public const char RidSeparator = '|';

        public static string MakeRID(string providerId, string resourceId)
        {
            return providerId + RidSeparator + resourceId;
        }

        /// <summary>
        /// The provider part of a RID, or null when the RID has none.
        /// </summary>
        public static string ProviderIdFromRID(string rid)
        {
            int i = rid == null ? -1 : rid.IndexOf(RidSeparator);
            return i < 0 ? null : rid.Substring(0, i);
        }

        /// <summary>
        /// Copies an image to a new temporary file, so that the original can change or go while
        /// the copy is shown. Returns null when there is no image to copy.
        /// </summary>
        public static string CopyToTempImageFile(string imageFile)
        {
            if (string.IsNullOrEmpty(imageFile) || !File.Exists(imageFile))
            {
                return null;
            }

            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(imageFile));
            File.Copy(imageFile, temp);
            return temp;
        }
    }
}
