// Part of the configuration service stand-in: how it signs each document it serves. A detached
// CMS/PKCS#7 signature (base64 DER, SHA-256) of the document text (UTF-8), made with the key of a
// PKCS#12 file and carrying its certificate and the chain's other certificates (DER files).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ConfigService
{
    public static class DocumentSigner
    {
        public static string Sign(string document, string pkcs12File, params string[] chainFiles)
        {
            var signer = new CmsSigner(new X509Certificate2(pkcs12File, string.Empty, X509KeyStorageFlags.Exportable))
            {
                IncludeOption = X509IncludeOption.EndCertOnly,
                DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1") // SHA-256
            };
            signer.Certificates.AddRange(chainFiles.Select(file => new X509Certificate2(file)).ToArray());
            var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(document)), true);
            cms.ComputeSignature(signer);
            return Convert.ToBase64String(cms.Encode());
        }
    }
}
