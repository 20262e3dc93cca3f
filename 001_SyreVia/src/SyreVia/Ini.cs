/*
 * Reads settings from a fixed INI file, falls back to the database table ini, hands out sequential
 * numbers from the table cnt, and reports the installed SyreVia version through WMI. f_busca_ini
 * is the base lookup. Each f_busca_dupla_ini overload tries it first and only opens a DataBase,
 * configured from the INI or from a ParamConex, when the INI yields nothing. f_contador reads a
 * counter, then updates it only if it still holds the value read, and retries when no row changed;
 * each attempt opens and disposes its own connection. DataBase reads its own settings through this
 * class, so a parameterless DataBase built here reads the same INI file again.
 */
using System;
using System.Runtime.InteropServices;

using AplGen;
using System.Data.Common;
using System.Management;

namespace SyreVia
{
    #region INI

    [Guid("B730A1E0-0DBC-4562-A42D-130EADBB0C2E")]
    [ProgId("SyreVia.Ini")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class Ini
    {
        /// <summary>
        /// Queries WMI for installed products and returns a text rather than throwing. That text is
        /// the version, a not-found message or an error message.
        /// </summary>
        private class Software
        {
            /// <summary>
            /// Obtem a versão do programa instalado
            /// </summary>
            /// <param name="softWareName"></param>
            /// <returns></returns>
            public string GetSoftwateVersion(string softWareName)
            {
                string Version = string.Empty;
                try
                {
                    object ValueRetorned = null;
                    // Win32_Product lists products installed through Windows Installer. The name
                    // is wrapped in %, so any product whose name contains it matches, and the
                    // first match with a Version wins.
                    using (ManagementObjectSearcher sQuery = new ManagementObjectSearcher("SELECT * FROM Win32_Product where Name LIKE '%" + softWareName + "%'"))
                    {
                        foreach (ManagementObject mObject in sQuery.Get())
                        {
                            ValueRetorned = mObject["Version"];
                            if(ValueRetorned != null)
                                break;
                        }
                    }
                    if (ValueRetorned != null)
                    {
                        Version = (string)ValueRetorned;
                    }
                    else
                    {
                        // A missing product gives a message, not an empty string, so callers
                        // cannot tell a version from this text by checking for emptiness.
                        Version = softWareName + " não localizado na lista de programas instalados !";
                    }
                }
                catch (Exception ex)
                {
                    Version = "Ocorreu um erro ao obter a versão (" + ex.Message + ")";
                }
                return Version;
            }
        }

        /// <summary>
        /// Doubles each apostrophe so the value stays inside a quoted SQL literal: "d'agua" becomes
        /// "d''agua". Null passes through as null, which concatenation turns into an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Software already turns its own errors into text, so this catch only sees exceptions
        /// raised outside that method. On failure the result is the inner exception text followed
        /// by the message.
        /// </summary>
        public string GetVersionSyreVia() 
        {
            string versao = "";
            try
            {
                Software software = new Software();
                versao = software.GetSoftwateVersion("SyreVia");
            }
            catch (Exception ex)
            {
                versao = "";
                if (ex.InnerException != null)
                {
                    versao += ex.InnerException.ToString();
                }
                if (ex.Message != null)
                {
                    versao += ex.Message;
                }
            }
            return versao;
        }

        /// <summary>
        /// Busca valor no arquivo ini, caso não ache, método vai no bando para verificar se existe.
        /// </summary>
        /// <param name="secao">Seção a buscar em INI</param>
        /// <param name="parametro">Parametro a buscar em INI e BD</param>
        /// <param name="valDefault">Valor padrão caso não ache</param>
        /// <returns></returns>
        public string f_busca_dupla_ini(string secao, string parametro, string valDefault)
        {
            // The INI lookup passes "" rather than valDefault, so an empty INI value always leads
            // on to the database query.
            string vRetorno = "";
            string vCondicao = "";
            object vValue;

            // Selects the row whose ini_cod equals the parameter name, within the section matched
            // below by ini_ing_cod.
            vCondicao = "AND ini_cod = '" + EscapeSql(parametro) + "'";

            vRetorno = f_busca_ini(secao, parametro, "");

            if (!string.IsNullOrEmpty(vRetorno))
                return vRetorno;

            using (DataBase dataBase = new DataBase())
            {
                using (DbCommand cmd = dataBase.Conex.CreateCommand())
                {
                    cmd.CommandText = " SELECT ini_valor " +
                                      " FROM ini " +
                                      " WHERE ini_ing_cod = '" + EscapeSql(secao) + "' " +
                                      vCondicao;
                    try
                    {
                        // ExecuteScalar returns the first column of the first row, or null when
                        // there is no row.
                        vValue = cmd.ExecuteScalar();
                    }
                    catch (DbException ex)
                    {
                        throw ex;
                    }
                    // Only a string value is returned. No row (null), a database NULL (DBNull) or
                    // a non-string column type all give valDefault.
                    if (vValue is string)
                        return vValue.ToString();
                    return valDefault;

                }
            }
        }

        /// <summary>
        /// Busca valor no arquivo ini, caso não ache, método vai no bando para verificar se existe.
        /// </summary>
        /// <param name="secao">Seção a buscar em INI</param>
        /// <param name="parametro">Parametro a buscar em INI e BD</param>
        /// <param name="valDefault">Valor padrão caso não ache</param>
        /// <returns></returns>
        public string f_busca_dupla_ini(string secao, string parametro, string valDefault, ParamConex paramConex)
        {
            // Same lookup as the three-argument overload, but the database fallback connects with
            // paramConex; a null paramConex uses the INI settings.
            string vRetorno = "";
            string vCondicao = "";
            object vValue;
            vCondicao = "AND ini_cod = '" + EscapeSql(parametro) + "'";

            vRetorno = f_busca_ini(secao, parametro, "");

            if (!string.IsNullOrEmpty(vRetorno))
                return vRetorno;

            // Building DataBase opens the connection, so a connection failure is thrown from here
            // and not caught by this method.
            using (DataBase dataBase = new DataBase(paramConex))
            {
                using (DbCommand cmd = dataBase.Conex.CreateCommand())
                {
                    cmd.CommandText = " SELECT ini_valor " +
                                      " FROM ini " +
                                      " WHERE ini_ing_cod = '" + EscapeSql(secao) + "' " +
                                      vCondicao;
                    try
                    {
                        vValue = cmd.ExecuteScalar();
                    }
                    catch (DbException ex)
                    {
                        throw ex;
                    }
                    if (vValue is string)
                        return vValue.ToString();
                    return valDefault;

                }
            }
        }

        /// <summary>
        /// Busca valor no arquivo ini, caso não ache, método vai no bando para verificar se existe.
        /// </summary>
        /// <param name="secaoINI">Seção a buscar em INI</param>
        /// <param name="chaveINI">Chave a buscar em INI</param>
        /// <param name="ing_cod">Coluna ING_COD para buscar em BD</param>
        /// <param name="ini_cod">Coluna INI_COD para buscar em BD</param>
        /// <param name="defaultValue">Valor padrão caso não ache em BD</param>
        /// <returns></returns>
        public string f_busca_dupla_ini(string secaoINI, string chaveINI, string ing_cod, string ini_cod, string defaultValue)
        {
            // Here the INI key and the database keys are separate arguments, and every database
            // failure yields defaultValue instead of an exception.
            string serv = "";
            try
            {
                serv = f_busca_ini(secaoINI, chaveINI, "");
                if (!string.IsNullOrEmpty(serv))
                {
                    return serv;
                }
            }
            catch(DbException e)
            {
                // Only DbException is caught here; any other exception from the INI lookup leaves
                // the method.
                throw e;
            }

            try
            {
                using (DataBase dataBase = new DataBase())
                {
                    using (DbCommand cmd = dataBase.Conex.CreateCommand())
                    {
                        cmd.CommandText = "SELECT ini_valor FROM ini WHERE ini_ing_cod = '" + EscapeSql(ing_cod) + "' AND ini_cod = '" + EscapeSql(ini_cod) + "'";
                        try
                        {
                            // With no row, ExecuteScalar gives null, ToString throws and
                            // defaultValue is used. A database NULL is DBNull, whose ToString is
                            // "", so that case returns "" rather than defaultValue.
                            serv = cmd.ExecuteScalar().ToString();
                        }
                        catch(Exception)
                        {
                            serv = defaultValue;
                        }
                    }
                }
            }
            catch(Exception)
            {
                // This also catches a failure to connect while DataBase is being built.
                serv = defaultValue;
            }
            return serv;
        }
        /// <summary>
        /// Returns the next number for a type and series. Example: if cnt holds 41, the UPDATE sets
        /// 42 only where cnt_num is still 41, and the call returns 42. If another caller changed
        /// the row in between, no row matches and the loop reads the new value and tries again.
        /// </summary>
        public long f_contador(string p_label, long p_serie)
        {
            long v_cont = 0;
            // The label is trimmed and upper-cased before the length check, so " ab " becomes "AB"
            // and passes.
            p_label = p_label.Trim().ToUpper();

            if (p_label.Length > 3)
            {
                throw new Exception("A coluna CNT_TIPO só suporta 3 caracteres!");
            }

            long v_cnt_cont;
            long i;
            bool v_terminou = false;
            // Counts attempts; the 1001st attempt throws instead of looping further.
            i = 0; //controla loops
            while (!v_terminou)
            {
                i++;
                if (i > 1000)
                    throw new Exception("Erro na chamada do f_contador. (loops)");

                object sqlResult;

                // Every attempt opens a fresh connection from the INI settings and closes it at
                // the end of the block.
                using (DataBase dataBase = new DataBase())
                {
                    using (DbCommand cmd = dataBase.Conex.CreateCommand())
                    {
                        cmd.CommandText = " SELECT  cnt_num " +
                                          " FROM    cnt " +
                                          " WHERE ( cnt_tipo  = '" + EscapeSql(p_label) + "' " +
                                          "    AND  cnt_serie =  " + p_serie.ToString() + ")";
                        try
                        {
                            sqlResult = cmd.ExecuteScalar();
                        }
                        catch (DbException ex)
                        {
                            throw ex;
                        }

                        // A missing row (null) and a negative cnt_num both go to the INSERT
                        // branch.
                        if (sqlResult != null && Convert.ToInt32(sqlResult) >= 0)
                        {
                            v_cnt_cont = Convert.ToInt32(sqlResult);
                            // A row that holds 0 goes on from 1.
                            if (v_cnt_cont == 0) v_cont = 1; else v_cont = v_cnt_cont + 1;
                            // Requiring the old cnt_num in the WHERE clause makes the update take
                            // effect only if no other caller has changed the row since the SELECT.
                            cmd.CommandText = " UPDATE cnt " +
                                              "    SET cnt_num =  " + v_cont.ToString() +
                                              "  WHERE ( cnt_tipo  = '" + EscapeSql(p_label) + "') " +
                                              "    AND ( cnt_serie =  " + p_serie.ToString() + ") " +
                                              "    AND ( cnt_num =  " + v_cnt_cont.ToString() + ") ";
                            try
                            {
                                int sqlResultUpd = cmd.ExecuteNonQuery();
                                // Zero rows updated means the value moved; v_terminou stays false
                                // and the loop repeats with a new SELECT.
                                if (sqlResultUpd > 0)
                                    v_terminou = true;
                                else
                                    v_terminou = false;
                            }
                            catch (DbException ex)
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            // Reached when there is no row, or when cnt_num is below 0. The
                            // INSERT creates the row with 1. When another caller created it
                            // first, the INSERT fails once and the loop reads the row again.
                            v_cnt_cont = 1;
                            v_cont = v_cnt_cont;
                            cmd.CommandText = " INSERT INTO cnt ( cnt_tipo, cnt_serie, cnt_num ) " +
                                              " VALUES ('" + EscapeSql(p_label) + "'," + p_serie.ToString() + "," + v_cnt_cont.ToString() + ") ";
                            try
                            {
                                int sqlResultInsert = cmd.ExecuteNonQuery();
                                if (sqlResultInsert > 0)
                                    v_terminou = true;
                                else
                                    v_terminou = false;
                            }
                            catch (DbException ex)
                            {
                                // From the second attempt on, any DbException from the INSERT is
                                // rethrown, whatever its cause.
                                if (i > 1)
                                    throw ex;
                            }
                        }
                    }
                }
            }
            return v_cont;
        }

        /// <summary>
        /// Same algorithm as the two-argument overload, but every attempt opens a new connection
        /// with paramConex, or with the INI settings when it is null.
        /// </summary>
        public long f_contador(string p_label, long p_serie, ParamConex paramConex)
        {
            long v_cont = 0;
            p_label = p_label.Trim().ToUpper();

            if (p_label.Length > 3)
            {
                throw new Exception("A coluna CNT_TIPO só suporta 3 caracteres!");
            }

            long v_cnt_cont;
            long i;
            bool v_terminou = false;
            i = 0; //controla loops
            while (!v_terminou)
            {
                i++;
                if (i > 1000)
                    throw new Exception("Erro na chamada do f_contador. (loops)");

                object sqlResult;

                // The connection lives only for this attempt, so the SELECT and the UPDATE or
                // INSERT run on the same connection.
                using (DataBase dataBase = new DataBase(paramConex))
                {
                    using (DbCommand cmd = dataBase.Conex.CreateCommand())
                    {
                        cmd.CommandText = " SELECT  cnt_num " +
                                          " FROM    cnt " +
                                          " WHERE ( cnt_tipo  = '" + EscapeSql(p_label) + "' " +
                                          "    AND  cnt_serie =  " + p_serie.ToString() + ")";
                        try
                        {
                            sqlResult = cmd.ExecuteScalar();
                        }
                        catch (DbException ex)
                        {
                            throw ex;
                        }

                        if (sqlResult != null && Convert.ToInt32(sqlResult) >= 0)
                        {
                            v_cnt_cont = Convert.ToInt32(sqlResult);
                            // As in the other overload, a row holding 0 goes on from 1.
                            if (v_cnt_cont == 0) v_cont = 1; else v_cont = v_cnt_cont + 1;
                            cmd.CommandText = " UPDATE cnt " +
                                              "    SET cnt_num =  " + v_cont.ToString() +
                                              "  WHERE ( cnt_tipo  = '" + EscapeSql(p_label) + "') " +
                                              "    AND ( cnt_serie =  " + p_serie.ToString() + ") " +
                                              "    AND ( cnt_num =  " + v_cnt_cont.ToString() + ") ";
                            try
                            {
                                int sqlResultUpd = cmd.ExecuteNonQuery();
                                if (sqlResultUpd > 0)
                                    v_terminou = true;
                                else
                                    v_terminou = false;
                            }
                            catch (DbException ex)
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            v_cnt_cont = 1;
                            v_cont = v_cnt_cont;
                            cmd.CommandText = " INSERT INTO cnt ( cnt_tipo, cnt_serie, cnt_num ) " +
                                              " VALUES ('" + EscapeSql(p_label) + "'," + p_serie.ToString() + "," + v_cnt_cont.ToString() + ") ";
                            try
                            {
                                int sqlResultInsert = cmd.ExecuteNonQuery();
                                if (sqlResultInsert > 0)
                                    v_terminou = true;
                                else
                                    v_terminou = false;
                            }
                            catch (DbException ex)
                            {
                                // The first failed INSERT is ignored so the next attempt can read
                                // a row another caller created; later failures are rethrown.
                                if (i > 1)
                                    throw ex;
                            }
                        }
                    }
                }
            }
            return v_cont;
        }
        /// <summary>
        /// A new IniParser is built on every call. A missing or empty value returns valDefault, and
        /// exceptions from the parser reach the caller unchanged.
        /// </summary>
        public string f_busca_ini(string secao, string parametro, string valDefault)
        {
            string retorno = "";
            try
            {
                IniParser parser = new IniParser(INIPATH);
                retorno = parser.GetSetting(secao, parametro);
                if (string.IsNullOrEmpty(retorno))
                {
                    retorno = valDefault;
                }

                return retorno;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// DataBase declares the same path in its own constant but reads the INI through this
        /// class, so this value is the one in effect.
        /// </summary>
        private const string INIPATH = "C:/Smart/Smart.ini";
    }
    #endregion
}
