using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AplGen;
using SyreVia;
using Xunit;

namespace Security.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// For the overloads that take their connection as a ParamConex rather than from the ini
        /// file.
        /// </summary>
        static readonly ParamConex Odbc = new ParamConex { Dbms = "ODBC", Dsn = "SECURITY", UserId = "security", LogPass = "security" };

        [Fact]
        public void IniValuesComeFromTheFileThenTheTableThenTheDefault()
        {
            // Section and key match whatever their case, the value is trimmed, and the ';' line is
            // skipped.
            TestEnv.Enter(TestEnv.Database + "; comment\n[Web]\nurl = http://x \nempty=\n");
            TestEnv.Sql("DELETE FROM ini WHERE ini_ing_cod = 'WEB'; INSERT INTO ini VALUES ('WEB', 'URL', 'table'), ('WEB', 'EMPTY', 'from table'), ('WEB', 'OTHER', 'other')");
            var ini = new Ini();
            Assert.Equal("http://x", ini.f_busca_ini("WEB", "URL", "d"));
            // An empty value in the file gives the default; f_busca_ini does not go on to the
            // table.
            Assert.Equal("d", ini.f_busca_ini("WEB", "EMPTY", "d"));
            Assert.Equal("d", ini.f_busca_ini("NONE", "URL", "d"));
            foreach (Func<string, string, string> dupla in new Func<string, string, string>[] {
                (key, def) => ini.f_busca_dupla_ini("WEB", key, def),
                (key, def) => ini.f_busca_dupla_ini("WEB", key, def, Odbc),
                (key, def) => ini.f_busca_dupla_ini("WEB", key, "WEB", key, def) })
            {
                Assert.Equal("http://x", dupla("URL", "d"));
                // Here an empty value in the file falls through to the table, unlike f_busca_ini.
                Assert.Equal("from table", dupla("EMPTY", "d"));
                Assert.Equal("other", dupla("OTHER", "d"));
                Assert.Equal("d", dupla("MISSING", "d"));
            }
        }

        [Fact]
        public void DataBaseLogsInWithTheEncryptedPasswordWhenLogPassIsEmpty()
        {
            // elogpass holds the password encrypted with the key "MWA"; it is used because LogPass
            // is empty.
            string elogpass = new Criptografia_PB.vl_cst_encryptor().of_set("security", "MWA");
            TestEnv.Enter(TestEnv.Database.Replace("LogPass=security", "LogPass=\nelogpass=" + elogpass));
            using (var db = new DataBase())
            using (var cmd = db.Conex.CreateCommand())
            {
                cmd.CommandText = "SELECT current_user";
                Assert.Equal("security", cmd.ExecuteScalar());
                Assert.Equal(DataBase.DataBaseType.SAP, db.BaseType);
            }
            TestEnv.Enter(TestEnv.Database.Replace("LogPass=security", "LogPass=wrong"));
            // A wrong password fails on construction, not on first use.
            Assert.ThrowsAny<Exception>(() => new DataBase());
        }

        [Fact]
        public void CountersStartAtOneAndGrowForBothOverloads()
        {
            TestEnv.Enter();
            TestEnv.Sql("DELETE FROM cnt WHERE cnt_tipo IN ('TST', 'TS2')");
            var ini = new Ini();
            // The type is trimmed and upper-cased, so " tst " and "TST" share one counter; 7 and 8
            // keep separate counters.
            Assert.Equal(1, ini.f_contador(" tst ", 7));
            Assert.Equal(2, ini.f_contador("TST", 7));
            Assert.Equal(1, ini.f_contador("TST", 8));
            Assert.Equal(1, ini.f_contador("ts2", 7, Odbc));
            Assert.Equal(2, ini.f_contador("TS2", 7, Odbc));
            // Types of more than three characters are refused with this message.
            Assert.Equal("A coluna CNT_TIPO só suporta 3 caracteres!", Assert.Throws<Exception>(() => ini.f_contador("LONG", 1)).Message);
            Assert.Throws<Exception>(() => ini.f_contador("LONG", 1, Odbc));
            // Callers that ask for the same new counter at once each get a number of their own: a lock on the table
            // holds their inserts until all four have found no row.
            TestEnv.Sql("DELETE FROM cnt WHERE cnt_tipo = 'TS3'");
            using (var conn = new OdbcConnection("Dsn=SECURITY;uid=security;pwd=security"))
            {
                conn.Open();
                var lockTable = conn.BeginTransaction();
                // SHARE mode lets the counters' reads through but holds their inserts, which need
                // ROW EXCLUSIVE.
                new OdbcCommand("LOCK TABLE cnt IN SHARE MODE", conn, lockTable).ExecuteNonQuery();
                // LongRunning gives each call a thread of its own, so all four can block at once
                // without waiting on the pool.
                var calls = Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() => new Ini().f_contador("TS3", 1), TaskCreationOptions.LongRunning)).ToArray();
                // Waits at most 100 × 100 ms = 10 s for four sessions to be waiting on a lock.
                for (int i = 0; i < 100 && Convert.ToInt64(TestEnv.Sql("SELECT count(*) FROM pg_stat_activity WHERE wait_event_type = 'Lock'")) < 4; i++) Thread.Sleep(100);
                // Rolling back releases the lock, and the four held inserts go ahead.
                lockTable.Rollback();
                Assert.Equal(new long[] { 1, 2, 3, 4 }, calls.Select(c => c.Result).OrderBy(n => n));
            }
        }

        [Fact]
        public void QueryHelpersFollowTheDatabaseType()
        {
            const string query = "SELECT a FROM t WHERE a = @a AND b = @b, c = @c";
            // For SAP each @name becomes a positional "?", in order; SqlServer keeps the names.
            Assert.Equal("SELECT a FROM t WHERE a = ? AND b = ?, c = ?", DataBase.TratarQuery(DataBase.DataBaseType.SAP, query));
            Assert.Equal(query, DataBase.TratarQuery(DataBase.DataBaseType.SqlServer, query));
            Assert.Equal("insert into t (a, b) values (?, ?)", DataBase.TratarQuery(DataBase.DataBaseType.SAP, "insert into t (a, b) values (@a, @b)"));
            Assert.Equal("select * from t where id = ? and idx = ?", DataBase.TratarQuery(DataBase.DataBaseType.SAP, "select * from t where id = @id and idx = @idx"));
            var date = new DateTime(2026, 1, 2, 3, 4, 5);
            Assert.Equal("2026-01-02 03:04:05", DataBase.TratarData(date, DataBase.DataBaseType.SqlServer));
            Assert.Equal("TO_DATE('2026-01-02 03:04:05', 'yyyy-mm-dd hh24:mi:ss')", DataBase.TratarData(date, DataBase.DataBaseType.Oracle));
            Assert.Equal("2026-01-02 03:04:05", DataBase.TratarData(date, DataBase.DataBaseType.SAP));

            TestEnv.Enter();
            using (var db = new DataBase(Odbc))
            using (var cmd = db.Conex.CreateCommand())
            {
                // For this base type a DateTime parameter is sent as text in this form; other
                // types keep their value.
                Assert.Equal("2026-01-02 03:04:05", db.CriarParametro(cmd, DbType.DateTime, "d", date).Value);
                Assert.Equal(5, db.CriarParametro(cmd, DbType.Int32, "i", 5).Value);
                db.BaseType = DataBase.DataBaseType.Oracle;
                Assert.Equal(date, db.CriarParametro(cmd, DbType.DateTime, "d", date).Value);
                db.BaseType = DataBase.DataBaseType.SAP;
                // The parameter arrives as text, so the CAST makes the interval addition work on a
                // timestamp.
                cmd.CommandText = DataBase.TratarQuery(db.BaseType, "SELECT CAST(@d AS timestamp) + interval '1 day'");
                cmd.Parameters.Add(db.CriarParametro(cmd, DbType.DateTime, "@d", date));
                Assert.Equal(date.AddDays(1), cmd.ExecuteScalar());
            }
        }
    }
}
