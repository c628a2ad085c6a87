/*
 * Holds the server-side TLS settings for an accepted connection: certificate, whether a client
 * certificate is required, revocation checking and allowed protocols, plus a lazily created bag of
 * custom properties. StreamHookAsync turns the raw accepted stream into the stream used afterward,
 * and by default wraps it in an SslStream that authenticates as server with these settings. Each
 * new instance copies the static DefaultStreamHookAsync into StreamHookAsync, so replacing the
 * static hook affects only instances created afterward. RetrieveCertificate looks up a certificate
 * in an X509 store to supply as Certificate.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Core
{
    public class SslServerOptions
    {
        private X509Certificate m_certificate;
        private bool m_clientCertificateRequired;
        private bool m_checkCertificateRevocation;
        /// <summary>
        /// Defaults to TLS 1.2 only; the default hook passes this set to AuthenticateAsServerAsync.
        /// </summary>
        private SslProtocols m_enabledSslProtocols = SslProtocols.Tls12;
        private DynamicProperties m_customProperties;

        public X509Certificate Certificate
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return m_certificate;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                m_certificate = value;
            }
        }

        public bool ClientCertificateRequired
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return m_clientCertificateRequired;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                m_clientCertificateRequired = value;
            }
        }

        public bool CheckCertificateRevocation
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return m_checkCertificateRevocation;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                m_checkCertificateRevocation = value;
            }
        }

        public SslProtocols EnabledSslProtocols
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return m_enabledSslProtocols;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                m_enabledSslProtocols = value;
            }
        }

        public DynamicProperties CustomProperties
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // Created on first read, so callers never see null; there is no setter.
                if (m_customProperties == null)
                {
                    m_customProperties = new DynamicProperties();
                }
                return m_customProperties;
            }
        }

        /// <summary>
        /// Wraps the caller's stream and returns the authenticated SslStream; a failed handshake
        /// surfaces as an exception from the awaited task.
        /// </summary>
        private static async Task<Stream> DefaultSslStreamHookAsync(SslServerOptions sslOptions, Stream stream)
        {
            System.Net.Security.SslStream sslStream = new System.Net.Security.SslStream(stream);
            await sslStream.AuthenticateAsServerAsync(sslOptions.Certificate, sslOptions.ClientCertificateRequired, sslOptions.EnabledSslProtocols, sslOptions.CheckCertificateRevocation).ConfigureAwait(false);

            return sslStream;
        }

        /// <summary>
        /// Initialized from the static default when the instance is constructed; a per-instance
        /// assignment overrides it.
        /// </summary>
        public Func<SslServerOptions, Stream, Task<Stream>> StreamHookAsync { get; set; } = DefaultStreamHookAsync;

        public static Func<SslServerOptions, Stream, Task<Stream>> DefaultStreamHookAsync { get; set; } = DefaultSslStreamHookAsync;

        /// <summary>
        /// Loads certificate from certificate store
        /// </summary>
        public static X509Certificate RetrieveCertificate(string findValue, bool validOnly = true, X509FindType findType = X509FindType.FindBySubjectName, StoreName storeName = StoreName.My, StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            X509Store store = new X509Store(storeName, storeLocation);

            try
            {
                store.Open(OpenFlags.ReadOnly);

                // With validOnly true, only certificates that pass chain validation are kept; for
                // the default FindBySubjectName, findValue matches any subject name that contains
                // it.
                var certCollection = store.Certificates.Find(findType, findValue, validOnly);
                if (certCollection.Count == 0)
                {
                    // No match throws, and the finally block still closes the store.
                    throw new ArgumentException("subjectName");
                }

                // When several certificates match, the first in the collection is returned.
                return certCollection[0];
            }
            finally
            {
                store.Close();
            }
        }
    }
}
