/*
 * Turns a reference and a salt into entropy and protects token strings with it. Encrypt and
 * Decrypt use the mode given at construction; the V2 methods read the token and reference from
 * JSON and may name another mode. Decrypting needs the same reference (case aside), the same salt
 * and the same Windows user as encrypting.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Dazzle.BaseClassLibrary.Utility
{
    /// <summary>
    /// Protects tokens for storage: with CPAPI they are encrypted with the user's data-protection
    /// key and the given entropy (base64 text); with None they are kept as they are.
    /// </summary>
    public class Cryptography : ICryptography
    {
        private readonly ProtectionMode mode;

        public Cryptography(ProtectionMode mode)
        {
            this.mode = mode;
        }

        public byte[] GenerateEntropy(string reference, string salt)
        {
            using (var sha = SHA256.Create())
            {
                // The reference is lower-cased before the salt is appended, so "Store" and "store"
                // give the same 32-byte hash; a null reference counts as no text.
                return sha.ComputeHash(Encoding.UTF8.GetBytes((reference ?? string.Empty).ToLowerInvariant() + salt));
            }
        }

        public string Encrypt(string data, byte[] entropy)
        {
            return Encrypt(data, entropy, mode);
        }

        public string Decrypt(string data, byte[] entropy)
        {
            return Decrypt(data, entropy, mode);
        }

        /// <summary>
        /// paramsJson: {"referenceUri", "token", "protectionMode"}; a missing mode uses this
        /// instance's mode.
        /// </summary>
        public string EncryptV2(string salt, string paramsJson)
        {
            var p = JObject.Parse(paramsJson);
            return Encrypt((string)p["token"], GenerateEntropy((string)p["referenceUri"], salt), ModeOf(p));
        }

        public string DecryptV2(string salt, string paramsJson)
        {
            var p = JObject.Parse(paramsJson);
            return Decrypt((string)p["token"], GenerateEntropy((string)p["referenceUri"], salt), ModeOf(p));
        }

        private ProtectionMode ModeOf(JObject p)
        {
            // Case-insensitive, so "cpapi" selects CPAPI; a missing or unrecognised value falls
            // back to the constructor's mode.
            return Enum.TryParse((string)p["protectionMode"], true, out ProtectionMode m) ? m : mode;
        }

        private static string Encrypt(string data, byte[] entropy, ProtectionMode mode)
        {
            // Null or empty tokens come back unchanged in both modes and never reach
            // ProtectedData.
            if (mode == ProtectionMode.None || string.IsNullOrEmpty(data))
            {
                return data;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), entropy, DataProtectionScope.CurrentUser));
        }

        private static string Decrypt(string data, byte[] entropy, ProtectionMode mode)
        {
            if (mode == ProtectionMode.None || string.IsNullOrEmpty(data))
            {
                return data;
            }
            // Only base64 text decodes; other text makes FromBase64String throw, and the wrong
            // entropy or user makes Unprotect throw.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data), entropy, DataProtectionScope.CurrentUser));
        }
    }
}
