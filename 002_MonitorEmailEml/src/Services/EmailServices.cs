/*
 * Runs one check pass for the service. It loads messages with eml_status 'P' and their image
 * attachments, sends each through Email, and records the outcome. It then purges messages whose
 * successful send is older than DiferencaTempo hours. Attachments are written to a per-message
 * temporary folder that is removed after the send. The outcome sets eml to "E" and adds an eml_env
 * row marked "S" or "N", and only "S" rows are purged later. Every database method opens and
 * disposes its own DataBase from paramConex.
 */
using AplGen;
using SyreVia;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Reflection;
namespace MonitorEmailEml.Services
{
    public class EmailServices : IDisposable
    {
        /// <summary>
        /// Built once in the constructor and reused for every DataBase this instance opens and
        /// every f_busca_dupla_ini or f_contador call.
        /// </summary>
        private ParamConex paramConex;
        private Ini ini;
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public EmailServices()
        {
            // Reads section MONITOREMAIL, with every key defaulting to empty. LogPass is passed
            // through fn_desencripta_senha before it is stored.
            ini = new Ini();
            paramConex = new ParamConex
            {
                Database = ini.f_busca_ini("MONITOREMAIL", "Database", ""),
                Dbms = ini.f_busca_ini("MONITOREMAIL", "Dbms", ""),
                LogPass = new Criptografia_PB().fn_desencripta_senha(ini.f_busca_ini("MONITOREMAIL", "LogPass", "")),
                Server = ini.f_busca_ini("MONITOREMAIL", "Server", ""),
                UserId = ini.f_busca_ini("MONITOREMAIL", "UserId", ""),
                Dsn = ini.f_busca_ini("MONITOREMAIL", "Dsn", "")
            };
        }

        /// <summary>
        /// Sending comes before purging. A message sent in this pass gets an eml_env time of now,
        /// so it is purged in a later pass unless DiferencaTempo is 0 or less. An exception while
        /// loading the list ends the pass before any send, for example a FormatException from a bad
        /// Base64 column or a rethrown DbException from the second image store. A failure in one
        /// send is caught inside EnviarEmailsPendentes, so the loop continues.
        /// </summary>
        public void VerificarPendenciasEnvio()
        {
            try
            {
                List<EmailRecuperado> listaEmails = RecuperarListaEmailsPendentes();
                Constantes.LogArquivoLocal("Quantidade de emails para serem enviados: ", string.Format("{0}", listaEmails.Count), "");
                foreach (EmailRecuperado email in listaEmails)
                {
                    EnviarEmailsPendentes(email);
                }
                // Runs even when nothing was pending, so old successful rows are cleared on every
                // pass.
                List<EmailEnviadoSucesso> listaEmailSucesso = RecuperarListaEmailsComSucesso();
                Constantes.LogArquivoLocal("Quantidade de emails para serem apagados: ", string.Format("{0}", listaEmailSucesso.Count), "");
                ApagarTabelas(listaEmailSucesso);
            }
            catch (Exception ex)
            {
                Constantes.LogArquivoLocal("Erro VerificarPendenciasEnvio: ", ex.Message + " " + ex.StackTrace, "");
            }
        }

        /// <summary>
        /// Deletes each message in a fixed order: attachment links, then images, then send log,
        /// then the message itself. The image codes are read before eml_anx is deleted because they
        /// are only reachable through it. Each step has its own try, so a failed step is logged and
        /// the next step still runs; only a failed read of the image codes leaves the message for a
        /// later pass.
        /// </summary>
        public void ApagarTabelas(List<EmailEnviadoSucesso> lista)
        {
            foreach (var item in lista)
            {
                string queryImg = string.Empty;
                bool imgEncontrada = false;
                try
                {
                    (queryImg, imgEncontrada) = QueryDeleteImg(item.e_env_eml_cod);
                }
                catch (Exception ex)
                {
                    Constantes.LogArquivoLocal("Erro ao obter a query de delete IMG: " + item.e_env_eml_cod, ex.Message + " " + ex.StackTrace, "");
                    // Without the image codes the links stay, so the images are purged in a later pass.
                    continue;
                }
                try
                {
                    ApagarEmlAnx(item.e_env_eml_cod);
                }
                catch (Exception ex)
                {
                    Constantes.LogArquivoLocal("Erro ao apagar EMLANX: " + item.e_env_eml_cod, ex.Message + " " + ex.StackTrace, "");
                }
                if (queryImg.Length > 0 && imgEncontrada)
                {
                    try
                    {
                        ApagarImg(item.e_env_eml_cod, queryImg);
                    }
                    catch (Exception ex)
                    {
                        Constantes.LogArquivoLocal("Erro ao apagar IMG: " + item.e_env_eml_cod, ex.Message + " " + ex.StackTrace, "");
                    }
                }
                try
                {
                    // Removes every eml_env row of the message. If the same code appears again
                    // later in lista, each step then just affects zero rows.
                    ApagarEmlEnv(item.e_env_eml_cod);
                }
                catch (Exception ex)
                {
                    Constantes.LogArquivoLocal("Erro ao apagar EMLENV: " + item.e_env_eml_cod, ex.Message + " " + ex.StackTrace, "");
                }
                try
                {
                    ApagarEml(item.e_env_eml_cod);
                }
                catch (Exception ex)
                {
                    Constantes.LogArquivoLocal("Erro ao apagar EML: " + item.e_env_eml_cod, ex.Message + " " + ex.StackTrace, "");
                }
            }
        }

