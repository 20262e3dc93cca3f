/*
 * Maps one eml_env row from an open reader into message code, send code and send time. The time is
 * parsed with DateTime.Parse under the current culture and feeds the age check in
 * RecuperarListaEmailsComSucesso.
 */
using System;
using System.Data.Common;

namespace MonitorEmailEml.Services
{
    public class EmailEnviadoSucesso
    {
        public EmailEnviadoSucesso(DbDataReader reader)
        {
            this.e_env_eml_cod = reader["e_env_eml_cod"].ToString();
            this.e_env_cod = reader["e_env_cod"].ToString();
            this.e_env_dthr = DateTime.Parse(reader["e_env_dthr"].ToString());
        }
        public string e_env_eml_cod { get; set; }
        public string e_env_cod { get; set; }
        public DateTime e_env_dthr { get; set; }

    }
}
