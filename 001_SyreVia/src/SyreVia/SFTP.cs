/*
 * Moves result files between a local folder and an SFTP server whose host, login, password and
 * remote folders come from EXPORTA keys in the Ini. DownloadFile fetches every file with the
 * configured extension and records an evt row for each. .PGP files are then decrypted by running
 * gpg from a generated batch file, and the remote copy is deleted afterwards. UploadFile sends one
 * local file to the sending folder and creates that folder when it is missing. Both check the
 * server key through _VerificarChaveServidor before connecting, and both return an empty string on
 * success and text describing the failure otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Renci.SshNet;

namespace SyreVia
{
    /// <summary>
    /// AutoDual exposes the public methods to COM clients, and the ProgId lets them create the
    /// object by name.
    /// </summary>
    [Guid("DBECFC9C-00CB-4550-811F-6A17BED5235D"), 
        ProgId("SyreVia.SFTP"),
        ClassInterface(ClassInterfaceType.AutoDual),
        ComVisible(true)]
    public class SFTP
    {
        private Ini _ini = new Ini();

        /// <summary>
        /// The value is placed inside a double-quoted batch argument. A quote would end that
        /// argument and a line break would start a new command, so both are rejected. % is doubled
        /// because batch expands %NAME%. For example, C:\a%b becomes C:\a%%b.
        /// </summary>
        private static string _EscaparBat(string valor)
        {
            if (valor.IndexOfAny(new char[] { '"', '\r', '\n' }) >= 0)
            {
                throw new ArgumentException("Caminho inválido: " + valor);
            }
            return valor.Replace("%", "%%");
        }

        /// <summary>
        /// Each line reads "server keyname base64key". The file is looked up by the configured
        /// server string only.
        /// </summary>
        private const string HOSTS_CONHECIDOS = "C:/Smart/known_hosts";

        // The server's key seen at the first connection is kept in HOSTS_CONHECIDOS; a different key
        // is refused afterwards, so the login is not sent to another server.
        private static void _VerificarChaveServidor(SftpClient sftp, string servidor)
        {
            // A line matches only on the server name followed by a space, so "srv" never matches
            // "srv2 …". Trust requires the whole line to be identical, so a new key algorithm is
            // refused just like a new key.
            sftp.HostKeyReceived += (sender, e) =>
            {
                string chave = servidor + " " + e.HostKeyName + " " + Convert.ToBase64String(e.HostKey);
                string conhecida = File.Exists(HOSTS_CONHECIDOS) ? File.ReadAllLines(HOSTS_CONHECIDOS).FirstOrDefault(l => l.StartsWith(servidor + " ")) : null;
                if (conhecida == null)
                {
                    // The first key seen for a server is recorded and trusted.
                    File.AppendAllLines(HOSTS_CONHECIDOS, new[] { chave });
                }
                e.CanTrust = conhecida == null || conhecida == chave;
            };
        }

        /// <summary>
        /// p_sDir is the local destination and must already exist. p_login and p_sessao are stored
        /// in each file's evt row. The method stops at the first failure, and files already
        /// processed stay processed.
        /// </summary>
        public string DownloadFile(string p_sDir, string p_sessao, string p_login)
        {
            string sRetorno = "";
            string sDownloadLocal = "";
            string sDownloadRemote = "";

            string sServer = _ini.f_busca_dupla_ini("EXPORTA", "FTP_QSTSVR", "EXPORTA", "FTP_QSTSVR", "");
            string sLogin = _ini.f_busca_dupla_ini("EXPORTA", "FTP_QSTLGN", "EXPORTA", "FTP_QSTLGN", "");
            string sPass = _ini.f_busca_dupla_ini("EXPORTA", "FTP_QSTPSW", "EXPORTA", "FTP_QSTPSW", "");
            string sPortaRESERVADA = _ini.f_busca_dupla_ini("EXPORTA", "FTP_QSTPR", "EXPORTA", "FTP_QSTPR", "");
            string sPassKeyGPG = _ini.f_busca_dupla_ini("EXPORTA", "GPG_QSTPSW", "EXPORTA", "GPG_QSTPSW", "");
            // The extension is compared in upper case, so with the default PGP both x.pgp and
            // x.PGP match.
            string sPGPXML = _ini.f_busca_dupla_ini("EXPORTA", "FTP_PGPXML", "EXPORTA", "FTP_PGPXML", "PGP").ToUpper();

            bool arquivoEncontrado = false;

            if (!Directory.Exists(p_sDir))
            {
                return " O diretorio não existe (" + p_sDir + ")  falha no SyreVia ";
            }

            using (SftpClient sftp = new SftpClient(sServer, sLogin, sPass))
            {
                try
                {
                    _VerificarChaveServidor(sftp, sServer);
                    sftp.Connect();

                    // FTP_QSTPR is used as the remote folder that is listed and downloaded from.
                    IEnumerable<Renci.SshNet.Sftp.SftpFile> files = sftp.ListDirectory(sPortaRESERVADA).Where(f => !f.IsDirectory && Path.GetExtension(f.Name.ToUpper()) == "." + sPGPXML);
                    foreach (var file in files)
                    {
                        if (file.Name != "." && file.Name != ".." && Path.GetExtension(file.Name.ToUpper()) == "." + sPGPXML)
                        {
                            arquivoEncontrado = true;

                            sDownloadLocal = Path.Combine(p_sDir, file.Name);
                            sDownloadRemote = sPortaRESERVADA + "/" + file.Name;

                            // File.Create overwrites a local file of the same name.
                            using (Stream fs = File.Create(sDownloadLocal))
                            {
                                sftp.DownloadFile(sDownloadRemote, fs);

                                // Grava evento
                                using (DataBase db = new DataBase())
                                {
                                    using (DbCommand dbCmd = db.Conex.CreateCommand())
                                    {
                                        string sEventoCad = "Importação de Resultado via FTP/QUEST/SYREVIA";
                                        string sEventoRegistro = file.Name;

                                        DateTime dtHrCad = DateTime.Now;
                                        // The time is written with milliseconds, and single quotes
                                        // in the login, session and file name are doubled for the
                                        // SQL literal. If this insert fails, the method returns
                                        // before the remote file is deleted, so the file is
                                        // downloaded again on the next run.
                                        dbCmd.CommandText = "insert into evt (evt_dthr, evt_usr_login, evt_processo, evt_registro, evt_gr_ses_id) VALUES ('" + dtHrCad.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + p_login.ToString().Replace("'", "''") + "','" + sEventoCad.ToString() + "', '" + sEventoRegistro.ToString().Replace("'", "''") + "','" + p_sessao.ToString().Replace("'", "''") + "' ) ";
                                        try
                                        {
                                            int iResult = dbCmd.ExecuteNonQuery();
                                            if (iResult <= 0)
                                            {
                                                return "Erro na inclusão do log de importação";
                                            }
                                        }
                                        catch (DbException e)
                                        {
                                            return "Erro na inclusão do registro de log ( Tabela EVT ) - Arquivo: " + sDownloadRemote + "- Erro: " + e;
                                        }
                                    }
                                }

                                // Only a PGP extension setting takes this branch. Any other
                                // extension, such as XML, is deleted remotely right after the
                                // download and the evt row.
                                if ("." + sPGPXML == ".PGP")
                                {
                                    // Apagar arquivo PGP no Servidor da Quest com SFTP
                                    string caminho_tmp = "C:\\Smart\\temp\\pgp_decrypt_quest.bat";

                                    if (!File.Exists(caminho_tmp))
                                    {
                                        StreamWriter sw = File.CreateText(caminho_tmp);
                                        sw.Close();
                                    }

                                    if (File.Exists(caminho_tmp))
                                    {
                                        // The batch has two lines: change to the download folder,
                                        // then run gpg in batch mode with the passphrase on the
                                        // downloaded file.
                                        string[] value3 = { "cd \"" + _EscaparBat(p_sDir) + "\"", "gpg --batch --passphrase \"" + sPassKeyGPG + "\" --decrypt-files \"" + _EscaparBat(sDownloadLocal) + "\"" };

                                        // Rewritten for every file, so each run targets only the
                                        // current download.
                                        File.WriteAllLines(caminho_tmp, value3);

                                        // gpg reads the local file once it is closed; the remote one is
                                        // deleted only after the decryption has ended well.
                                        fs.Close();
                                        using (Process myProcess = new Process())
                                        {
                                            myProcess.StartInfo.FileName = caminho_tmp;
                                            myProcess.Start();
                                            // Blocks until the batch ends. The batch's exit code
                                            // is the gpg exit code, and a non-zero code returns
                                            // before the delete, so the remote file stays on the
                                            // server.
                                            myProcess.WaitForExit();
                                            if (myProcess.ExitCode != 0)
                                            {
                                                return "Erro ao descriptografar o arquivo " + sDownloadLocal + " (código " + myProcess.ExitCode + ")";
                                            }
                                        }
                                        sftp.DeleteFile(sDownloadRemote);
                                    }
                                    else
                                    {
                                        return "Sistema não conseguiu abrir o bat localizado na pasta: " + caminho_tmp + " .";
                                    }
                                }
                                else
                                {
                                    // Apagar arquivo XML no Servidor da Quest com SFTP
                                    sftp.DeleteFile(sDownloadRemote);
                                }
                            }
                        }
                    }

                    // An empty string is returned only when at least one file was found and all of
                    // them completed.
                    if (!arquivoEncontrado)
                    {
                        return " Não há resultados para serem importados do servidor da Quest (" + sPortaRESERVADA + ")";
                    }

                    // Early returns skip this call. Disposing the client at the end of the using
                    // still closes the session.
                    sftp.Disconnect();
                }
                catch (Exception em)
                {
                    // em.ToString() includes the exception type and stack trace, not just the
                    // message.
                    return "Um erro ocorreu no SyreVia - SFTP/downloadFile - " + em.ToString();
                }
            }

            return sRetorno;
        }

        /// <summary>
        /// Uploads filePath under its own file name into the FTP_QSTPE folder. A missing local file
        /// or a connection failure is returned as error text.
        /// </summary>
        public string UploadFile(string filePath)
        {
            string sRetorno = "";

            string sServer = _ini.f_busca_dupla_ini("EXPORTA", "FTP_QSTSVR", "EXPORTA", "FTP_QSTSVR", "");
            string sLogin = _ini.f_busca_dupla_ini("EXPORTA", "FTP_QSTLGN", "EXPORTA", "FTP_QSTLGN", "");
            string sPass = _ini.f_busca_dupla_ini("EXPORTA", "FTP_QSTPSW", "EXPORTA", "FTP_QSTPSW", "");
            string sPortaENVIO = _ini.f_busca_dupla_ini("EXPORTA", "FTP_QSTPE", "EXPORTA", "FTP_QSTPE", "");

            using (SftpClient sftp = new SftpClient(sServer, sLogin, sPass))
            {
                try
                {
                    _VerificarChaveServidor(sftp, sServer);
                    sftp.Connect();

                    using (FileStream fs = File.OpenRead(filePath))
                    {
                        if (!sftp.Exists(sPortaENVIO))
                        {
                            // Creates a single level only. The existence check is repeated so that
                            // a folder the server did not create is reported instead of changing
                            // into it.
                            sftp.CreateDirectory(sPortaENVIO);
                            if (!sftp.Exists(sPortaENVIO))
                            {
                                return "Diretório não encontrado no servidor da Quest." + sPortaENVIO;
                            }
                        }

                        sftp.ChangeDirectory(sPortaENVIO);
                        string filename = Path.GetFileName(filePath);
                        sftp.UploadFile(fs, filename);
                    }
                    sftp.Disconnect();
                }
                catch (Exception em)
                {
                    return "Um erro ocorreu no SyreVia - SFTP/UploadFile - " + em.ToString();
                }
            }

            return sRetorno;
        }
    }
}
