using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Encoder = AplGen.Encoder;
using Xunit;

namespace Security.Tests
{
    // Self-signed certificates (CN=name) made by Debian's openssl.
    static class Openssl
    {
        public static string Run(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        // Writes dir/name.pem and dir/name.pfx (password "senha", with ciphers mono reads); returns the certificate with its key.
        public static X509Certificate2 Certificate(string dir, string name)
        {
            string stem = Path.Combine(dir, name);
            Run("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=" + name + " -keyout " + stem + ".key -out " + stem + ".pem");
            Run("pkcs12 -export -in " + stem + ".pem -inkey " + stem + ".key -out " + stem + ".pfx -passout pass:senha -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            return new X509Certificate2(stem + ".pfx", "senha", X509KeyStorageFlags.Exportable);
        }
    }

    public class EncoderTests
    {
        [Fact]
        public void GetRSAWithSHA1SignsWithTheUsersCertificate()
        {
            string dir = TestEnv.Enter("");
            X509Certificate2 cert;
            RSAParameters parameters;
            // Mono's key store loses a key when one of its private numbers has a leading zero byte: such keys are made again.
            do parameters = ((RSA)(cert = Openssl.Certificate(dir, "assinante")).PrivateKey).ExportParameters(true);
            while (new[] { parameters.D, parameters.P, parameters.Q, parameters.DP, parameters.DQ, parameters.InverseQ }.Any(b => b[0] == 0));
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            // mono's store keeps only the certificate; it finds the key in the container named by the hex hash
            // (by the signature's algorithm, SHA-256 here) of the certificate's to-be-signed part.
            byte[] raw = cert.RawData;
            string container = BitConverter.ToString(SHA256.Create().ComputeHash(raw, 4, 4 + (raw[6] << 8 | raw[7]))).Replace("-", "");
            var key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container });
            key.ImportParameters(parameters);
            key.PersistKeyInCsp = true;
            try
            {
                string signature = null, message = null;
                Assert.True(new Encoder().GetRSAWithSHA1(cert.SerialNumber.ToLower(), "dados", ref signature), signature);
                Assert.True(cert.GetRSAPublicKey().VerifyData(Encoding.ASCII.GetBytes("dados"), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
                Assert.False(new Encoder().GetRSAWithSHA1("00", "dados", ref message));
                Assert.Equal("Certificate instance is empty.", message);
            }
            finally
            {
                store.Remove(cert);
                key.PersistKeyInCsp = false;
                key.Clear();
            }
        }
    }
}
