/*
 * Produces a Base64 RSA signature over the SHA-1 hash of a string. The key is the private key of a
 * certificate found by serial number in the current user's personal store. GetRSAWithSHA1 calls
 * GetCertificado to find the certificate and then hashes and signs. The bool result reports
 * success or failure, while retorno carries either the signature or the error message. The class
 * is exposed to COM.
 */
using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace AplGen
{
    [ComVisible(true)]
    [Guid("15C380A1-1509-4E6E-A1D9-8BE04A8ED321")]
    [ProgId("SyreVia.Encoder")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class Encoder
    {
        /// <summary>
        /// Callers must check the returned bool. On false, retorno holds an exception message, not
        /// a signature.
        /// </summary>
        public bool GetRSAWithSHA1(string serialNumber, string dado, ref string retorno)
        {
            bool sucesso = true;

            try
            {
                X509Certificate2 objX509Cert2 = new System.Security.Cryptography.X509Certificates.X509Certificate2();
                objX509Cert2 = GetCertificado(serialNumber);

                //ENCODE DATA ASCII e gera a assinatura digital
                System.Text.ASCIIEncoding objEncoding = new System.Text.ASCIIEncoding();
                RSACryptoServiceProvider objRSACryptoServiceProvider = new RSACryptoServiceProvider();
                // The cast yields null when the key is not an RSACryptoServiceProvider. The
                // formatter constructor then throws, and the method returns false.
                objRSACryptoServiceProvider = objX509Cert2.PrivateKey as RSACryptoServiceProvider;
                // ASCIIEncoding turns any non-ASCII character into '?', so the signature covers
                // that substituted text.
                byte[] aDados = objEncoding.GetBytes(dado);

                RSAPKCS1SignatureFormatter objRsaFormatter = new RSAPKCS1SignatureFormatter(objRSACryptoServiceProvider);
                SHA1CryptoServiceProvider objSHA1 = new SHA1CryptoServiceProvider();

                //assinar os dados, resultado ficar num array de bytes
                byte[] aHash = objSHA1.ComputeHash(aDados);
                // Sets the hash identifier that goes into the PKCS#1 v1.5 signature. It must match
                // the SHA-1 hash computed above.
                objRsaFormatter.SetHashAlgorithm("SHA1");
                aDados = objRsaFormatter.CreateSignature(aHash);

                retorno = Convert.ToBase64String(aDados);
            }
            catch (Exception Ex)
            {
                // Every exception, including a missing certificate or private key, becomes a false
                // result.
                retorno = Ex.Message;
                sucesso = false;
            }
            return sucesso;
        }

        //Obtém o certificado instalado no computador pelo número de série
        private X509Certificate2 GetCertificado(string serialNumber)
        {
            // If no certificate matches, this empty instance is returned rather than null.
            System.Security.Cryptography.X509Certificates.X509Certificate2 objX509Cert2 = new System.Security.Cryptography.X509Certificates.X509Certificate2();

            //Conjunto de permissões necessárias para acessar métodos em uma classe Store.
            StorePermission objStorePermission = new StorePermission(StorePermissionFlags.AllFlags);
            X509Store objStore;

            //Estabelecendo o Store de Certificados Pessoais do Usuário logado
            objStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            objStore.Open(OpenFlags.MaxAllowed);

            DateTime dtAgora = System.DateTime.Now;

            var objCertEnum = objStore.Certificates.GetEnumerator();
            while (objCertEnum.MoveNext())
            {
                X509Certificate2 objX509Cert2Valido = (X509Certificate2)objCertEnum.Current;

                // Only certificates valid at the current local time are considered, and the first
                // one whose serial matches is used.
                if (dtAgora >= objX509Cert2Valido.NotBefore && dtAgora <= objX509Cert2Valido.NotAfter)
                {
                    // Calling ToUpper on both sides makes the hex serial comparison
                    // case-insensitive. Spaces and leading zeros must still match exactly.
                    if (serialNumber.ToUpper() == objX509Cert2Valido.SerialNumber.ToUpper())
                    {
                        objX509Cert2 = objX509Cert2Valido;
                        break;
                    }
                }
            }
            objStore.Close();
            return objX509Cert2;
        }
    }
}
