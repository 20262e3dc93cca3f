// Stand-in for the BRy CAdES signer COM component (BRySignerCAdESCOMLib): Repositorio, certificado and BRyException,
// the certificates that have a private key in the current user's personal store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;

namespace BRySignerCAdESCOMLib
{
    // Codes: the component's -10102, -10200 and -10307 for a chain (statusCadeia); -1 for this stand-in's other errors.
    public class BRyException
    {
        readonly int codigo;
        readonly string descricao;

        internal BRyException(int codigo, string descricao) { this.codigo = codigo; this.descricao = descricao; }

        public int getCodigo() => codigo;
        public string getDescricao() => descricao;
    }

    public class certificado
    {
        internal readonly X509Certificate2 Net;

        internal certificado(X509Certificate2 net) { Net = net; }
        internal certificado(Org.BouncyCastle.X509.X509Certificate bc) : this(new X509Certificate2(bc.GetEncoded())) { }

        internal Org.BouncyCastle.X509.X509Certificate Bc => DotNetUtilities.FromX509Certificate(Net);

        public string getAssuntoCN() => Net.GetNameInfo(X509NameType.SimpleName, false);

        // ICP-Brasil certificates carry "NAME:CPF" in the CN.
        public string getCPF()
        {
            string cn = getAssuntoCN();
            return cn.IndexOf(':') < 0 ? "" : cn.Substring(cn.IndexOf(':') + 1);
        }

        public byte[] getDados() => Net.RawData;
        public string getIdCertificado() => Net.Thumbprint;
    }

    public class Repositorio
    {
        readonly List<certificado> certificados = new List<certificado>();
        BRyException erro;

        // The caller opens store 0 in location 0: the current user's personal store.
        public void inicializar(int store, int location)
        {
            try
            {
                var loja = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                loja.Open(OpenFlags.ReadOnly);
                foreach (var c in loja.Certificates)
                    if (c.HasPrivateKey) certificados.Add(new certificado(c));
                loja.Close();
            }
            catch (Exception e) { erro = new BRyException(-1, e.Message); }
        }

        public int containsError() => erro == null ? 0 : 1;
        public BRyException getError() => erro;
        public int getCertificadosSize() => certificados.Count;
        public certificado getCertificadosAt(int posicao) => certificados[posicao];
        public certificado getCertificado_aliase(string alias) => certificados.FirstOrDefault(c => c.Net.Subject.Contains(alias));
    }
}
