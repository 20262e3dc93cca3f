// Stand-in for the BRy CAdES signer COM component (BRySignerCAdESCOMLib): Verificador, VerificadorDeCertificado and
// their statuses, checking CMS signatures with BouncyCastle. Chains are built from the CMS and the current user's
// stores; the current user's Root store stands for the ICP-Brasil roots; revocation comes from the CRLs inside the CMS.
// Nothing is contacted (the internet and CRL download flags are kept only), so no time-stamp is read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace BRySignerCAdESCOMLib
{
    public class Verificador : IVerificador
    {
        byte[] assinatura;
        int baixarLcr, usarInternet, usarDataDeclarada;

        public void setBaixarLCR(int baixar) => baixarLcr = baixar;
        public void setUsarInternet(int usar) => usarInternet = usar;
        public void setUsarDataDeclaradaSeExistir(int usar) => usarDataDeclarada = usar;
        public void setAssinatura_binario(Array assinatura) => this.assinatura = (byte[])assinatura;

        public StatusVerificacao verificar()
        {
            try
            {
                var cms = new CmsSignedData(assinatura);
                var certs = cms.GetCertificates().EnumerateMatches(null).ToList();
                var crls = cms.GetCrls().EnumerateMatches(null).ToList();
                return new StatusVerificacao(null, cms.GetSignerInfos().GetSigners().Select(s => new StatusAssinatura(s, certs, crls, usarDataDeclarada == 1)).ToList());
            }
            catch (Exception e) { return new StatusVerificacao(new BRyException(-1, "Assinatura inválida: " + e.Message), new List<StatusAssinatura>()); }
        }
    }

    public class VerificadorDeCertificado
    {
        int usarInternet;

        public void setUsarInternet(int usar) => usarInternet = usar;
        public statusCadeia verificarCertificado(certificado cert) => new statusCadeia(cert.Bc, new X509Certificate[0], new X509Crl[0], DateTime.UtcNow);
    }

    public class StatusVerificacao : IStatusVerificacao
    {
        readonly BRyException erro;
        readonly List<StatusAssinatura> assinaturas;

        internal StatusVerificacao(BRyException erro, List<StatusAssinatura> assinaturas) { this.erro = erro; this.assinaturas = assinaturas; }

        public int containsError() => erro == null ? 0 : 1;
        public BRyException getError() => erro;
        public StatusAssinatura getStatusAssinatura(int posicao) => assinaturas[posicao];
        public int getStatusAssinaturasSize() => assinaturas.Count;
    }

    public class StatusAssinatura : IStatusAssinatura
    {
        readonly int integra;
        readonly string data;
        readonly statusCadeia cadeia;
        readonly BRyException erro;
        readonly List<StatusAssinatura> contraAssinaturas;

        internal StatusAssinatura(SignerInformation signer, List<X509Certificate> certs, List<X509Crl> crls, bool usarDataDeclarada)
        {
            X509Certificate cert = certs.First(c => signer.SignerID.Match(c));
            try { integra = signer.Verify(cert.GetPublicKey()) ? 1 : 0; } catch (Exception) { integra = 0; }
            var tempo = signer.SignedAttributes?[CmsAttributes.SigningTime];
            DateTime? quando = tempo == null ? (DateTime?)null : Time.GetInstance(tempo.AttrValues[0]).ToDateTime();
            data = quando?.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            cadeia = new statusCadeia(cert, certs, crls, usarDataDeclarada && quando.HasValue ? quando.Value : DateTime.UtcNow);
            erro = integra == 1 ? cadeia.getErrorObj() : new BRyException(-10001, "Assinatura não íntegra");
            contraAssinaturas = signer.GetCounterSignatures().GetSigners().Select(s => new StatusAssinatura(s, certs, crls, usarDataDeclarada)).ToList();
        }

        public int isIntegra() => integra;
        public statusCertificado getStatusCertificado() => cadeia.getStatusCertificadosAt(0);
        public statusCadeia getStatusCadeia() => cadeia;
        // No time-stamp is made or read here, so the code -74001 that leads the caller here never comes.
        public statusCarimbo getStatusCarimbo(int posicao) => null;
        public StatusAssinatura getStatusContraAssinatura(int posicao) => contraAssinaturas[posicao];
        public int getStatusContraAssinaturasSize() => contraAssinaturas.Count;
        // The signing-time attribute, in UTC.
        public string getDataAssinatura() => data;
        // A signature that does not verify reports that failure before any error of its chain.
        public BRyException getError() => erro;
        public int containsError() => erro == null ? 0 : 1;
    }

    public class statusCarimbo
    {
        BRyException erro;

        public BRyException getError() => erro;
    }

    public class statusCertificado : IStatusCertificado
    {
        readonly certificado cert;
        readonly string erro, revogacao;

        internal statusCertificado(certificado cert, string erro, string revogacao) { this.cert = cert; this.erro = erro; this.revogacao = revogacao; }

        public certificado getCertificado() => cert;
        public int containsError() => erro == null ? 0 : 1;
        public string getErrorDescricao() => erro;
        public int isRevogado() => revogacao == null ? 0 : 1;
        public string getDataRevogacao() => revogacao;
    }

    // The chain from the certificate up to a self-signed root; its error is the worst condition found:
    // -10102 a certificate revoked, -10200 one expired (at the given time), -10307 the root is missing or not trusted.
    public class statusCadeia
    {
        readonly List<statusCertificado> certificados = new List<statusCertificado>();
        readonly BRyException erro;

        internal statusCadeia(X509Certificate cert, IEnumerable<X509Certificate> extras, IEnumerable<X509Crl> crls, DateTime quando)
        {
            var raizes = Loja(StoreName.Root);
            var todos = extras.Concat(Loja(StoreName.My)).Concat(Loja(StoreName.CertificateAuthority)).Concat(raizes).ToList();
            var cadeia = new List<X509Certificate> { cert };
            for (var c = cert; c != null && !c.IssuerDN.Equivalent(c.SubjectDN);)
            {
                var filho = c;
                c = todos.FirstOrDefault(p => p.SubjectDN.Equivalent(filho.IssuerDN) && !cadeia.Contains(p) && Assina(p, filho.Verify));
                if (c != null) cadeia.Add(c);
            }
            for (int i = 0; i < cadeia.Count; i++)
            {
                var c = cadeia[i];
                var emissor = cadeia[Math.Min(i + 1, cadeia.Count - 1)];
                var revogado = crls.Where(l => l.IssuerDN.Equivalent(c.IssuerDN) && Assina(emissor, l.Verify))
                    .Select(l => l.GetRevokedCertificate(c.SerialNumber)).FirstOrDefault(r => r != null);
                certificados.Add(new statusCertificado(new certificado(c), c.IsValid(quando) ? null : "Certificado expirado ou ainda não válido",
                    revogado?.RevocationDate.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)));
            }
            var raiz = cadeia.Last();
            var revogadoCert = certificados.FirstOrDefault(s => s.isRevogado() == 1);
            var expirado = certificados.FirstOrDefault(s => s.containsError() == 1);
            if (revogadoCert != null)
                erro = new BRyException(-10102, "Certificado revogado: " + revogadoCert.getCertificado().getAssuntoCN());
            else if (expirado != null)
                erro = new BRyException(-10200, "Certificado expirado: " + expirado.getCertificado().getAssuntoCN());
            else if (!raiz.IssuerDN.Equivalent(raiz.SubjectDN) || !raizes.Contains(raiz))
                erro = new BRyException(-10307, "Cadeia de certificação não termina em uma raiz confiável: " + raiz.SubjectDN);
        }

        static bool Assina(X509Certificate emissor, Action<AsymmetricKeyParameter> verificar)
        {
            try { verificar(emissor.GetPublicKey()); return true; }
            catch (Exception) { return false; }
        }

        static List<X509Certificate> Loja(StoreName nome)
        {
            var loja = new X509Store(nome, StoreLocation.CurrentUser);
            loja.Open(OpenFlags.ReadOnly);
            var certs = loja.Certificates.Cast<X509Certificate2>().Select(DotNetUtilities.FromX509Certificate).ToList();
            loja.Close();
            return certs;
        }

        public int containsError() => erro == null ? 0 : 1;
        public BRyException getErrorObj() => erro;
        public int getStatusCertificadosSize() => certificados.Count;
        public statusCertificado getStatusCertificado(int posicao) => certificados[posicao];
        public statusCertificado getStatusCertificadosAt(int posicao) => certificados[posicao];
    }
}
