using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// XML and naming helpers of the resource providers.
    /// </summary>
    public static class Utils
    {
        public static XmlElement AppendChild(this XmlElement parent, string name)
        {
            return Model.Utils.AppendChild(parent, name);
        }

        /// <summary>
        /// A stable id made from a name, usable as a file name: the first length hex digits of
        /// the name's SHA-256.
        /// </summary>
        public static string StrongIDFromName(string name, int length)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(name ?? string.Empty));
                string hex = BitConverter.ToString(hash).Replace("-", string.Empty);
                return hex.Substring(0, Math.Min(length, hex.Length));
            }
        }
    }
}
