/*
 * Holds one pending message read from eml, with its attachment list. Recipient, subject, body and
 * BCC are stored as Base64 and decoded to UTF-8 text in the reader constructor. DBNull decodes to
 * an empty string, while text that is not valid Base64 makes the constructor throw
 * FormatException. imgs always starts empty and is filled afterwards by
 * RecuperarListaEmailsPendentes.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace MonitorEmailEml.Services
{
    public class EmailRecuperado
    {
        public string ConvertBase64ToString(string base64)
        {
            var buffer = System.Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(buffer);
        }
        public EmailRecuperado(DbDataReader reader)
        {
            this.destinatario = ConvertBase64ToString(reader["eml_destinatario"].ToString());
            this.assunto = ConvertBase64ToString(reader["eml_assunto"].ToString());
            this.texto = ConvertBase64ToString(reader["eml_texto"].ToString());
            this.copiaOculta = ConvertBase64ToString(reader["eml_bcc"].ToString());
            this.status = reader["eml_status"].ToString();
            this.eml_cod = reader["eml_cod"].ToString();
            this.imgs = new List<EmailImgRecuperada>();
        }
        /// <summary>
        /// Leaves every property except imgs null.
        /// </summary>
        public EmailRecuperado()
        {
            this.imgs = new List<EmailImgRecuperada>();
        }
        public string ListaParaStringConcatenada()
        {
            return string.Join(", ", imgs);
        }
        public string eml_cod { get; set; }
        public List<EmailImgRecuperada> imgs { get; set; }
        public string destinatario { get; set; }
        public string assunto { get; set; }
        public string texto { get; set; }
        public string copiaOculta { get; set; }
        public string status { get; set; }
    }
}
