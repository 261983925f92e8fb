// Part of the stand-in for the cloud servers: the certificates it serves. Made at each start, nothing is stored but
// the authority's PEM, which the app's process trusts through SSL_CERT_FILE.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Cloud
{
    /// <summary>
    /// A certificate authority made for this run and the server certificate it signs, for 127.0.0.1 and localhost.
    /// </summary>
    public sealed class LoopbackCertificates
    {
        /// <summary>The authority (public part) that a client must trust.</summary>
        public X509Certificate2 Authority { get; }

        /// <summary>The server's certificate with its private key.</summary>
        public X509Certificate2 Server { get; }

        private LoopbackCertificates(X509Certificate2 authority, X509Certificate2 server)
        {
            Authority = authority;
            Server = server;
        }

        /// <summary>Makes a new authority and a server certificate signed by it.</summary>
        public static LoopbackCertificates Create()
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            using (RSA authorityKey = RSA.Create(2048))
            using (RSA serverKey = RSA.Create(2048))
            {
                var authorityRequest = new CertificateRequest("CN=Cloud stand-in loopback authority", authorityKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                authorityRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                authorityRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                authorityRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(authorityRequest.PublicKey, false));
                X509Certificate2 authority = authorityRequest.CreateSelfSigned(now.AddDays(-1), now.AddYears(1));

                var serverRequest = new CertificateRequest("CN=localhost", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                names.AddDnsName("localhost");
                serverRequest.CertificateExtensions.Add(names.Build());
                serverRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                serverRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                serverRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                serverRequest.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(authority, true, false));
                byte[] serial = new byte[16];
                RandomNumberGenerator.Fill(serial);
                serial[0] &= 0x7F;
                using (X509Certificate2 signed = serverRequest.Create(authority, now.AddDays(-1), now.AddMonths(6), serial))
                using (X509Certificate2 withKey = signed.CopyWithPrivateKey(serverKey))
                {
                    // Exported and loaded again, so that the key outlives the RSA object on every platform.
                    X509Certificate2 server = X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
                    return new LoopbackCertificates(X509CertificateLoader.LoadCertificate(authority.RawData), server);
                }
            }
        }

        /// <summary>Writes the authority as PEM to <paramref name="path"/> (what SSL_CERT_FILE names).</summary>
        public void WriteAuthority(string path)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            File.WriteAllText(path, Authority.ExportCertificatePem() + "\n");
        }
    }
}
