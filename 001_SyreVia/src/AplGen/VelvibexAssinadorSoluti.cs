using System;
using System.Collections.Generic;
using System.Linq;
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
            PdfDocument document = new PdfDocument(new PdfReader(caminhoDoArquivo));
            SignatureUtil sigutil = new SignatureUtil(document);
            IList<string> listaDeNomeDeAssinaturas = sigutil.GetSignatureNames();
            document.Close();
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
            using PdfDocument document = new PdfDocument(new PdfReader(caminhoDoArquivo));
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
                    int fim = nomeAssinador.IndexOf(":", inicio + 1);
                    // The CN is cut out up to the first colon after it, or to the end of the
                    // subject when it has none; a subject without a CN is kept whole.
                    if (fim < 0) fim = nomeAssinador.Length;
                    if (inicio >= 0)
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
                    // chain, and that a signature covers the whole file.
                    dado = pkcs7.VerifySignatureIntegrityAndAuthenticity() && listaDeNomeDeAssinaturas.Any(sigutil.SignatureCoversWholeDocument) ? "assinatura válida" : "assinatura inválida";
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
                using PdfDocument document = new PdfDocument(new PdfReader(caminhoDoArquivo));
                SignatureUtil sigutil = new SignatureUtil(document);
                IList<string> listaDeNomeDeAssinaturas = sigutil.GetSignatureNames();
                // Stops at the first failing signature; a file with no signatures returns 1.
                // Content added after the last signature, which none covers, also fails.
                foreach (string nomeAssinatura in listaDeNomeDeAssinaturas)
                {
                    PdfPKCS7 pkcs7 = sigutil.ReadSignatureData(nomeAssinatura);
                    X509Certificate certificado = pkcs7.GetSigningCertificate();
                    if (!pkcs7.VerifySignatureIntegrityAndAuthenticity())
                    {
                        return -1;
                    }
                }
                if (listaDeNomeDeAssinaturas.Count > 0 && !listaDeNomeDeAssinaturas.Any(sigutil.SignatureCoversWholeDocument))
                {
                    return -1;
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
