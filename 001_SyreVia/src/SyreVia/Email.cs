using System;
using System.Net;
using System.Net.Mail;
using AplGen;

namespace SyreVia
{
    /// <summary>
    /// Sends e-mail through SMTP. Errors are not thrown: MsgErro is empty after a good send and
    /// holds the error text otherwise.
    /// </summary>
    public class Email
    {
        public string MsgErro { get; set; } = string.Empty;

        /// <summary>
        /// anexos holds the attachment paths joined by 'ø'; bcc is left out when empty.
        /// </summary>
        public void EnviarEmailPadrao(string host, int porta, string usuario, string senha, bool ssl, string de, string para, string copiaOculta, string texto, string anexos, string assunto)
        {
            MsgErro = string.Empty;
            try
            {
                using (MailMessage mensagem = new MailMessage(de, para, assunto, texto))
                using (SmtpClient smtp = new SmtpClient(host, porta))
                {
                    if (!string.IsNullOrEmpty(copiaOculta))
                        mensagem.Bcc.Add(copiaOculta);
                    if (!string.IsNullOrEmpty(anexos))
                        foreach (string anexo in anexos.Split('ø'))
                            mensagem.Attachments.Add(new Attachment(anexo));
                    smtp.EnableSsl = ssl;
                    smtp.Credentials = new NetworkCredential(usuario, senha);
                    smtp.Send(mensagem);
                }
            }
            catch (Exception ex)
            {
                MsgErro = ex.Message + (ex.InnerException != null ? " " + ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Connection of the image database number id, from section CAX{id} of the ini file, with
        /// the password decrypted as for MONITOREMAIL.
        /// </summary>
        public ParamConex Cax(string id)
        {
            Ini ini = new Ini();
            string secao = "CAX" + id;
            return new ParamConex
            {
                Database = ini.f_busca_ini(secao, "Database", ""),
                Dbms = ini.f_busca_ini(secao, "Dbms", ""),
                LogPass = new Criptografia_PB().fn_desencripta_senha(ini.f_busca_ini(secao, "LogPass", "")),
                Server = ini.f_busca_ini(secao, "Server", ""),
                UserId = ini.f_busca_ini(secao, "UserId", ""),
                Dsn = ini.f_busca_ini(secao, "Dsn", "")
            };
        }
    }
}
