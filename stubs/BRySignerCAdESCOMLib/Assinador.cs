// Stand-in for the BRy CAdES signer COM component (BRySignerCAdESCOMLib): Assinador, SaidaAssinar and UtilCades,
// CMS SignedData made with BouncyCastle. The PDDE_* settings name the component's policy server: kept only, nothing is contacted.
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace BRySignerCAdESCOMLib
{
    public class SaidaAssinar
    {
        readonly int erro;
        readonly string descricao;
        readonly byte[] dados;

        internal SaidaAssinar(int erro, string descricao, byte[] dados) { this.erro = erro; this.descricao = descricao; this.dados = dados; }

        // 1 when the signature was made.
        public int getError() => erro;
        public string getErrorDescricao() => descricao;
        public byte[] getDados() => dados;
    }

    public class Assinador
    {
        int usarInternet, tipo, detached, politica, porta;
        certificado signatario, certAutenticacao;
        string servidor, login, senha;
        byte[] documento, assinatura;

        public void setUsarInternet(int usar) => usarInternet = usar;
        public void setTipoAssinatura(int tipo) => this.tipo = tipo;
        public void setSignatario_pcertificado(certificado cert) => signatario = cert;
        public void setDetached(int detached) => this.detached = detached;
        public void setPoliticaAssinatura(int politica) => this.politica = politica;
        public void setDocumento_binario(byte[] documento) => this.documento = documento;
        public void setAssinatura_binario(byte[] assinatura) => this.assinatura = assinatura;
        public void PDDE_setServidor(string servidor) => this.servidor = servidor;
        public void PDDE_setAutenticacaoHttp(string login, string senha) { this.login = login; this.senha = senha; }
        public void PDDE_setCertAutenticacao_pcertificado(certificado cert) => certAutenticacao = cert;
        public void PDDE_setPorta(int porta) => this.porta = porta;

        // Type 0 signs the document, 1 adds a signer over the signature's content, 2 counter-signs the signature's signers.
        public SaidaAssinar assinar()
        {
            try
            {
                var gen = new CmsSignedDataGenerator();
                X509Certificate cert = signatario.Bc;
                gen.AddSigner(DotNetUtilities.GetKeyPair(signatario.Net.PrivateKey).Private, cert, CmsSignedGenerator.DigestSha256);
                var certs = new List<X509Certificate> { cert };
                CmsSignedData cms = tipo == 0 ? null : new CmsSignedData(assinatura);
                if (cms != null) certs.AddRange(cms.GetCertificates().EnumerateMatches(null).Where(c => !c.Equals(cert)));
                if (tipo == 2)
                {
                    var signers = cms.GetSignerInfos().GetSigners().Select(s => SignerInformation.AddCounterSigners(s, gen.GenerateCounterSigners(s)));
                    cms = CmsSignedData.ReplaceSigners(cms, new SignerInformationStore(signers.ToList()));
                    cms = CmsSignedData.ReplaceCertificatesAndCrls(cms, CollectionUtilities.CreateStore(certs), cms.GetCrls());
                }
                else
                {
                    gen.AddCertificates(CollectionUtilities.CreateStore(certs));
                    if (cms != null)
                    {
                        gen.AddSigners(cms.GetSignerInfos());
                        gen.AddCrls(cms.GetCrls());
                    }
                    cms = gen.Generate(cms?.SignedContent ?? new CmsProcessableByteArray(documento), detached != 1);
                }
                return new SaidaAssinar(1, "", cms.GetEncoded());
            }
            catch (Exception e) { return new SaidaAssinar(0, e.Message, null); }
        }
    }

    public class UtilCades : IUtilCades
    {
        // algHash 1 SHA-1, 2 SHA-256, 3 SHA-384, 4 SHA-512.
        public Array calcularHash(Array dados, int algHash) =>
            DigestUtilities.CalculateDigest(new[] { "SHA-1", "SHA-256", "SHA-384", "SHA-512" }[algHash - 1], (byte[])dados);
    }
}
