/*
 * Generates a 2048-bit RSA key pair and builds an X.509 v3 certificate with BouncyCastle, signed
 * by its own key or by the issuer's private key. It then packs the key and certificate into a
 * password-protected PKCS#12 blob and loads that as an X509Certificate2.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Security.Tests
{
    // Certificates with private keys made for the tests, self-signed unless an issuer is given.
    static class TestCerts
    {
        public static X509Certificate2 Make(string subject, X509Certificate2 issuer = null, DateTime? notAfter = null, string password = "test")
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            var builder = new X509V3CertificateGenerator();
            builder.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            builder.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name(subject));
            // The issuer name copies the issuer's Subject string, or repeats the subject when
            // self-signed.
            builder.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name(issuer?.Subject ?? subject));
            // Starting two days back makes the certificate already valid when checked.
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            builder.SetNotAfter(notAfter ?? DateTime.UtcNow.AddYears(1));
            builder.SetPublicKey(keys.Public);
            // The issuer must carry a private key, which is converted to BouncyCastle form to
            // sign.
            AsymmetricKeyParameter signer = issuer == null ? keys.Private : DotNetUtilities.GetKeyPair(issuer.PrivateKey).Private;
            Org.BouncyCastle.X509.X509Certificate cert = builder.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signer));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(cert) });
            var pfx = new MemoryStream();
            store.Save(pfx, password.ToCharArray(), new SecureRandom());
            // Exportable keeps the key readable, so this certificate can later act as an issuer in
            // the conversion above.
            return new X509Certificate2(pfx.ToArray(), password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        }
    }
}
