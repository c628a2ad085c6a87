using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using AccountConfig;
using Dazzle;
using Dazzle.Logger;
using Newtonsoft.Json;

namespace AccountConfigLib
{
    /// <summary>
    /// What the account flows share with the program: the handlers through which the program lists,
    /// switches and creates stores, and the checks of settings, certificates and signed payloads
    /// that the page asks for.
    /// </summary>
    public static class AccountConfigCommon
    {
        /// <summary>Raised with GetAccountsEventArgs; the handler answers through its Callback.</summary>
        public static EventHandler GetAccountsHandler;

        /// <summary>Raised with SwitchStoreArgs.</summary>
        public static EventHandler SwitchProviderHandler;

        /// <summary>Raised with CreateDummyProviderArgs for each store found by address discovery.</summary>
        public static EventHandler CreateDummyProviderHandler;

        /// <summary>
        /// Address discovery without settings endpoints: each "serviceURL" store becomes a
        /// placeholder store, and the selected one is switched to.
        /// </summary>
        public static void SetAddressDiscoveredStoreURLs(string storeUrlWithAddress)
        {
            var address = JsonConvert.DeserializeObject<DiscoveredStoreWithAddress>(storeUrlWithAddress);
            foreach (var store in address?.storeUrls ?? Enumerable.Empty<AddressDiscoveredStore>())
            {
                if (string.Equals(store.type, "serviceURL", StringComparison.OrdinalIgnoreCase))
                {
                    CreateDummyProviderHandler?.Invoke(null, new CreateDummyProviderArgs
                    {
                        storeUrl = store.storeUrl,
                        sourceAddress = address.address,
                        isEmail = address.isEmail,
                        configuredByAdmin = address.configuredByAdmin,
                        gacsStoreAllowType = store.gacsStoreAllowType
                    });
                }
            }
            var selected = address?.storeUrls?.FirstOrDefault(s => s.isSelected);
            if (selected != null)
            {
                SwitchProviderHandler?.Invoke(null, new SwitchStoreArgs { switchUsingConfigUrl = selected.storeUrl });
            }
        }

        /// <summary>
        /// Picks the store to add of those a configuration names ({type, storeUrls, address}): the
        /// first absolute http(s) URL that the settings allow (http only when allowed).
        /// </summary>
        public static AccountConfigCallbackResponse ValidateConfigSettings(string jsonParams)
        {
            var request = JsonConvert.DeserializeObject<ConfigSettingsRequestObject>(jsonParams);
            var selected = request?.storeUrls?.FirstOrDefault(url =>
                Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && Config.IsHttpAllowed)));
            if (selected == null)
            {
                return AccountConfigCallbackResponse.GenerateFailureCallbackPayload((int)ErrorStatus.InvalidUrl, "no allowed store address in the configuration", "");
            }
            return AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new ValidateConfigSettingsCallbackPayload { selectedStoreUrl = selected });
        }

        /// <summary>Validates a certificate (base64 DER or PEM) and its chain against the machine's trust.</summary>
        public static AccountConfigCallbackResponse ValidateCertChain(string certificate)
        {
            bool valid;
            try
            {
                valid = IsTrusted(new X509Certificate2(Convert.FromBase64String(StripPem(certificate))), null);
            }
            catch (Exception ex)
            {
                Tracer.AccountConfig.Trace("Certificate could not be read: " + ex.Message);
                valid = false;
            }
            return AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new ValidatePublicCertChainCallbackPayload { validateResult = valid ? "valid" : "invalid" });
        }

        /// <summary>
        /// Checks a signed payload ({signature, payload}): the signature is a detached CMS/PKCS#7
        /// signature (base64 DER) of the payload text (UTF-8) that carries the signer's certificate
        /// chain; each signature must verify with its signing certificate's public key, and that
        /// certificate's chain (with the certificates the signature carries) must be trusted.
        /// </summary>
        public static AccountConfigCallbackResponse ValidateCertChainAndPayload(string jsonParams)
        {
            var request = JsonConvert.DeserializeObject<ValidateCertChainAndPayloadParams>(jsonParams);
            bool valid = false;
            if (!string.IsNullOrEmpty(request?.signature) && request.payload != null)
            {
                try
                {
                    var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(request.payload)), true);
                    cms.Decode(Convert.FromBase64String(request.signature));
                    cms.CheckSignature(true);
                    valid = cms.SignerInfos.Count > 0 && cms.SignerInfos.Cast<SignerInfo>().All(signer => IsTrusted(signer.Certificate, cms.Certificates));
                }
                catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
                {
                    Tracer.AccountConfig.Trace("Signature refused: " + ex.Message);
                }
            }
            return AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new ValidateCertificateAndPayloadCallback { isValid = valid });
        }

        /// <summary>Whether the certificate's chain, built with the extra certificates, ends in a trusted root.</summary>
        private static bool IsTrusted(X509Certificate2 certificate, X509Certificate2Collection extra)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (extra != null)
                {
                    chain.ChainPolicy.ExtraStore.AddRange(extra);
                }
                return certificate != null && chain.Build(certificate);
            }
        }

        private static string StripPem(string certificate)
        {
            return string.Concat((certificate ?? string.Empty).Split('\n').Where(l => !l.StartsWith("-----")).Select(l => l.Trim()));
        }
    }
}
