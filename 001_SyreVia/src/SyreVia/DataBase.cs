/*
 * Opens a database connection as soon as an instance is built, and picks the ADO.NET provider from
 * a DBMS text. Text containing "MSS" gives SqlConnection and text containing "ORA" gives
 * OracleConnection. Anything else is treated as SAP: ODBC with a DSN when a ParamConex is given,
 * MaxDBConnection when the settings come from the SMART section of the INI. The open connection
 * sits in Conex for callers to create commands on. BaseType records the branch taken, so
 * TratarQuery, TratarData and CriarParametro can adapt SQL text and values. Dispose closes the
 * connection, and Ini creates every instance inside a using block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using AplGen;
using MaxDB.Data;
using SyreVia;
namespace SyreVia
{
    public class DataBase : IDisposable
    {
        #region Propriedades
        /// <summary>
        /// Already open once a constructor returns; callers build their commands from it.
        /// </summary>
        public DbConnection Conex;

        private const string SECAO = "SMART";
        private const string INIPATH = "C:/Smart/Smart.ini";

        string dbms;
        string server;
        string userId;
        string logPass;
        /// <summary>
        /// Encrypted password from the INI, used only when the plain LogPass entry is empty.
        /// </summary>
        string eLogPass;
        string dataBase;
        public DataBaseType BaseType { get; set; }
        private ParamConex _paramConex = new ParamConex();
        #endregion

        #region Construtor
        /// <summary>
        /// Rebuilt by each Conexao call and kept for the life of the instance.
        /// </summary>
        string strConnection = string.Empty;
        public DataBase()
        {
            Conexao();
        }
        /// <summary>
        /// A null ParamConex falls back to the INI settings.
        /// </summary>
        public DataBase(ParamConex paramConex)
        {
            if (paramConex != null)
                Conexao(paramConex);
            else
                Conexao();
        }
        /// <summary>
        /// The tests are substring matches in this order, so a value containing both "MSS" and
        /// "ORA" is taken as SQL Server.
        /// </summary>
        public void Conexao(ParamConex paramConex)
        {
            // Verifica se é SQL
            if (paramConex.Dbms.ToString().Contains("MSS"))
            {
                BaseType = DataBaseType.SqlServer;
                // Values are concatenated as given, e.g. "Server=srv;Database=db;User
                // Id=u;Password=p;".
                strConnection = "Server=" + paramConex.Server + ";Database=" + paramConex.Database + ";User Id=" + paramConex.UserId + ";Password=" + paramConex.LogPass + ";";
                Conex = new SqlConnection(strConnection);
            }
            // Verifica se é Oracle
            else if (paramConex.Dbms.ToString().Contains("ORA"))
            {
                BaseType = DataBaseType.Oracle;
                strConnection = "Data Source=" + paramConex.Server + ";User Id=" + paramConex.UserId + ";Password=" + paramConex.LogPass + ";Integrated Security=no;";
                Conex = new System.Data.OracleClient.OracleConnection(strConnection);
            }
            // Verifica se é SAP
            else
            {
                BaseType = DataBaseType.SAP;
                // This SAP branch connects through an ODBC DSN; Server and Database from
                // ParamConex are not used.
                strConnection = "Dsn=" + paramConex.Dsn + ";uid=" + paramConex.UserId + ";pwd=" + paramConex.LogPass;
                Conex = new System.Data.Odbc.OdbcConnection(strConnection);
            }
            try
            {
                // The connection opens inside the constructor. If Open throws, the exception
                // leaves the constructor and the caller gets no instance to dispose.
                Conex.Open();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Conexão de banco de dados com os dados do INI
        /// </summary>
        /// <returns></returns>
        public void Conexao()
        {
            Ini ini = new Ini();

            // Comandos para busca de dados no INI
            dbms = ini.f_busca_ini(SECAO, "DBMS", "");
            // A key missing from the INI comes back as "", so the checks below see empty strings
            // rather than null.
            server = ini.f_busca_ini(SECAO, "ServerName", "");
            userId = ini.f_busca_ini(SECAO, "UserId", "");
            logPass = ini.f_busca_ini(SECAO, "LogPass", "");
            dataBase = ini.f_busca_ini(SECAO, "Database", "");
            eLogPass = ini.f_busca_ini(SECAO, "elogpass", "");

            // A plain LogPass always wins. elogpass is decrypted only when LogPass is empty and
            // elogpass has text; with both empty the password stays empty.
            if (logPass.Length == 0)
            {
                if (eLogPass.Length > 0)
                 {
                    Criptografia_PB critPB = new Criptografia_PB();
                    string senha = critPB.fn_desencripta_senha(eLogPass);
                    logPass = senha;
                }
            }

            // Verifica se é SQL
            if (dbms.ToString().Contains("MSS"))
            {
                BaseType = DataBaseType.SqlServer;
                strConnection = "Server=" + server + ";Database=" + dataBase + ";User Id=" + userId + ";Password=" + logPass + ";";
                Conex = new SqlConnection(strConnection);
            }
            // Verifica se é Oracle
            else if (dbms.ToString().Contains("ORA"))
            {
                BaseType = DataBaseType.Oracle;
                strConnection = "Data Source=" + server + ";User Id=" + userId + ";Password=" + logPass + ";Integrated Security=no;";
                Conex = new System.Data.OracleClient.OracleConnection(strConnection);
            }
            // Verifica se é SAP
            else
            {
                BaseType = DataBaseType.SAP;
                // Unlike the ParamConex overload, SAP here means MaxDB, with the same key=value
                // form as SQL Server.
                strConnection = "Server=" + server + ";Database=" + dataBase + ";User Id=" + userId + ";Password=" + logPass + ";";
                Conex = new MaxDBConnection(strConnection);
            }
            try
            {
                Conex.Open();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        } 
        #endregion

        #region Enuns
        /// <summary>
        /// Set by Conexao and passed to the static helpers.
        /// </summary>
        public enum DataBaseType
        {
            SqlServer = 1,
            Oracle = 2,
            SAP = 3
        }
        #endregion

        #region Métodos

        public static string TratarQuery(DataBaseType pDataBaseType, string query)
        {
            if (pDataBaseType == DataBaseType.SAP)
            {
                while (query.Contains("@"))
                {
                    var start = query.IndexOf("@");
                    var end = start + 1;
                    while (end < query.Length && (char.IsLetterOrDigit(query[end]) || query[end] == '_'))
                    {
                        end++;
                    }

                    query = query.Remove(start, end - start).Insert(start, "?");
                }
            }
            return query;
        }

        /// <summary>
        /// SQL Server and SAP get plain 24-hour "yyyy-MM-dd HH:mm:ss" text. Oracle gets a TO_DATE
        /// expression with a matching mask, meant to be placed into SQL text rather than bound as a
        /// value.
        /// </summary>
        public static string TratarData(DateTime pData, DataBaseType pDataBaseType)
        {
            if (pDataBaseType == DataBaseType.SqlServer)
            {
                return (pData.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            if (pDataBaseType == DataBaseType.Oracle)
            {
                return "TO_DATE(\'" + pData.ToString("yyyy-MM-dd HH:mm:ss") + "\', \'yyyy-mm-dd hh24:mi:ss\')";
            }
            else
            {
                return pData.ToString("yyyy-MM-dd HH:mm:ss");
            }

        }
        /// <summary>
        /// The parameter is created from the caller's command and returned without being added to
        /// it.
        /// </summary>
        public DbParameter CriarParametro(DbCommand pCmd, DbType pDbType, string pName, object value)
        {
            var param = pCmd.CreateParameter();

            param.DbType = pDbType;
            param.ParameterName = pName;
            // DateTime values are passed as text formatted for the current BaseType, so value must
            // be a DateTime here or the cast throws. Oracle's text would be a TO_DATE expression,
            // so there the DateTime itself is the value.
            if (pDbType == DbType.DateTime && BaseType != DataBaseType.Oracle)
            {
                value = TratarData((DateTime)value, BaseType);
            }
            param.Value = value;

            return param;
        } 
        #endregion

        #region Dispose
        // Implement IDisposable.
        public void Dispose()
        {
            // Closes and disposes the connection, then drops the cached INI settings.
            Conex.Close();
            Conex.Dispose();

            dbms = null;
            server = null;
            userId = null;
            logPass = null;
            dataBase = null;
        } 
        #endregion

    }
}
