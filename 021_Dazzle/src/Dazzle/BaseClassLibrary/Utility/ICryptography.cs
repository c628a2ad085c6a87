/*
 * Entropy from a reference and a salt, and token encryption with either a fixed mode or one named
 * in JSON parameters.
 */
namespace Dazzle.BaseClassLibrary.Utility
{
    public interface ICryptography
    {
        byte[] GenerateEntropy(string reference, string salt);
        string Encrypt(string data, byte[] entropy);
        string Decrypt(string data, byte[] entropy);
        string EncryptV2(string salt, string paramsJson);
        string DecryptV2(string salt, string paramsJson);
    }
}
