using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using iText.Kernel.Pdf;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using iText.Signatures;

namespace AplGen
{
    /// <summary>
    /// Positions count from 0 in the order returned by GetSignatureNames.
    /// </summary>
    [ComVisible(true)]
    public class VelvibexAssinadorSoluti
    {
        public const string ASSINADOR = "NOME";
        public const string HORA = "HORA";
        public const string DATA = "DATA";
        public const string UTC = "UTC";
        public const string ESTADOASSINATURA = "ESTADOASSINATURA";

        /// <summary>
        /// Busca a quantidade de assinaturas que consta no arquivo informado.
        /// </summary>
        /// <param name="caminhoDoArquivo"></param>
        /// <returns></returns>
        public int BuscaQuantidadeAssinaturas(string caminhoDoArquivo)
        {
            // The document opened here is not closed.
            PdfDocument document = new PdfDocument(new PdfReader(caminhoDoArquivo));
            SignatureUtil sigutil = new SignatureUtil(document);
            IList<string> listaDeNomeDeAssinaturas = sigutil.GetSignatureNames();
            return listaDeNomeDeAssinaturas.Count;
        }

        /// <summary>
        /// Busca os valores referentes ao certificado informado.
        /// </summary>
        /// <param name="caminhoDoArquivo"></param>
        /// <param name="posicaoCertificado"></param>
        /// <param name="chave"></param>
        /// <param name="dado"></param>
        /// <returns></returns>
        public bool BuscaDadosAssinatura(string caminhoDoArquivo, int posicaoCertificado, string chave, ref string dado)
        {
            PdfDocument document = new PdfDocument(new PdfReader(caminhoDoArquivo));
            SignatureUtil sigutil = new SignatureUtil(document);
            IList<string> listaDeNomeDeAssinaturas = sigutil.GetSignatureNames();
            // An index outside the signature count throws.
            string nomeAssinatura = listaDeNomeDeAssinaturas[posicaoCertificado];
            PdfPKCS7 pkcs7 = sigutil.ReadSignatureData(nomeAssinatura);
            X509Certificate certificado = pkcs7.GetSigningCertificate();
            DateTime dataAssinatura;

            switch (chave)
            {
                case ASSINADOR:
                    string nomeAssinador = certificado.SubjectDN.ToString();
                    int inicio = nomeAssinador.IndexOf("CN=");
                    int fim = nomeAssinador.IndexOf(":");
                    // Only a CN after the start of the subject is cut out; a name from index 0
                    // keeps the whole subject. The cut ends at the first colon, so the subject
                    // must contain one after "CN=".
                    if (inicio > 0)
                    {
                        nomeAssinador = nomeAssinador.Substring(inicio + 3, fim - inicio - 3);
                    }
                    dado = nomeAssinador;
                    break;
                case DATA:
                    dataAssinatura = Convert.ToDateTime(pkcs7.GetSignDate());
                    // Day, month and year with padding, e.g. 05/03/2024.
                    dado = string.Format("{0:00}/{1:00}/{2:0000}", dataAssinatura.Day, dataAssinatura.Month, dataAssinatura.Year);
                    break;
                case HORA:
                    dataAssinatura = Convert.ToDateTime(pkcs7.GetSignDate());
                    dado = string.Format("{0:00}:{1:00}", dataAssinatura.Hour, dataAssinatura.Minute);
                    break;
                case UTC:
                    dataAssinatura = Convert.ToDateTime(pkcs7.GetSignDate());
                    // Offset of the converted date as "+hh:mm".
                    dado = string.Format("{0:zzz}", dataAssinatura);
                    break;
                case ESTADOASSINATURA:
                    // This checks the signed bytes against the signature, not the certificate
                    // chain.
                    dado = pkcs7.VerifySignatureIntegrityAndAuthenticity() ? "assinatura válida" : "assinatura inválida";
                    break;
            }

            document.Close();
            // An unknown key leaves dado unchanged and still returns true.
            return true;
        }

        /// <summary>
        /// Coloca a soluti para validar o documento, aqui somente informativo
        /// no caso da sua aplicação ela pode fazer uma validação da assinatura
        /// para informar caso o arquivo tenha sido alterado.
        /// </summary>
        /// <param name="caminhoDoArquivo"></param>
        /// <param name="msgRetornoo"></param>
        /// <returns></returns>
        public int ValidarDocumento(string caminhoDoArquivo, ref string msgRetornoo)
        {
            try
            {
                PdfDocument document = new PdfDocument(new PdfReader(caminhoDoArquivo));
                SignatureUtil sigutil = new SignatureUtil(document);
                IList<string> listaDeNomeDeAssinaturas = sigutil.GetSignatureNames();
                // Stops at the first failing signature; a file with no signatures returns 1.
                foreach (string nomeAssinatura in listaDeNomeDeAssinaturas)
                {
                    PdfPKCS7 pkcs7 = sigutil.ReadSignatureData(nomeAssinatura);
                    X509Certificate certificado = pkcs7.GetSigningCertificate();
                    if (!pkcs7.VerifySignatureIntegrityAndAuthenticity())
                    {
                        return -1;
                    }
                }
                document.Close();
                return 1;
            }
            catch (Exception)
            {
                // 0 means the file or a signature could not be read, distinct from -1 for a failed
                // check.
                return 0;
            }
        }
    }
}
