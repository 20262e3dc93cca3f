/*
 * Maps one row of the eml_anx left join img. binario is null when img_imagem is DBNull, whose text
 * form is empty, as happens for a link with no matching img row. Otherwise the column is cast to
 * byte[].
 */
using System.Data.Common;
namespace MonitorEmailEml.Services
{
    public class EmailImgRecuperada
    {
        public EmailImgRecuperada(DbDataReader reader)
        {
            this.eml_cod = reader["e_anx_eml_cod"].ToString();
            this.img_cod = reader["img_cod"].ToString();
            this.nome = reader["img_nome"].ToString();
            this.extensao = reader["img_extensao"].ToString();
            this.binario = reader["img_imagem"].ToString().Length == 0 ? null : (byte[])reader["img_imagem"];
        }
        public string eml_cod { get; set; }
        public string img_cod { get; set; }
        public string nome { get; set; }
        public string extensao { get; set; }
        public byte[] binario { get; set; }
    }
}