        /// <summary>
        /// Returns the image codes linked to a message as a comma list, for example "12, 15", along
        /// with a found flag. The flag is true whenever the query ran, even if it returned no rows.
        /// The caller therefore also checks the list length. A failed query throws.
        /// </summary>
        public (string, bool) QueryDeleteImg(string eml_cod)
        {
            int countIMG = 0;
            string queryImg = string.Empty;
            string img_cod_Lista = string.Empty;
            using (DataBase _db = new DataBase(paramConex))
            {
                using (var cmd = _db.Conex.CreateCommand())
                {
                    queryImg = "select e_anx_img_cod from eml_anx where e_anx_eml_cod=" + eml_cod;
                    cmd.CommandText = queryImg;
                    try
                    {
                        DbDataReader reader = cmd.ExecuteReader();
                        if (reader != null)
                        {
                            countIMG = 1;
                            while (reader.Read())
                            {

                                // Each code gets a leading ", ", which Substring(2) strips after
                                // the loop. Codes 12 and 15 build ", 12, 15", which becomes "12,
                                // 15".
                                img_cod_Lista = img_cod_Lista + ", " + reader["e_anx_img_cod"].ToString() + "";
                            }
                            if (img_cod_Lista.Length > 0)
                            {
                                img_cod_Lista = img_cod_Lista.Substring(2);
                            }
                            reader.Close();
                        }
                    }
                    catch (DbException ex)
                    {
                        Constantes.LogArquivoLocal("Erro ao montar lista de imagens: ", ex.Message + " " + ex.StackTrace, "");
                        // Rethrown rather than returned as an empty list, which ApagarTabelas
                        // would treat as a message with no images.
                        throw;
                    }
                }
                _db.Dispose();
            }
            if (countIMG > 0)
            {
                return (img_cod_Lista, true);
            }
            return (string.Empty, false);
        }

