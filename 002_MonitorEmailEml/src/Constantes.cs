/*
 * Holds state and helpers shared across the service: the EstaExecutando flag that lets a job run
 * skip while another is busy, the attachment path separator, the status code for a sent message,
 * appSettings lookup and a local text log. LogArquivoLocal appends one UTF-8 line per call to a
 * daily file beside the executable. It writes only when RegistrarLog is exactly "S" and swallows
 * every exception, so a logging failure never reaches the caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
namespace MonitorEmailEml
{
    public static class Constantes
    {
        public static bool EstaExecutando { get; set; }

        public static char SeparadorPb
        {
            get { return 'ø'; }
        }
        public static string StatusEmlEnviado
        {
            get { return "E"; }
        }

        public static string RecuperarParametroAppConfig(string chave)
        {
            return ConfigurationManager.AppSettings[chave];
        }
        public static void LogArquivoLocal(string pTitulo, string pMensagem, string pDetalhe)
        {
            try
            {
                // A missing RegistrarLog key returns null, and the resulting
                // NullReferenceException is absorbed by the empty catch, so logging is then off.
                if (RecuperarParametroAppConfig("RegistrarLog").Equals("S"))
                {
                    string EXEPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    if (!Directory.Exists(EXEPath))
                    {
                        Directory.CreateDirectory(EXEPath);
                    }
                    StreamWriter file = new StreamWriter(EXEPath + @"\" + DateTime.Today.ToString("yyyy-dd-MM") + "-log.txt", true, Encoding.UTF8);
                    file.WriteLine(DateTime.Today.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss")
                        + (string.IsNullOrEmpty(pTitulo) ? "" : " - " + pTitulo) + (string.IsNullOrEmpty(pMensagem) ? "" : pMensagem) + ". " + (string.IsNullOrEmpty(pDetalhe) ? "" : "Detalhe:" + pDetalhe));
                    file.Flush();
                    file.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
