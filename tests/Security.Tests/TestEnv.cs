using System;
using System.Data.Odbc;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    // The code reads "C:/Smart/Smart.ini" relative to the working directory: each test enters a folder of its own.
    // The file is written in Latin-1, so that each character of an encrypted password is one ANSI byte.
    static class TestEnv
    {
        public const string Database = "[SMART]\nDBMS=SAP\nServerName=localhost\nDatabase=security\nUserId=security\nLogPass=security\n";

        public static string Enter(string ini = Database)
        {
            string dir = Path.Combine(Path.GetTempPath(), "security-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "C:/Smart"));
            File.WriteAllText(Path.Combine(dir, "C:/Smart/Smart.ini"), ini, System.Text.Encoding.GetEncoding(28591));
            Directory.SetCurrentDirectory(dir);
            return dir;
        }

        public static object Sql(string sql, string dsn = "SECURITY")
        {
            using (var conn = new OdbcConnection("Dsn=" + dsn + ";uid=security;pwd=security"))
            using (var cmd = new OdbcCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