        /// <summary>
        /// Deletes the listed img rows in the main database. When BD_IMG_CAX names a second store,
        /// it runs the same delete again through the connection built from Email.Cax. Returns true
        /// only if both deletes removed at least one row. An empty listaImagens runs nothing and
        /// returns false. ApagarTabelas ignores the result.
        /// </summary>
        public bool ApagarImg(string eml_cod, string listaImagens)
        {
            int delete = 0;
            int deleteCax = 0;
            string queryImg = string.Empty;
            using (DataBase _db = new DataBase(paramConex))
            {
                if (listaImagens.Length > 0)
                {
                    queryImg = "delete from img where img_cod in (" + listaImagens + ")";
                    using (var cmd = _db.Conex.CreateCommand())
                    {
                        cmd.CommandText = queryImg;
                        delete = cmd.ExecuteNonQuery();
                    }
                    string img_cax = new Ini().f_busca_dupla_ini("SMART", "BD_IMG_CAX", "", paramConex);
                    // An empty or "0" BD_IMG_CAX skips the second delete.
                    if (!string.IsNullOrEmpty(img_cax) && !img_cax.Equals("0"))
                    {
                        Email _email = new Email();
                        _db.Conexao(_email.Cax(img_cax));
                        using (var cmd = _db.Conex.CreateCommand())
                        {
                            cmd.CommandText = queryImg;
                            deleteCax = cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // With no second store, this lets the main delete alone decide the result.
                        deleteCax = 1;
                    }
                }
                _db.Dispose();
            }
            if (delete > 0 && deleteCax > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when at least one link row was deleted. Zero rows, such as for a message
        /// with no attachments or one already purged, returns false without throwing. Database
        /// errors propagate to ApagarTabelas.
        /// </summary>
        public bool ApagarEmlAnx(string eml_cod)
        {
            int delete = 0;

            using (DataBase _db = new DataBase(paramConex))
            {
                using (var cmd = _db.Conex.CreateCommand())
                {
                    string sql = "delete from eml_anx where e_anx_eml_cod=" + eml_cod;
                    cmd.CommandText = sql;
                    delete = cmd.ExecuteNonQuery();
                }
                _db.Dispose();
            }
            if (delete > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes by message code, so both "S" and "N" rows of the message go, not only the one
        /// that triggered the purge.
        /// </summary>
        public bool ApagarEmlEnv(string eml_cod)
        {
            int delete = 0;

            using (DataBase _db = new DataBase(paramConex))
            {
                using (var cmd = _db.Conex.CreateCommand())
                {
                    string sql = "delete from eml_env where e_env_eml_cod=" + eml_cod;
                    cmd.CommandText = sql;
                    delete = cmd.ExecuteNonQuery();
                }
                _db.Dispose();
            }
            if (delete > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs last in ApagarTabelas, after the rows that refer to this message. Returns true only
        /// if the eml row existed.
        /// </summary>
        public bool ApagarEml(string eml_cod)
        {
            int delete = 0;

            using (DataBase _db = new DataBase(paramConex))
            {
                using (var cmd = _db.Conex.CreateCommand())
                {
                    string sql = "delete from eml where eml_cod=" + eml_cod;
                    cmd.CommandText = sql;
                    delete = cmd.ExecuteNonQuery();
                }
                _db.Dispose();
            }
            if (delete > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends one message. SMTP settings are read again for every message, and an empty setting
        /// throws before any attachment is written. The catch below then logs it without calling
        /// AtualizarLog, so the message keeps status 'P' and is retried next pass. After a send,
        /// temporary files are removed and the outcome is recorded.
        /// </summary>
        public void EnviarEmailsPendentes(EmailRecuperado emailRecuperado)
        {
            try
            {
                Ini _ini = new Ini();
                string from = _ini.f_busca_dupla_ini("SMART", "SMTP_FROM", "", paramConex);
                string host = _ini.f_busca_dupla_ini("SMART", "SMTP_HOST", "", paramConex);
                string port = _ini.f_busca_dupla_ini("SMART", "SMTP_PORT", "", paramConex);
                string pass = _ini.f_busca_dupla_ini("SMART", "SMTP_PWD", "", paramConex);
                string user = _ini.f_busca_dupla_ini("SMART", "SMTP_USER", "", paramConex);
                if (from.Length == 0)
                {
                    throw new Exception("Parametro não configurado SMTP_FROM");
                }
                if (host.Length == 0)
                {
                    throw new Exception("Parametro não configurado SMTP_HOST");
                }
                if (port.Length == 0)
                {
                    throw new Exception("Parametro não configurado SMTP_PORT");
                }
                if (pass.Length == 0)
                {
                    throw new Exception("Parametro não configurado SMTP_PWD");
                }
                if (user.Length == 0)
                {
                    throw new Exception("Parametro não configurado SMTP_USER");
                }
                Email _email = new Email();
                var paths = SalvarBase64EmDisco(emailRecuperado.imgs);
                _email.EnviarEmailPadrao
                (
                    host,
                    int.Parse(port),
                    user,
                    pass,
                    true,
                    from,
                    emailRecuperado.destinatario,
                    emailRecuperado.copiaOculta,
                    emailRecuperado.texto,
                    paths,
                    emailRecuperado.assunto
                );
                // Runs before the outcome is recorded, whatever MsgErro holds.
                ApagarArquivosEnviados(paths);
                string status = string.Empty;
                if (_email.MsgErro.Length > 0)
                {
                    status = "N";
                }
                else
                {
                    status = "S";
                }
                // Failure is read from MsgErro rather than from an exception. AtualizarLog still
                // sets eml to "E", so a failed message leaves the 'P' selection and is not
                // retried. Its "N" row is never selected for purging.
                AtualizarLog(emailRecuperado, status, _email.MsgErro);
            }
            catch (Exception ex)
            {
                Constantes.LogArquivoLocal("EnviarEmailsPendentes", "Erro: " + ex.Message + " " + ex.StackTrace, "");
            }

        }

        /// <summary>
        /// Builds the pending list on one DataBase in up to three steps. First it reads the 'P'
        /// messages. Then, for each message, it reads its attachment rows, reusing the same
        /// command. Finally, when BD_IMG_CAX is set to something other than "0" and the list is not
        /// empty, it reloads each image's bytes by img_cod from the connection built with
        /// Email.Cax.
        /// </summary>
        public List<EmailRecuperado> RecuperarListaEmailsPendentes()
        {
            List<EmailRecuperado> lista = new List<EmailRecuperado>();

            using (DataBase _db = new DataBase(paramConex))
            {
                using (var cmd = _db.Conex.CreateCommand())
                {
                    cmd.CommandText = "select eml_cod, eml_destinatario, eml_assunto, eml_texto, eml_bcc, eml_status from eml where eml_status='P'";
                    try
                    {
                        DbDataReader reader = cmd.ExecuteReader();
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                // This reader is closed before the loop reuses cmd for the
                                // attachment queries.
                                lista.Add(new EmailRecuperado(reader));
                            }
                            reader.Close();
                        }
                        foreach (var email in lista)
                        {
                            // Left join: a link whose img row is missing still yields an item,
                            // with img_cod empty and binario null, which SalvarBase64EmDisco then
                            // skips.
                            cmd.CommandText = "select e_anx_eml_cod, img_cod, img_nome,img_imagem, img_extensao from eml_anx left join img on img.img_cod = eml_anx.e_anx_img_cod where e_anx_eml_cod=" + email.eml_cod;
                            reader = cmd.ExecuteReader();
                            if (reader != null)
                            {
                                while (reader.Read())
                                {
                                    email.imgs.Add(new EmailImgRecuperada(reader));
                                }
                                reader.Close();
                            }
                        }
                    }
                    catch (DbException ex)
                    {
                        Constantes.LogArquivoLocal("Erro recuperar lista emails pendentes: ", ex.Message + " " + ex.StackTrace, "");
                        // A message whose attachments were not all read is not sent: the whole
                        // list waits for the next pass.
                        lista.Clear();
                    }
                }
                var img_cax = new Ini().f_busca_dupla_ini("SMART", "BD_IMG_CAX", "", paramConex);
                if (!string.IsNullOrEmpty(img_cax) && !img_cax.Equals("0") && lista.Count > 0)
                {
                    Email _email = new Email();
                    _db.Conexao(_email.Cax(img_cax));
                    foreach (var email in lista)
                    {
                        foreach (var imagem in email.imgs)
                        {
                            using (var cmd = _db.Conex.CreateCommand())
                            {
                                string queryEmail = "select img_imagem from img where img_cod=" + imagem.img_cod;
                                try
                                {
                                    {
                                        cmd.CommandText = queryEmail;
                                        DbDataReader reader = cmd.ExecuteReader();
                                        if (reader != null)
                                        {
                                            while (reader.Read())
                                            {
                                                // If no row matches, binario keeps the value read
                                                // from the main database. If several rows match, the
                                                // last one read wins.
                                                imagem.binario = reader["img_imagem"].ToString().Length == 0 ? null : (byte[])reader["img_imagem"];
                                            }
                                            reader.Close();
                                        }
                                    }
                                }
                                catch (DbException ex)
                                {
                                    Constantes.LogArquivoLocal("Erro ao conectar CAX id: " + img_cax, ex.Message + " " + ex.StackTrace, "");
                                    // As for the main database: nothing is sent without its attachments.
                                    throw;
                                }

                            }
                        }
                    }
                    _db.Dispose();
                }

            }
            return lista;
        }

        /// <summary>
        /// Returns the eml_env rows with e_env_ind_sucesso 'S' whose age in hours exceeds
        /// DiferencaTempo, which defaults to 24. With the default, a row sent 30 hours ago
        /// qualifies (30 &gt; 24) and one sent 23.5 hours ago does not. A DbException is logged and
        /// leaves the list empty, so nothing is purged that pass.
        /// </summary>
        public List<EmailEnviadoSucesso> RecuperarListaEmailsComSucesso()
        {
            List<EmailEnviadoSucesso> listaEmailEnviado = new List<EmailEnviadoSucesso>();
            List<EmailEnviadoSucesso> listaEmailEnviadoComMaisDe24h = new List<EmailEnviadoSucesso>();


            using (DataBase _db = new DataBase(paramConex))
            {
                using (var cmd = _db.Conex.CreateCommand())
                {
                    cmd.CommandText = "select e_env_eml_cod, e_env_cod, e_env_dthr from eml_env where e_env_ind_sucesso='S'";
                    try
                    {
                        DbDataReader reader = cmd.ExecuteReader();
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                listaEmailEnviado.Add(new EmailEnviadoSucesso(reader));
                            }
                            reader.Close();
                        }
                    }
                    catch (DbException ex)
                    {
                        Constantes.LogArquivoLocal("Erro ao recuperar lista de email enviados: ", ex.Message + " " + ex.StackTrace, "");
                    }
                }
            }
            foreach (var email in listaEmailEnviado)
            {
                var diferenca = DateTime.Now - email.e_env_dthr;
                int tempo = 24;
                try
                {
                    // Parsed once per row. A missing key makes int.Parse(null) throw, and a
                    // non-integer throws FormatException; both fall back to 24.
                    tempo = int.Parse(Constantes.RecuperarParametroAppConfig("DiferencaTempo"));
                }
                catch (Exception)
                {
                    tempo = 24;
                }
                if (diferenca.TotalHours > tempo)
                {
                    listaEmailEnviadoComMaisDe24h.Add(email);
                }
            }
            return listaEmailEnviadoComMaisDe24h;
        }

        /// <summary>
        /// Splits the list returned by SalvarBase64EmDisco, deletes each file, then tries each
        /// file's folder. Directory.Delete without recursion removes only an empty folder, so it
        /// works once all files in the shared GUID folder are gone, and later entries find no
        /// folder. Null or empty input does nothing. A failure for one entry is logged or written
        /// to the console without stopping the rest.
        /// </summary>
        public void ApagarArquivosEnviados(string paths)
        {
            char caracter = Constantes.SeparadorPb;
            if (paths != null && paths.Length > 0)
            {
                string[] arquivos = paths.Split(caracter);
                foreach (var caminhoCompleto in arquivos)
                {
                    try
                    {
                        if (File.Exists(caminhoCompleto))
                        {
                            File.Delete(caminhoCompleto);
                        }
                    }
                    catch (Exception)
                    {
                        Constantes.LogArquivoLocal("Erro ao tentar apagar arquivo enviado: ", paths != null ? paths : "", "");
                    }
                }
                foreach (var caminhoCompleto in arquivos)
                {
                    try
                    {
                        if (Directory.Exists(Path.GetDirectoryName(caminhoCompleto)))
                        {
                            Directory.Delete(Path.GetDirectoryName(caminhoCompleto));
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Erro ao excluir diretório " + Path.GetDirectoryName(caminhoCompleto) + ": " + ex.Message + " " + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Writes each attachment into a new GUID-named folder beside the executable and returns
        /// the full paths joined by SeparadorPb. For no images, it returns an empty string and
        /// creates no folder. An attachment without bytes is left out.
        /// </summary>
        public string SalvarBase64EmDisco(List<EmailImgRecuperada> imgs)
        {
            char caracter = Constantes.SeparadorPb;
            string paths = string.Empty;
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // One GUID per call, so each message's attachments share a folder of their own.
            string idUnico = Guid.NewGuid().ToString();
            foreach (var imagem in imgs)
            {
                // A link whose image row is missing or empty has nothing to attach.
                if (imagem.binario == null)
                    continue;
                var bytes = imagem.binario;
                string dirTemp = string.Format("{0}{1}{2}{3}", exePath, Path.DirectorySeparatorChar, idUnico, Path.DirectorySeparatorChar);
                // GetFileName keeps only the last path segment, so nome "x\y" with extensao "png"
                // becomes "y.png".
                string nomeArquivo = Path.GetFileName(imagem.nome + "." + imagem.extensao);
                string caminhoCompleto = Path.GetFullPath(Path.Combine(dirTemp, nomeArquivo));
                // The resolved path must stay under the GUID folder. Otherwise the throw ends this
                // message's send, and EnviarEmailsPendentes logs it and leaves the message
                // pending.
                if (!caminhoCompleto.StartsWith(Path.GetFullPath(dirTemp), StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Nome de arquivo de anexo inválido: " + nomeArquivo);
                }
                if (!Directory.Exists(dirTemp))
                {
                    Directory.CreateDirectory(dirTemp);
                }
                File.WriteAllBytes(caminhoCompleto, bytes);
                // Each path gets a leading separator, and Substring(1) below drops only the first.
                // Files A and B give A, the separator, then B.
                paths += string.Format("{0}{1}", caracter, caminhoCompleto);
            }
            if (paths.Length > 0) { return paths.Substring(1); }
            return paths;
        }

        /// <summary>
        /// Takes the next ENV counter as the new eml_env key, sets eml to "E", and inserts an
        /// eml_env row with the send status and MsgErro text. A write that affects no row is only
        /// logged. Exceptions from either write propagate to EnviarEmailsPendentes. The method
        /// returns true whenever it does not throw.
        /// </summary>
        public bool AtualizarLog(EmailRecuperado email, string status, string msg)
        {
            long cod_env = new Ini().f_contador("ENV", 0, paramConex);
            var eml = AtualizarEml(email.eml_cod, Constantes.StatusEmlEnviado);
            if (!eml)
            {
                Constantes.LogArquivoLocal("Erro: ", "Erro ao atualizar EML código: " + email.eml_cod, "");
            }
            var emlenv = InserirEmlEnv(cod_env.ToString(), email.eml_cod, status, msg);
            if (!emlenv)
            {
                Constantes.LogArquivoLocal("Erro: ", "Erro ao atualizar inserir log na EML_ENV código EML: " + email.eml_cod, "");
            }
            return true;
        }

        /// <summary>
        /// Builds a date literal for the dialect named in Dbms. Values containing MSS or ODBC get
        /// quoted text, and ORA gets TO_DATE with a mask matching the "yyyy-MM-dd HH:mm:ss" text
        /// that InserirEmlEnv passes. The checks run in order and a later match overwrites an
        /// earlier one. A Dbms matching none returns an empty string.
        /// </summary>
        public string FormatarData(string dataString)
        {
            string dataFormatada = string.Empty;
            if (paramConex.Dbms.ToUpper().Contains("MSS"))
            {
                dataFormatada = "'" + dataString + "'";
            }
            if (paramConex.Dbms.ToUpper().Contains("ORA"))
            {
                dataFormatada = "TO_DATE('" + dataString + "', 'YYYY-MM-DD HH24:MI:SS')";
            }
            if (paramConex.Dbms.ToUpper().Contains("ODBC"))
            {
                dataFormatada = "'" + dataString + "'";
            }
            return dataFormatada;
        }

        public bool InserirEmlEnv(string env_cod, string eml_cod, string status, string msg)
        {
            int insert = 0;
            using (DataBase _db = new DataBase(paramConex))
            {
                using (var cmd = _db.Conex.CreateCommand())
                {
                    // Local time, the same clock RecuperarListaEmailsComSucesso uses with
                    // DateTime.Now to measure age.
                    var data = DateTime.Now;
                    var dataFormatada = FormatarData(data.ToString("yyyy-MM-dd HH:mm:ss"));
                    // Doubling single quotes keeps the error text inside its SQL string literal,
                    // so can't becomes can''t. A null msg is stored as empty.
                    string msgSegura = (msg ?? string.Empty).Replace("'", "''");
                    // env_cod and eml_cod are written unquoted as numbers, while status and the
                    // message are written as quoted text.
                    string sql = "insert into eml_env (e_env_cod, e_env_eml_cod, e_env_dthr, e_env_ind_sucesso, e_env_erro) values (" + env_cod + ", " + eml_cod + ", " + dataFormatada + ", '" + status + "', '" + msgSegura + "')";
                    cmd.CommandText = sql;
                    insert = cmd.ExecuteNonQuery();
                }
                _db.Dispose();
            }
            if (insert > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets eml_status for one message and returns true if at least one row changed.
        /// AtualizarLog passes "E", which removes the message from the 'P' selection.
        /// </summary>
        public bool AtualizarEml(string eml_cod, string status)
        {
            int update = 0;
            using (DataBase _db = new DataBase(paramConex))
            {
                using (var cmd = _db.Conex.CreateCommand())
                {
                    string sql = "update eml set eml_status='" + status + "' where eml_cod = " + eml_cod;
                    cmd.CommandText = sql;
                    update = cmd.ExecuteNonQuery();
                }
                _db.Dispose();
            }
            if (update > 0)
            {
                return true;
            }
            return false;
        }
    }
}
