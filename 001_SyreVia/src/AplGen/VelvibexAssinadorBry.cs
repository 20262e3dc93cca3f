using iTextSharp.text;
using iTextSharp.text.pdf;
using SyreVia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace AplGen
{
    /// <summary>
    /// Classe que disponibiliza os recursos de assinatura da Bry subordinado
    /// </summary>
    [System.Runtime.InteropServices.Guid("FA4B4C2D-DDD4-44BE-BDF5-B6DD697FF4BE")]
    [System.Runtime.InteropServices.ProgId("SyreVia.AssinadorBry")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class VelvibexAssinadorBry
    {
        /// <summary>
        /// Atributo do signatario
        /// </summary>
        public const string ASSINADOR = "NOME";

        /// <summary>
        /// Atributo da hora de assinatura
        /// </summary>
        public const string HORA = "HORA";

        /// <summary>
        /// Atributo da data de assinatura
        /// </summary>
        public const string DATA = "DATA";

        /// <summary>
        /// Atributo UTC da assinatura
        /// </summary>
        public const string UTC = "UTC";

        /// <summary>
        /// Atributo do status de validacao da assinatura
        /// </summary>
        public const string ESTADOASSINATURA = "ESTADOASSINATURA";

        #region Documentos
        /// <summary>
        /// Constante para informar que o documento ainda nâo foi definido
        /// </summary>
        public const int DOC_DOCUMENTOS_DIGITAIS_DA_SAUDE = 1;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é uma prescrição
        /// </summary>
        public const int DOC_PRESCRICAO_DE_MEDICAMENTO = 2;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é um atestado
        /// </summary>
        public const int DOC_ATESTADO_MEDICO = 3;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é uma solicitacao de exame
        /// </summary>
        public const int DOC_SOLICITACAO_DE_EXAME = 4;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é um laudo de exame
        /// </summary>
        public const int DOC_LAUDO_LABORATORIAL = 5;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é um resumo
        /// </summary>
        public const int DOC_SUMARIA_DE_ALTA = 6;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é um Registro clinico
        /// </summary>
        public const int DOC_REGISTRO_DE_ATENDIMENTO_CLINICO = 7;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é um Dispensacao
        /// </summary>
        public const int DOC_DISPENSACAO_DE_MEDICAMENTO = 8;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é um Vacinacao
        /// </summary>
        public const int DOC_VACINACAO = 9;
        /// <summary>
        /// Constante para informar que o documento a ser assinado é um Relatorio Medico
        /// </summary>
        public const int DOC_RELATORIO_MEDICO = 10;
        #endregion

        #region Tipo de Assinatura
        /// <summary>
        /// Informa que a assinatura é simples de um documento binário
        /// </summary>
        public const int ASSINATURA_SIMPLES = 0;
        /// <summary>
        /// Informa que a assinatura é de coassinatura
        /// </summary>
        public const int COASSINATURA = 1;
        /// <summary>
        /// Informa que a assinatura é de contra assinatura
        /// </summary>
        public const int CONTRA_ASSINATURA = 2;
        #endregion

        #region Status da assinatura
        /// <summary>
        /// Ordered from worst to best. setaStatusValidacao treats INVALIDA as final.
        /// </summary>
        public const int INVALIDA = -1;
        public const int INDERTEMINADA = 0;
        public const int VALIDA = 1;
        #endregion

        #region Motor Assinatura
        /// <summary>
        /// Engine selector for the dispatch methods; any other value gets that dispatcher's failure
        /// result.
        /// </summary>
        public const int ASSINATURA_BRY = 1;
        public const int ASSINATURA_SOLUTI = 2;
        #endregion

        // Constantes tipo inteiro (long hoje) para a política de assinatura digital utilizada no BRy Framework
        // As constantes ADRTClass têm a mesma definição de suas heranças e estão preservados para manter
        // compatibilidade com códigos legados. Novos sistemas devem usar as constantes ADRBClass ou ADRTClass,
        // devido ao suporte a algoritmos modernos e outros padrões.
        #region Constants POLITICA_ASSINATURA

        public const int ADRB_v_1_0 = 1001;
        public const int ADRT_v_1_0 = 2001;
        public const int ADRV_v_1_0 = 3001;
        public const int ADRC_v_1_0 = 4001;
        public const int ADRA_v_1_2 = 5102;
        /// <summary>
        /// assinar passes ADRT_ATUAL on the HTTP-login route and ADRB_ATUAL otherwise.
        /// </summary>
        public const int ADRB_ATUAL = 1004;
        public const int ADRT_ATUAL = 2004;

        #endregion
        #region Constants CertStoreType
        // Summary:
        //     Store identifier: "Pessoal".
        private const int MY = 0;
        //
        // Summary:
        //     Dentro do contexto atual, acessar estado de um certificado e operar em um
        //     certificado.
        private const int CURRENT_USER = 0;
        #endregion


        /// <summary>
        /// Método para salvar um arquivo
        /// </summary>
        /// <param name="diretorio">Diretório onde o arquivo deverá ser salvo</param>
        /// <param name="assinatura">Arquivo em bytes para se salvo</param>
        public static void salvarArquivo(string diretorio, byte[] assinatura)
        {
            // Creates the file, or overwrites it if it already exists.
            System.IO.File.WriteAllBytes(diretorio, assinatura);
         }

        /// <summary>
        /// Método para ler um arquivo do disco
        /// </summary>
        /// <param name="path">Caminho do arquivo em disco</param>
        /// <returns>Array de bytes do arquivo solicitado</returns>
        public static byte[] lerArquivo(string path)
        {
            byte[] Buffer;
            using (System.IO.FileStream file1 = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                try
                {
                    // Length is cast to int, so the buffer covers files up to int.MaxValue bytes.
                    // FileMode.Open throws when the path does not exist.
                    int fileLength = (int)file1.Length;
                    Buffer = new byte[fileLength];
                    file1.Read(Buffer, 0, fileLength);
                }
                finally
                { file1.Close(); }
            }
            return Buffer;
        }


        /// <summary>
        /// Método para assinar um documento
        /// </summary>
        /// <param name="caminhoDoArquivo">Caminho do arquivo a assinar</param>
        /// <param name="tipoAssinatura">Tipo de assinatura</param>
        /// <param name="cpf">CPF do medico que efetuará a assinatura</param>
        /// <param name="saida">Arquivo de saída assinado</param>
        /// <param name="tipoDocumento">Tipo de documento a ser assinado</param>
        /// <param name="usarCertEmpresa">Usar certificado da empresa</param>
        /// <returns></returns>
        public string assinar(string caminhoDoArquivo, int tipoAssinatura, string cpf, string saida, int tipoDocumento, bool usarCertEmpresa)
        {
            // Read before the try, so a missing or unreadable input file throws to the caller
            // instead of coming back as a message string.
            byte[] arquivo = VelvibexAssinadorBry.lerArquivo(caminhoDoArquivo);
            byte[] arquivoAssinado = null;
            try
            {
                //inicia o repositorio de certificados
                BRySignerCAdESCOMLib.Repositorio repositorio = new BRySignerCAdESCOMLib.Repositorio();
                BRySignerCAdESCOMLib.certificado certificado = null;

                repositorio.inicializar(0, 0);
                if (repositorio.containsError() == 1)
                {
                    BRySignerCAdESCOMLib.BRyException erro = repositorio.getError();
                    throw new Exception(erro.getDescricao());
                }


                //busca certificado
                if (usarCertEmpresa)
                {
                    // An empty CERT_CNPJ is passed to the alias lookup as it is.
                    String cnpj = new SyreVia.Ini().f_busca_dupla_ini("SMART", "CERT_CNPJ", "");                        
                    certificado = repositorio.getCertificado_aliase(cnpj); 
                }
                else
                {
                    // If no certificate's CPF equals the given string, certificado ends null and
                    // nothing is signed. The comparison is exact, so the CPF must be formatted the
                    // way getCPF returns it.
                    for (int i = 0; i < repositorio.getCertificadosSize(); i++)
                    {
                       certificado = repositorio.getCertificadosAt((int)i);
                       if (certificado.getCPF().ToString().Equals(cpf))
                          break;
                       certificado = null;
                    }
                    if (certificado == null)
                        throw new Exception("Certificado não encontrado para o CPF " + cpf);
                }

                //inicia assinador
                BRySignerCAdESCOMLib.Assinador assinador = new BRySignerCAdESCOMLib.Assinador();
                // Flags on these COM objects take 1 for on and 0 for off.
                assinador.setUsarInternet(1);
                assinador.setTipoAssinatura(tipoAssinatura);
                assinador.setSignatario_pcertificado(certificado);

                //busca parametros on.premisse
                String CarTempo = new SyreVia.Ini().f_busca_dupla_ini("WEB", "CAR_TEMPO", "N");
                String servActive = new SyreVia.Ini().f_busca_dupla_ini("WEB", "ACT_URL", "");
                String loginActive = new SyreVia.Ini().f_busca_dupla_ini("WEB", "ACT_LOGIN", "");
                String senhaActive = new SyreVia.Ini().f_busca_dupla_ini("WEB", "ACT_SENHA", "");                
                // A non-numeric port, or one above 32767, throws here, and the catch returns that
                // exception's message.
                Int16 portaConfigurada = Convert.ToInt16(new SyreVia.Ini().f_busca_dupla_ini("WEB", "ACT_PORTA", "443"));
                Boolean ConsultarOtimizado = false;

                
                // The HTTP-login route is used only when CAR_TEMPO is exactly "S" and the flag for
                // the document type is also "S". Document types other than prescription,
                // certificate and clinical record always take the certificate route.
                if (CarTempo.Equals("S"))
                {
                    switch (tipoDocumento)
                    {
                        case VelvibexAssinadorBry.DOC_PRESCRICAO_DE_MEDICAMENTO:
                            if (new SyreVia.Ini().f_busca_dupla_ini("WEB", "CAR_TEMPO_PRESCRICAO", "N").Equals("S"))
                            {
                                ConsultarOtimizado = true;
                            }
                            break;
                        case VelvibexAssinadorBry.DOC_ATESTADO_MEDICO:
                            if (new SyreVia.Ini().f_busca_dupla_ini("WEB", "CAR_TEMPO_ATESTADO", "N").Equals("S"))
                            {
                                ConsultarOtimizado = true;
                            }
                            break;
                        case VelvibexAssinadorBry.DOC_REGISTRO_DE_ATENDIMENTO_CLINICO:
                            if (new SyreVia.Ini().f_busca_dupla_ini("WEB", "CAR_TEMPO_REG_CLINICO", "N").Equals("S"))
                            {
                                ConsultarOtimizado = true;
                            }
                            break;
                    }
                }
             
                // The optimized route authenticates with login and password. The other route uses
                // the signer's certificate and the configured port, and the port is set only in
                // that branch.
                if (ConsultarOtimizado)
                {
                    //parametros autenticação
                    assinador.PDDE_setServidor(servActive);
                    assinador.PDDE_setAutenticacaoHttp(loginActive, senhaActive);
                }
                else
                {
                    //parametros autenticação
                    assinador.PDDE_setServidor(servActive);
                    assinador.PDDE_setCertAutenticacao_pcertificado(certificado);
                    assinador.PDDE_setPorta(portaConfigurada);
                }

                List<KeyValuePair<int, string>> comboPoliticaList = new List<KeyValuePair<int, string>>();
                comboPoliticaList.Add(new KeyValuePair<int, string>(ADRB_ATUAL, "ADRB"));
                comboPoliticaList.Add(new KeyValuePair<int, string>(ADRT_ATUAL, "ADRT"));

                List<KeyValuePair<int, string>> comboPoliticaListEmbarcada = new List<KeyValuePair<int, string>>();
                int constantevalorADRT = ADRT_v_1_0;
                comboPoliticaListEmbarcada.Add(new KeyValuePair<int, string>(constantevalorADRT, "ADRT_v_1_0"));

                List<KeyValuePair<int, string>> comboPoliticaListSelo = new List<KeyValuePair<int, string>>();
                int constantevalorSelo = 5555; // valor para o autoselect do combo !!
                comboPoliticaListSelo.Add(new KeyValuePair<int, string>(constantevalorSelo, "INEXISTENTE"));
                List<KeyValuePair<int, string>> comboPoliticaListFinal =  new List<KeyValuePair<int, string>>();
                comboPoliticaListFinal = comboPoliticaList;

                switch (tipoAssinatura)
                {
                    case VelvibexAssinadorBry.ASSINATURA_SIMPLES:
                        break;
                    case VelvibexAssinadorBry.COASSINATURA:
                    case VelvibexAssinadorBry.CONTRA_ASSINATURA:
                        {
                            comboPoliticaList.RemoveAt(comboPoliticaList.Count - 1);
                            break;
                        }
                    }

                // Inserir carimbo e incorporar na assinatura
                bool incorporarCarimbo = false;
                
                // 0 requests an attached signature with the content inside, which lets
                // validarDocumento check the output file on its own.
                assinador.setDetached(0);
                // ADRT_ATUAL goes with the HTTP-login route, and ADRB_ATUAL with every other case.
                assinador.setPoliticaAssinatura(ConsultarOtimizado ? VelvibexAssinadorBry.ADRT_ATUAL : VelvibexAssinadorBry.ADRB_ATUAL);

                //caso seja uma assinatura simples ou coassinatura, passar o documento como parametro
                //caso seja uma contra-assinatura informar a assinatura
                switch (tipoAssinatura)
                {
                    case VelvibexAssinadorBry.ASSINATURA_SIMPLES:
                        assinador.setDocumento_binario(arquivo);
                        break;
                    case VelvibexAssinadorBry.COASSINATURA:
                    case VelvibexAssinadorBry.CONTRA_ASSINATURA:
                        assinador.setAssinatura_binario(arquivo);
                        break;
                }
                //realiza a assinatura
                BRySignerCAdESCOMLib.SaidaAssinar saida1 = assinador.assinar();
                //trata a saida segundo possiveis erros
                if (saida1.getError() != 1) throw new Exception(saida1.getErrorDescricao());
                

                String serializado = "";

                Byte[] arquAssinado = (byte[])saida1.getDados();

                //salva o arquivo
                arquivoAssinado = (byte[])saida1.getDados();

                // The signed file is written before it is validated. It stays on disk even when
                // validation fails and the method returns an error message.
                salvarArquivo(saida, arquivoAssinado);

                //Verificar a assinatura
                string msgRetorno = "";
                // Only VALIDA counts as success. An indeterminate result also makes assinar return
                // the report text instead of "SUCESSO".
                if (validarDocumento(saida, ref msgRetorno, VelvibexAssinadorBry.ASSINATURA_BRY) != 1)
                {
                    throw new Exception(msgRetorno);
                }
            }
            catch (Exception e)
            {
                // Every failure comes back as message text, so callers can tell success only by
                // the exact string "SUCESSO".
                return e.Message.ToString();
            }
            return "SUCESSO";
        }

        /// <summary>
        /// Método para retornar a quantidade de assinaturas de um determinado documento
        /// </summary>
        /// <param name="caminhoDoArquivo">Caminho do arquivo para se buscar as assinaturas</param>
        /// <param name="motorAssinatura">motor de assinatura que foi usado para asinar</param>
        /// <returns>Inteiro com a quantidade de assinaturas</returns>
        public int BuscaQuantidadeAssinaturas(string caminhoDoArquivo, int motorAssinatura)
        {
            switch (motorAssinatura)
            {
                case VelvibexAssinadorBry.ASSINATURA_BRY:
                    return BuscaQuantidadeAssinaturasBry(caminhoDoArquivo);
                case VelvibexAssinadorBry.ASSINATURA_SOLUTI:
                    VelvibexAssinadorSoluti objSoluti = new VelvibexAssinadorSoluti();
                    return objSoluti.BuscaQuantidadeAssinaturas(caminhoDoArquivo);
            }
            // This is the same -1 as a failed Bry count, so an unknown engine looks like a failed
            // read.
            return INVALIDA;
        }

        /// <summary>
        /// Método para retornar a quantidade de assinaturas de um determinado documento feita pela BRY
        /// </summary>
        /// <param name="caminhoDoArquivo">Caminho do arquivo para se buscar as assinaturas</param>
        /// <returns>Inteiro com a quantidade de assinaturas</returns>
        public int BuscaQuantidadeAssinaturasBry(string caminhoDoArquivo)
        {
            try
            {
                //inicializa o verificador e informa, que o mesmo pode baixar o certificado do site da ICP Brasil, caso necessario.
                BRySignerCAdESCOMLib.IVerificador verificador = new BRySignerCAdESCOMLib.Verificador();
                verificador.setBaixarLCR(1); //Permite baixar o certificado
                verificador.setUsarInternet(1); // Permite utilizar internet
                verificador.setUsarDataDeclaradaSeExistir(1); // Permite verificar a data declarada

                verificador.setAssinatura_binario(lerArquivo(caminhoDoArquivo));

                //executa a verificacao
                BRySignerCAdESCOMLib.IStatusVerificacao verificacao = verificador.verificar();

                // Failure returns -1 from the catch, so callers can tell it apart from a document
                // with no signatures.
                return verificacao.getStatusAssinaturasSize();

            }
            catch (Exception )
            {
                return INVALIDA;
            }
        }

        /// <summary>
        /// Método para retornar a quantidade de assinaturas de um determinado documento
        /// </summary>
        /// <param name="caminhoDoArquivo">Caminho do arquivo para se buscar as assinaturas</param>
        /// <param name="posicaoCertificado">Posição do certificado</param>
        /// <param name="chave">Chave como nome e objetivo</param>
        /// <param name="motorAssinatura">Valor do motor de assinatura</param>
        /// <returns></returns>
        public bool BuscaDadosAssinatura(string caminhoDoArquivo, int posicaoCertificado, string chave, ref string dado, int motorAssinatura)
        {
            switch (motorAssinatura)
            {
                case VelvibexAssinadorBry.ASSINATURA_BRY:
                    return BuscaDadosAssinaturaBry(caminhoDoArquivo, posicaoCertificado, chave, ref dado);
                case VelvibexAssinadorBry.ASSINATURA_SOLUTI:
                    VelvibexAssinadorSoluti objSoluti = new VelvibexAssinadorSoluti();
                    return objSoluti.BuscaDadosAssinatura(caminhoDoArquivo, posicaoCertificado, chave, ref dado);
            }
            // An unknown engine gives false and leaves dado untouched.
            return false;
        }

        /// <summary>
        /// Método para retornar a quantidade de assinaturas de um determinado documento
        /// </summary>
        /// <param name="caminhoDoArquivo">Caminho do arquivo para se buscar as assinaturas</param>
        /// <param name="posicaoCertificado">Posição do certificado</param>
        /// <param name="chave">Chave como nome e objetivo</param>
        /// <returns></returns>
        public bool BuscaDadosAssinaturaBry(string caminhoDoArquivo, int posicaoCertificado, string chave, ref string dado)
        {
            try
            {
                //inicializa o verificador e informa, que o mesmo pode baixar o certificado do site da ICP Brasil, caso necessario.
                BRySignerCAdESCOMLib.IVerificador verificador = new BRySignerCAdESCOMLib.Verificador();
                verificador.setBaixarLCR(1);
                verificador.setUsarInternet(1);
                verificador.setUsarDataDeclaradaSeExistir(1);

                verificador.setAssinatura_binario(lerArquivo(caminhoDoArquivo));
                //executa a verificacao
                BRySignerCAdESCOMLib.IStatusVerificacao verificacao = verificador.verificar();

                // posicaoCertificado is a zero-based index, in the same order in which
                // validarDocumentoBry walks the statuses.
                BRySignerCAdESCOMLib.StatusAssinatura assinatura = verificacao.getStatusAssinatura(posicaoCertificado);
                // On error, dado carries a message and false is returned.
                if (assinatura.containsError() > 0)
                {
                    dado = "Estado da assinatura: assinatura indeterminada";
                    return false;
                }
                
                BRySignerCAdESCOMLib.statusCertificado statusCertificado = assinatura.getStatusCertificado();

                BRySignerCAdESCOMLib.certificado cert = statusCertificado.getCertificado();

                switch (chave)
                {
                    case ASSINADOR: // Nome do signatario 
                        dado = cert.getAssuntoCN();
                        // Keeps the part of the CN before the first colon, so "NAME:12345678900"
                        // becomes "NAME". A colon at position 0 leaves the CN whole.
                        if (dado.IndexOf(":") > 0)
                        {
                            dado = dado.Substring(0, dado.IndexOf(":"));
                        }
                        break;
                    case DATA:
                        {
                            dado = assinatura.getDataAssinatura();
                            // Parsing uses the current culture. The output pads day and month to
                            // two digits and the year to four, in day/month/year order.
                            DateTime dataAssinado = Convert.ToDateTime(dado);
                            dado = String.Format("{0:00}/{1:00}/{2:0000}", dataAssinado.Day, dataAssinado.Month, dataAssinado.Year);
                        }
                        break;
                    case HORA:
                        {
                            dado = assinatura.getDataAssinatura();
                            DateTime dataHoraAssinado = Convert.ToDateTime(dado);
                            // Hour and minute are padded, so 9:05 becomes "09:05". Seconds are
                            // dropped.
                            dado = String.Format("{0:00}:{1:00}", dataHoraAssinado.Hour, dataHoraAssinado.Minute);
                        }
                        break;
                    case UTC: // Fuso
                        {
                            DateTime dataAssinado = Convert.ToDateTime(assinatura.getDataAssinatura());
                            // The zzz specifier prints the offset of the machine's local time
                            // zone, for example "-03:00". Convert.ToDateTime converts a string
                            // that carries an offset to local time.
                            dado = string.Format("{0:zzz}", dataAssinado);
                        }
                        break;
                    case ESTADOASSINATURA: // Mensagem da assinatura
                        // The switch below reads the field that gerarRelatorioAssinatura has just
                        // updated, from VALIDA as for a document of this one signature.
                        statusValidacaoDocumento = VALIDA;
                        gerarRelatorioAssinatura(assinatura);
                        switch (statusValidacaoDocumento)
                        {
                            case INVALIDA:
                                dado = "assinatura inválida";
                                break;
                            case INDERTEMINADA:
                                dado = "assinatura indeterminada";
                                break;
                            case VALIDA:
                                dado = "assinatura válida";
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            // Reached for any chave, including unknown ones, which leave dado as passed in.
            return true;
        }

        /// <summary>
        /// Método para validar um documento assinado
        /// </summary>
        /// <param name="caminhoDoArquivo">Caminho do documento a ser validado</param>
        /// <returns>Inteiro com o status da validacao de assinatura</returns>
        public int validarDocumento(string caminhoDoArquivo, ref string msgRetorno, int motorAssinatura)
        {
            switch (motorAssinatura)
            {
                case VelvibexAssinadorBry.ASSINATURA_BRY:
                    return validarDocumentoBry(lerArquivo(caminhoDoArquivo), ref msgRetorno);
                case VelvibexAssinadorBry.ASSINATURA_SOLUTI:
                    VelvibexAssinadorSoluti objSoluti = new VelvibexAssinadorSoluti();
                    return objSoluti.ValidarDocumento(caminhoDoArquivo, ref msgRetorno);
            }
            // An unknown engine gives INVALIDA and leaves msgRetorno untouched.
            return INVALIDA;
        }

        /// <summary>
        /// Instance state shared by every validation on this object. validarDocumentoBry and
        /// BuscaDadosAssinaturaBry reset it to VALIDA, and gerarRelatorioAssinatura lowers it per
        /// signature.
        /// </summary>
        private int statusValidacaoDocumento = 1;

        /// <summary>
        /// Método para tentar validar um documento assinado
        /// </summary>
        /// <param name="arquivo">Arquivo a ser validado</param>
        /// <returns>Inteiro com o status da validacao de assinatura</returns>
        public int validarDocumentoBry(byte[] Arquivo, ref string msgRetorno)
        {
            // Default - 1 = Assinaturas válidas
            statusValidacaoDocumento = VALIDA;

            try
            {
                //inicializa o verificador e informa, que o mesmo pode baixar o certificado do site da ICP Brasil, caso necessario.
                BRySignerCAdESCOMLib.IVerificador verificador = new BRySignerCAdESCOMLib.Verificador();
                verificador.setBaixarLCR(1);
                verificador.setUsarInternet(1);
                verificador.setUsarDataDeclaradaSeExistir(1);

                int idx = 0;
                verificador.setAssinatura_binario(Arquivo);

                //executa a verificacao
                BRySignerCAdESCOMLib.IStatusVerificacao verificacao = verificador.verificar();

                //caso nao ocorra erro, busca o status da assinatura
                if (verificacao.containsError() == 1)
                {
                    statusValidacaoDocumento = INVALIDA;
                    throw new Exception(verificacao.getError().getDescricao());
                }

                if (verificacao.containsError() != 1)
                {
                    // Each top-level signature adds its report, and the status combines across all
                    // of them. One invalid signature therefore makes the whole document invalid.
                    for (int i = 0; i < verificacao.getStatusAssinaturasSize(); i++)
                    {
                        BRySignerCAdESCOMLib.IStatusAssinatura assinatura = verificacao.getStatusAssinatura(i);
                        msgRetorno += gerarRelatorioAssinatura(assinatura);
                    }
                    idx += 1;
                }
            }
            catch (Exception e)
            {
                // Replaces any report built so far with the exception message.
                msgRetorno = e.Message.ToString();
                statusValidacaoDocumento = INVALIDA;
            }

            return statusValidacaoDocumento;
        }

        /// <summary>
        /// Metodo para setar o status da vailidacao do documento baseado nas regras.
        /// </summary>
        /// <param name="status">Inteiro com o status da nova validacao</param>
        public void setaStatusValidacao(int status)
        {
            // Combining rule: INVALIDA is final, and from VALIDA or INDERTEMINADA the new status
            // replaces the current one. For example VALIDA, then INDERTEMINADA, then INVALIDA ends
            // as INVALIDA, and every later call keeps it there.
            if (statusValidacaoDocumento == INVALIDA) //Ao encontrar retorna 
                statusValidacaoDocumento = INVALIDA;
            else
            {
                if (statusValidacaoDocumento == VALIDA)
                    statusValidacaoDocumento = status;
                else
                {
                    if (statusValidacaoDocumento == INDERTEMINADA)
                        statusValidacaoDocumento = status;
                }
            }
        }

        /// <summary>
        /// Bypasses the combining rule in setaStatusValidacao: the status is set as given, even over
        /// an INVALIDA.
        /// </summary>
        public void setaStatusValidacaoForce(int status)
        {
            statusValidacaoDocumento = status;
        }

        private string gerarRelatorioAssinatura(BRySignerCAdESCOMLib.IStatusAssinatura assinatura)
        {
            string relatorio = "";
            // A null status yields an empty report and no status change.
            if(assinatura != null)
            {
                if (assinatura.containsError() == 1)
                {
                    int codIntegridade = assinatura.getError().getCodigo();
                    int statusAnterior = statusValidacaoDocumento;
                    switch (codIntegridade)
                    {
                        // These codes return an empty report at once and leave the status
                        // unchanged. The integrity, chain and counter-signatures of this signature
                        // are then not examined.
                        case -20003:                            
                        case -10312:
                             // Permite assinaturas coldem_icpbrasil_assinaturasValidasModoConformidade
                             return "";
                        case -74001:
                            // Only the first timestamp status, index 0, is inspected. After this
                            // inner switch, control falls through to the message block below.
                            BRySignerCAdESCOMLib.statusCarimbo carimbo = assinatura.getStatusCarimbo(0);
                            BRySignerCAdESCOMLib.BRyException erroCarimbo = carimbo.getError();
                            int codIntegridadeCarimbo = erroCarimbo.getCodigo();
                            switch (codIntegridadeCarimbo)
                            {
                                case -10102: // Certificado revogado
                                case -10200: // Certificado expirado
                                case -10307: // Certificado não ICP-Brasil
                                case -10602: // Sinalizado porém válido
                                    setaStatusValidacao(INDERTEMINADA);
                                    break;
                                // Returns without changing the status and with no report for this
                                // signature.
                                case -103011:
                                    //Menssagem omitida
                                    return "";
                                default:
                                    setaStatusValidacao(INVALIDA); 
                                    break;
                            }
                            break;
                        // Returns right after the message, so the integrity, chain and
                        // counter-signatures of this signature are not checked.
                        case -10102: // Certificado revogado
                        case -10200: // Certificado expirado
                        case -10307: // Certificado não ICP-Brasil
                            setaStatusValidacao(INDERTEMINADA);
                            if (assinatura.getError().getDescricao().Contains("Carimbo de tempo") || assinatura.getError().getDescricao().Contains("Carimbo"))
                                relatorio += "Assinatura indeterminada. Esta assinatura contém erros:\r\n Não foi possível validar o certificado do carimbo de tempo.\r\n";
                            else
                                relatorio += "Assinatura indeterminada. Esta assinatura contém erros:\r\n" + assinatura.getError().getDescricao() + "\r\n";
                            return relatorio;
                        default:
                            setaStatusValidacao(INVALIDA);
                            break;
                    }

                    if (codIntegridade != -10312)
                    {
                        if (assinatura.getError().getDescricao().Contains("Carimbo de tempo") || assinatura.getError().getDescricao().Contains("Carimbo"))
                            relatorio += "Assinatura indeterminada. Esta assinatura contém erros:\r\n Não foi possível validar o certificado do carimbo de tempo.\r\n";
                        else
                            relatorio += "Assinatura indeterminada. Esta assinatura contém erros:\r\n" + assinatura.getError().getDescricao() + "\r\n";

                        // This code first passes through the default branch above, which records
                        // INVALIDA. The status from before this signature is put back and lowered
                        // to INDERTEMINADA, so an earlier INVALIDA stays. The early return skips
                        // the integrity, chain and counter-signature checks.
                        if (codIntegridade == -10351)
                        {
                            setaStatusValidacaoForce(statusAnterior);
                            setaStatusValidacao(INDERTEMINADA);
                            return relatorio;
                        }
                    }
                }

                // Status da integridade
                if (assinatura.isIntegra() != 1)
                {
                    setaStatusValidacao(INVALIDA);
                    relatorio += "Status da Verificação: Assinatura não íntegra\r\r\n";
                }

                // Dados para identificar o signatário
                relatorio += gerarDadosCertificado(assinatura.getStatusCertificado());
                
                // Cadeia
                if (assinatura.getStatusCadeia() != null)
                {
                    // An error on the chain as a whole lowers the status as well, on top of any
                    // per-certificate errors below.
                    if (assinatura.getStatusCadeia().containsError() == 1)
                    {
                        setaStatusValidacao(INVALIDA);
                        relatorio += "Status dos certificados digitais: " + assinatura.getStatusCadeia().getErrorObj().getDescricao() + "\r\n";
                    }
                    for (int j = 0; j < assinatura.getStatusCadeia().getStatusCertificadosSize(); j++)
                    {

                        BRySignerCAdESCOMLib.IStatusCertificado statusCerts = assinatura.getStatusCadeia().getStatusCertificado(j);

                        // A revoked certificate is reported with its revocation date. Other
                        // certificate errors are reported only when the certificate is not
                        // revoked.
                        if (statusCerts.isRevogado() == 1)
                        {
                            setaStatusValidacao(INVALIDA);
                            relatorio += "Certificado: " + statusCerts.getCertificado().getAssuntoCN() + " -> Revogado em " + statusCerts.getDataRevogacao() + "\r\n";
                        }
                        else
                        {
                            if (statusCerts.containsError() == 1)
                            {
                                setaStatusValidacao(INVALIDA);
                                relatorio += "Certificado: " + statusCerts.getCertificado().getAssuntoCN() + " -> " + statusCerts.getErrorDescricao() + "\r\n";
                            }
                        }

                        BRySignerCAdESCOMLib.IUtilCades utilCadesHasAlgor = new BRySignerCAdESCOMLib.UtilCades();
                        String hasAlgor = binToHex((byte[])utilCadesHasAlgor.calcularHash(statusCerts.getCertificado().getDados(), 1));
                    }
                    relatorio += "\r\n";
                }

                // Contra-assinaturas
                for (int i = 0; i < assinatura.getStatusContraAssinaturasSize(); i++)
                {
                    BRySignerCAdESCOMLib.IStatusAssinatura con_ass = assinatura.getStatusContraAssinatura(i);
                    relatorio += gerarRelatorioAssinatura(con_ass);
                }

            }
            return relatorio;
        }


        /// <summary>
        /// Converte uma matriz de bytes para a representação em string da transformação hexadecimal.
        /// </summary>
        /// <param name="ba">The ba.</param>
        /// <returns></returns>
        public static string binToHex(byte[] ba)
        {
            // Lower-case, two digits per byte: {0x0A, 0xFF} gives "0aff". A null array throws.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        

        private string gerarDadosCertificado(BRySignerCAdESCOMLib.IStatusCertificado statusCertificado)
        {
            string relatorio = "";

            if(statusCertificado != null)
            { }
            relatorio += "\r\n";

            return relatorio;
        }

        /// <summary>
        /// Returns the chain ids, each followed by ";", so two certificates give "A;B;". On failure
        /// it returns "ERRO:" plus the message.
        /// </summary>
        public string GetCadeiaCertificado(string cpf)
        {
            string relatorio = "";
            try
            {
                //inicia o repositorio de certificados
                BRySignerCAdESCOMLib.Repositorio repositorio = new BRySignerCAdESCOMLib.Repositorio();
                BRySignerCAdESCOMLib.certificado certificado = null;

                repositorio.inicializar(0, 0);
                if (repositorio.containsError() == 1)
                {
                    BRySignerCAdESCOMLib.BRyException erro = repositorio.getError();
                    throw new Exception(erro.getDescricao());
                }

                //busca certificado
                for (int i = 0; i < repositorio.getCertificadosSize(); i++)
                {
                    // As in assinar: with no CPF match there is no certificate to verify.
                    certificado = repositorio.getCertificadosAt((int)i);
                    if (certificado.getCPF().ToString().Equals(cpf))
                        break;
                    certificado = null;
                }
                if (certificado == null)
                    throw new Exception("Certificado não encontrado para o CPF " + cpf);

                //Faz a verificacao do certificado
                BRySignerCAdESCOMLib.VerificadorDeCertificado objVerificador = new BRySignerCAdESCOMLib.VerificadorDeCertificado();
                objVerificador.setUsarInternet(1);//Permite usar par fazer a verificacao comn internet
                BRySignerCAdESCOMLib.statusCadeia statusCadeia = objVerificador.verificarCertificado(certificado);

                for (int i = 0; i < statusCadeia.getStatusCertificadosSize(); i++)
                {
                    BRySignerCAdESCOMLib.statusCertificado cert = statusCadeia.getStatusCertificadosAt(i);
                    string str = cert.getCertificado().getIdCertificado();
                    relatorio += str + ";";
                }

                return relatorio;
            }
            catch (Exception e)
            {
                return "ERRO:" + e.Message;
            }
        }
    }
}
