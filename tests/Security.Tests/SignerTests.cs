/*
 * Tests CAdES signing, validation and signature reading through bry, using certificates made at
 * run time with BouncyCastle: a self-signed root and person certificates issued by it. Person
 * certificates go into the current user's My store with their keys in named key containers. The
 * root goes into Root only when a test adds it. Every store entry and key container registers an
 * undo action, which Dispose runs in the order they were added. Sign, Validate and Data wrap bry's
 * methods with paths under the test's directory, and Alter changes one byte of the embedded
 * content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AplGen;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using Xunit;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace Security.Tests
{
    // S30, S31: CAdES signatures through VelvibexAssinadorBry (engine BRY), with a root CA and ICP-Brasil-like
    // certificates ("NAME:CPF" in the CN) that the test puts into mono's current-user stores and removes after.
    public class SignerTests : IDisposable
    {
        const string Cpf = "12345678900";
        /// <summary>
        /// CERT_CNPJ is set to the same number as Cpf, so the company lookup finds the certificate
        /// whose CN ends in that number.
        /// </summary>
        readonly string dir = TestEnv.Enter(TestEnv.Database + "CERT_CNPJ=" + Cpf + "\n[WEB]\nCAR_TEMPO=N\nACT_URL=https://act.invalid\nACT_LOGIN=u\nACT_SENHA=s\nACT_PORTA=443\n");
        readonly List<Action> undo = new List<Action>();
        /// <summary>
        /// This key signs the root itself and every person certificate.
        /// </summary>
        readonly AsymmetricCipherKeyPair rootKey = Key();
        readonly BcCertificate root;
        readonly VelvibexAssinadorBry bry = new VelvibexAssinadorBry();

        public SignerTests()
        {
            // The root is self-signed, with the same subject and issuer and its own key, and is
            // valid for ten days.
            root = Issue("CN=AC Raiz Teste", rootKey, rootKey, "CN=AC Raiz Teste", 10);
            File.WriteAllText(dir + "/doc.txt", "documento clinico de teste");
        }

        public void Dispose() => undo.ForEach(a => a());

        // Mono's store loses a key when one of its private numbers has a leading zero byte: such keys are drawn again.
        static AsymmetricCipherKeyPair Key()
        {
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair key;
            RSAParameters r;
            do r = DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)(key = gen.GenerateKeyPair()).Private);
            while (new[] { r.D, r.P, r.Q, r.DP, r.DQ, r.InverseQ }.Any(b => b[0] == 0));
            return key;
        }

        static BcCertificate Issue(string subject, AsymmetricCipherKeyPair key, AsymmetricCipherKeyPair issuerKey, string issuer, int days)
        {
            var gen = new X509V3CertificateGenerator();
            // Certificates made at different ticks get different serial numbers, and the
            // revocation list below relies on that serial.
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetIssuerDN(new X509Name(issuer));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            // NotBefore is two days back. With days of -1, NotAfter falls in the past, so the
            // certificate is already expired.
            gen.SetNotAfter(DateTime.UtcNow.AddDays(days));
            gen.SetPublicKey(key.Public);
            return gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", issuerKey.Private));
        }

        void Add(StoreName name, BcCertificate cert)
        {
            // Only the DER-encoded public certificate goes into the store. The key is imported
            // separately in Person.
            var net = new X509Certificate2(cert.GetEncoded());
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(net);
            store.Close();
            // The undo reopens the same store and removes the same certificate object.
            undo.Add(() => { store.Open(OpenFlags.ReadWrite); store.Remove(net); store.Close(); });
        }

        // A person's certificate in My; mono finds its key in the key container named after the hash of the TBS part.
        BcCertificate Person(string cn, int days = 1)
        {
            var key = Key();
            var cert = Issue("CN=" + cn + ",O=ICP-Brasil", key, rootKey, "CN=AC Raiz Teste", days);
            // The hex of the 32-byte SHA-256 digest gives a 64-character uppercase container name.
            var csp = new CspParameters { KeyContainerName = Hex.ToHexString(DigestUtilities.CalculateDigest("SHA-256", cert.GetTbsCertificate())).ToUpperInvariant() };
            var rsa = new RSACryptoServiceProvider(csp);
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)key.Private));
            // The imported key stays in the named container after rsa goes out of scope.
            rsa.PersistKeyInCsp = true;
            // Opening the same container with PersistKeyInCsp false and calling Clear deletes the
            // key.
            undo.Add(() => new RSACryptoServiceProvider(csp) { PersistKeyInCsp = false }.Clear());
            Add(StoreName.My, cert);
            return cert;
        }

        /// <summary>
        /// Every signature uses the same document type. Setting company asks for the company
        /// certificate instead of the one for cpf.
        /// </summary>
        string Sign(string input, int type, string cpf, string output, bool company = false) =>
            bry.assinar(dir + "/" + input, type, cpf, dir + "/" + output, VelvibexAssinadorBry.DOC_PRESCRICAO_DE_MEDICAMENTO, company);

        int Validate(string file, out string msg)
        {
            msg = "";
            // msg receives the validation report, and the int is the result code.
            return bry.validarDocumento(dir + "/" + file, ref msg, VelvibexAssinadorBry.ASSINATURA_BRY);
        }

        string Data(string file, string key, int position = 0)
        {
            string value = "";
            // position selects the signer. The lookup must succeed for the value to be returned.
            Assert.True(bry.BuscaDadosAssinatura(dir + "/" + file, position, key, ref value, VelvibexAssinadorBry.ASSINATURA_BRY));
            return value;
        }

        [Fact]
        public void Assinar_SignsWithTheCertificateOfTheCpf()
        {
            Add(StoreName.Root, root);
            Person("OUTRO MEDICO:11111111111");
            Person("FULANO DE TAL:" + Cpf);

            // Two person certificates are in My, so the signer check below shows the one matching
            // Cpf was chosen.
            Assert.Equal("SUCESSO", Sign("doc.txt", VelvibexAssinadorBry.ASSINATURA_SIMPLES, Cpf, "doc.p7s"));
            var cms = new CmsSignedData(File.ReadAllBytes(dir + "/doc.p7s"));
            var content = new MemoryStream();
            cms.SignedContent.Write(content);
            // The signature is attached, and the signed content is the document's exact bytes.
            Assert.Equal(File.ReadAllBytes(dir + "/doc.txt"), content.ToArray());
            var signer = cms.GetSignerInfos().GetSigners().Single();
            Assert.Contains("FULANO DE TAL", cms.GetCertificates().EnumerateMatches(signer.SignerID).Single().SubjectDN.ToString());
            Assert.NotNull(signer.SignedAttributes[Org.BouncyCastle.Asn1.Cms.CmsAttributes.SigningTime]);
            // The company certificate: the one whose subject holds [SMART] CERT_CNPJ.
            Assert.Equal("SUCESSO", Sign("doc.txt", VelvibexAssinadorBry.ASSINATURA_SIMPLES, "", "empresa.p7s", true));
            // No certificate of that CPF: nothing is signed, not even with another person's certificate.
            Assert.Equal("Certificado não encontrado para o CPF 99999999999", Sign("doc.txt", VelvibexAssinadorBry.ASSINATURA_SIMPLES, "99999999999", "outro.p7s"));
            Assert.False(File.Exists(dir + "/outro.p7s"));
            // The input is read before the try, so a missing one throws.
            Assert.Throws<FileNotFoundException>(() => Sign("nada.txt", VelvibexAssinadorBry.ASSINATURA_SIMPLES, Cpf, "nada.p7s"));
        }

        [Fact]
        public void Assinar_RootNotTrusted_GivesIndeterminateReport()
        {
            // The root is not added to Root here, so the chain cannot reach a trusted root.
            Person("FULANO DE TAL:" + Cpf);

            string result = Sign("doc.txt", VelvibexAssinadorBry.ASSINATURA_SIMPLES, Cpf, "doc.p7s");

            Assert.StartsWith("Assinatura indeterminada. Esta assinatura contém erros:", result);
            Assert.Contains("raiz confiável", result);
            Assert.Equal(0, Validate("doc.p7s", out _));
            // Changed content on the untrusted chain: the failed integrity, not the chain, decides.
            Alter("doc.p7s", "alterado.p7s");
            Assert.Equal(VelvibexAssinadorBry.INVALIDA, Validate("alterado.p7s", out string msg));
            Assert.Contains("Assinatura não íntegra", msg);
            string estado = "";
            // An indeterminate signature makes the lookup return false, but it still fills in the
            // state text.
            Assert.False(bry.BuscaDadosAssinatura(dir + "/doc.p7s", 0, VelvibexAssinadorBry.ESTADOASSINATURA, ref estado, VelvibexAssinadorBry.ASSINATURA_BRY));
            Assert.Equal("Estado da assinatura: assinatura indeterminada", estado);
        }

        [Fact]
        public void Verification_ExpiredAndRevokedCertificates_AreIndeterminate()
        {
            Add(StoreName.Root, root);
            Person("VENCIDO:22222222222", -1);
            var person = Person("FULANO DE TAL:" + Cpf);

            Assert.Contains("Certificado expirado: VENCIDO:22222222222", Sign("doc.txt", VelvibexAssinadorBry.ASSINATURA_SIMPLES, "22222222222", "vencido.p7s"));

            Assert.Equal("SUCESSO", Sign("doc.txt", VelvibexAssinadorBry.ASSINATURA_SIMPLES, Cpf, "doc.p7s"));
            // The list is issued by the root and revokes the person's serial as of 30 minutes ago.
            // It replaces the signed data's revocation lists while keeping its certificates.
            var crl = new X509V2CrlGenerator();
            crl.SetIssuerDN(root.SubjectDN);
            crl.SetThisUpdate(DateTime.UtcNow.AddHours(-1));
            crl.AddCrlEntry(person.SerialNumber, DateTime.UtcNow.AddMinutes(-30), CrlReason.KeyCompromise);
            var cms = new CmsSignedData(File.ReadAllBytes(dir + "/doc.p7s"));
            cms = CmsSignedData.ReplaceCertificatesAndCrls(cms, cms.GetCertificates(),
                CollectionUtilities.CreateStore(new[] { crl.Generate(new Asn1SignatureFactory("SHA256WithRSA", rootKey.Private)) }));
            File.WriteAllBytes(dir + "/revogado.p7s", cms.GetEncoded());

            // This is the constant as named, and it differs from INVALIDA.
            Assert.Equal(VelvibexAssinadorBry.INDERTEMINADA, Validate("revogado.p7s", out string msg));
            Assert.Contains("Certificado revogado: FULANO DE TAL:" + Cpf, msg);
        }

        [Fact]
        public void Reading_CountsDataValidationAndChain()
        {
            Add(StoreName.Root, root);
            var person = Person("FULANO DE TAL:" + Cpf);
            Person("BELTRANO:98765432100");
            Assert.Equal("SUCESSO", Sign("doc.txt", VelvibexAssinadorBry.ASSINATURA_SIMPLES, Cpf, "doc.p7s"));

            Assert.Equal(1, bry.BuscaQuantidadeAssinaturas(dir + "/doc.p7s", VelvibexAssinadorBry.ASSINATURA_BRY));
            Assert.Equal("FULANO DE TAL", Data("doc.p7s", VelvibexAssinadorBry.ASSINADOR));
            // The quoted slashes keep the date separator "/" whatever the culture.
            Assert.Equal(DateTime.Now.ToString("dd'/'MM'/'yyyy"), Data("doc.p7s", VelvibexAssinadorBry.DATA));
            // The signing hour must fall within the last two minutes of the local time.
            Assert.InRange((DateTime.Now - DateTime.Today.Add(TimeSpan.Parse(Data("doc.p7s", VelvibexAssinadorBry.HORA)))).TotalMinutes, 0, 2);
            // The offset is compared in zzz form, such as "-03:00".
            Assert.Equal(string.Format("{0:zzz}", DateTime.Now), Data("doc.p7s", VelvibexAssinadorBry.UTC));
            Assert.Equal("assinatura válida", Data("doc.p7s", VelvibexAssinadorBry.ESTADOASSINATURA));
            Assert.Equal(1, Validate("doc.p7s", out _));

            // A co-signature adds a signer; a counter-signature signs a signer and adds none.
            Assert.Equal("SUCESSO", Sign("doc.p7s", VelvibexAssinadorBry.COASSINATURA, "98765432100", "co.p7s"));
            Assert.Equal(2, bry.BuscaQuantidadeAssinaturas(dir + "/co.p7s", VelvibexAssinadorBry.ASSINATURA_BRY));
            Assert.Equal("BELTRANO", Data("co.p7s", VelvibexAssinadorBry.ASSINADOR, 1));
            Assert.Equal("SUCESSO", Sign("co.p7s", VelvibexAssinadorBry.CONTRA_ASSINATURA, Cpf, "contra.p7s"));
            Assert.Equal(2, bry.BuscaQuantidadeAssinaturas(dir + "/contra.p7s", VelvibexAssinadorBry.ASSINATURA_BRY));
            // Each of the two signers carries exactly one counter-signature.
            Assert.True(new CmsSignedData(File.ReadAllBytes(dir + "/contra.p7s")).GetSignerInfos().GetSigners().All(s => s.GetCounterSignatures().Count == 1));

            // Tampered content: the signature no longer verifies.
            Alter("doc.p7s", "alterado.p7s");
            Assert.Equal(VelvibexAssinadorBry.INVALIDA, Validate("alterado.p7s", out string msg));
            Assert.Contains("Assinatura não íntegra", msg);
            File.WriteAllText(dir + "/lixo.p7s", "não é CMS");
            // A file that is not CMS gives INVALIDA instead of throwing.
            Assert.Equal(VelvibexAssinadorBry.INVALIDA, Validate("lixo.p7s", out _));
            // The state of one signature does not carry the invalid result of the validation before it.
            Assert.Equal("assinatura válida", Data("doc.p7s", VelvibexAssinadorBry.ESTADOASSINATURA));

            // The chain lists the person's thumbprint and then the root's, each followed by ";".
            Assert.Equal(Thumbprint(person) + ";" + Thumbprint(root) + ";", bry.GetCadeiaCertificado(Cpf));
            Assert.Equal("ERRO:Certificado não encontrado para o CPF 99999999999", bry.GetCadeiaCertificado("99999999999"));
        }

        void Alter(string file, string output)
        {
            byte[] bytes = File.ReadAllBytes(dir + "/" + file);
            // Code page 28591 maps each byte to one char, so the index of "clinico" in the string
            // is also its byte offset, and its "c" becomes "C".
            bytes[System.Text.Encoding.GetEncoding(28591).GetString(bytes).IndexOf("clinico")] = (byte)'C';
            File.WriteAllBytes(dir + "/" + output, bytes);
        }

        /// <summary>
        /// X509Certificate2.Thumbprint is the SHA-1 of the DER bytes, written as uppercase hex.
        /// </summary>
        static string Thumbprint(BcCertificate cert) => new X509Certificate2(cert.GetEncoded()).Thumbprint;
    }
}
