/*
 * Tests SFTP uploads and downloads against a local sshd, with the server, login, folders, file
 * kind and passphrase given through TestEnv.Enter's config text. Upload puts files into the remote
 * folder. DownloadFile moves matching files into a local folder, logs an evt row per file under
 * the given session and login, and returns "" or a message. Each instance has its own remote
 * folder and session id, so files and event counts don't mix between tests.
 */
using System;
using System.IO;
using System.Linq;
using SyreVia;
using Xunit;

namespace Security.Tests
{
    // Debian's sshd on 127.0.0.1:22 with the user "syrevia", password "syrevia" (.ci/run makes them). The remote
    // folder is a new one under /tmp, made by the upload as that user and removed here by root.
    public class SftpTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh remote path under
        /// the temp folder.
        /// </summary>
        readonly string remote = Path.Combine(Path.GetTempPath(), "sftp-" + Guid.NewGuid().ToString("N"));
        readonly string session = Guid.NewGuid().ToString("N");

        string Enter(string kind)
        {
            // Upload and download both use the same remote folder. FTP_PGPXML chooses which files
            // are fetched, "xml" or "PGP".
            return TestEnv.Enter(TestEnv.Database + "[EXPORTA]\nFTP_QSTSVR=127.0.0.1\nFTP_QSTLGN=syrevia\nFTP_QSTPSW=syrevia\nFTP_QSTPR=" + remote
                + "\nFTP_QSTPE=" + remote + "\nFTP_PGPXML=" + kind + "\nGPG_QSTPSW=segredo\n");
        }

        void Upload(string dir, string name, string text)
        {
            File.WriteAllText(Path.Combine(dir, name), text);
            // UploadFile returns "" on success.
            Assert.Equal("", new SFTP().UploadFile(Path.Combine(dir, name)));
        }

        long Events() => Convert.ToInt64(TestEnv.Sql("select count(*) from evt where evt_usr_login = 'operador' and evt_gr_ses_id = '" + session + "'"));

        /// <summary>
        /// Ordinal ordering keeps the comparison stable, so "a.xml" comes before "b.XML".
        /// </summary>
        static string[] Names(string dir) => Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        [Fact]
        public void DownloadFileMovesTheXmlFiles()
        {
            string dir = Enter("xml");
            string local = Directory.CreateDirectory(Path.Combine(dir, "in")).FullName;
            try
            {
                Upload(dir, "a.xml", "<a/>");
                Upload(dir, "b.XML", "<b/>");
                Upload(dir, "c.txt", "c");
                Assert.Equal("<b/>", File.ReadAllText(Path.Combine(remote, "b.XML")));
                var sftp = new SFTP();
                // The older local file is longer, so reading "<a/>" afterwards shows it was
                // replaced whole.
                File.WriteAllText(Path.Combine(local, "a.xml"), "<an older and longer file/>");
                Assert.Equal("", sftp.DownloadFile(local, session, "operador"));
                // The .XML extension matched regardless of case, and c.txt was neither fetched nor
                // removed.
                Assert.Equal(new[] { "a.xml", "b.XML" }, Names(local));
                Assert.Equal("<a/>", File.ReadAllText(Path.Combine(local, "a.xml")));
                Assert.Equal(new[] { "c.txt" }, Names(remote));
                // One event is logged for each file moved.
                Assert.Equal(2, Events());
                Assert.Equal(" Não há resultados para serem importados do servidor da Quest (" + remote + ")", sftp.DownloadFile(local, session, "operador"));
                Assert.Equal(" O diretorio não existe (" + dir + "/x)  falha no SyreVia ", sftp.DownloadFile(dir + "/x", session, "operador"));
                // The server's key was kept at the first connection: another one is refused.
                File.WriteAllText(Path.Combine(dir, "C:/Smart/known_hosts"), "127.0.0.1 ssh-rsa AAAAB3NzaC1yc2EAAAADAQABAAAAgQ\n");
                Assert.StartsWith("Um erro ocorreu no SyreVia - SFTP/downloadFile - Renci.SshNet.Common.SshConnectionException", sftp.DownloadFile(local, session, "operador"));
            }
            finally
            {
                TestEnv.Sql("delete from evt where evt_gr_ses_id = '" + session + "'");
                if (Directory.Exists(remote)) Directory.Delete(remote, true);
            }
        }

        [Fact]
        public void DownloadFileWritesTheBatchThatDecryptsPgp()
        {
            string dir = Enter("PGP");
            // The "%1" in the folder name shows up as "%%1" in the batch, which is how cmd escapes
            // a literal percent sign.
            string local = Directory.CreateDirectory(Path.Combine(dir, "in%1")).FullName;
            try
            {
                Upload(dir, "r.pgp", "cifrado");
                // The batch is for Windows' cmd: mono cannot start it, so the remote file stays.
                Assert.StartsWith("Um erro ocorreu no SyreVia - SFTP/downloadFile - System.ComponentModel.Win32Exception", new SFTP().DownloadFile(local, session, "operador"));
                Assert.Equal("cifrado", File.ReadAllText(Path.Combine(local, "r.pgp")));
                Assert.Equal(new[] { "cd \"" + dir + "/in%%1\"", "gpg --batch --passphrase \"segredo\" --decrypt-files \"" + dir + "/in%%1/r.pgp\"" },
                    File.ReadAllLines(Path.Combine(dir, "C:\\Smart\\temp\\pgp_decrypt_quest.bat")));
                // One event is logged for the downloaded file even though the batch failed to run.
                Assert.Equal(1, Events());
                Assert.Equal(new[] { "r.pgp" }, Names(remote));
            }
            finally
            {
                TestEnv.Sql("delete from evt where evt_gr_ses_id = '" + session + "'");
                if (Directory.Exists(remote)) Directory.Delete(remote, true);
            }
        }
    }
}
