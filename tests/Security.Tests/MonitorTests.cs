/*
 * Runs EmailServices, JobServices and Service against an SMTP server in the test process and
 * against the SECURITY and SECURITY_CAX ODBC databases, which the constructor empties before each
 * test. Queue inserts base64-encoded e-mails with status P and optional attachments, and Enter
 * writes settings naming the server's port and the databases. After a run, Statuses folds the
 * e-mail table (code and status) and the send log (log code, e-mail code, success flag) into one
 * string for comparison. SmtpServer keeps each DATA block together with the envelope commands sent
 * before it, so tests can look for recipients, headers and attachments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AplGen;
using MonitorEmailEml;
using MonitorEmailEml.Services;
using Xunit;

namespace Security.Tests
{
    // An SMTP server on 127.0.0.1 that offers STARTTLS and AUTH, keeps each message's envelope and
    // data, and refuses the login when Refuse is set.
    sealed class SmtpServer : IDisposable
    {
        /// <summary>
        /// Static, so one self-signed localhost certificate serves the STARTTLS handshake of every
        /// server instance.
        /// </summary>
        static readonly X509Certificate2 Certificate = TestCerts.Make("CN=localhost");
        /// <summary>
        /// Port 0 lets the system pick a free port. Port reads the chosen port after Start, and
        /// Enter writes it into SMTP_PORT.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Messages = new List<string>();
        public bool Refuse;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public SmtpServer()
        {
            // Accepting every server certificate lets the client go on with the self-signed one.
            // Dispose sets the callback back to null.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => true;
            listener.Start();
            // A background thread serves one connection at a time. Once Stop makes AcceptTcpClient
            // throw, the catch ends the loop, and being a background thread it does not keep the
            // process alive.
            new Thread(() => { try { while (true) using (var client = listener.AcceptTcpClient()) Serve(client.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
        }

        void Serve(Stream stream)
        {
            var reader = new StreamReader(stream);
            // SMTP lines end in CRLF. AutoFlush sends each reply at once, because the client waits
            // for a reply before its next command.
            var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
            var message = new StringBuilder();
            // Before TLS only STARTTLS is advertised, so the client must upgrade before AUTH is
            // offered.
            bool tls = false;
            writer.WriteLine("220 localhost");
            for (string line; (line = reader.ReadLine()) != null;)
            {
                string command = line.ToUpperInvariant();
                if (command.StartsWith("EHLO"))
                    writer.WriteLine(tls ? "250-localhost\r\n250 AUTH LOGIN PLAIN" : "250-localhost\r\n250 STARTTLS");
                else if (command == "STARTTLS")
                {
                    writer.WriteLine("220 ready");
                    // The 220 reply goes out in clear, and then the same socket is wrapped in TLS.
                    // The reader and writer are replaced so that every later line passes through
                    // the encrypted stream.
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsServer(Certificate);
                    reader = new StreamReader(ssl);
                    writer = new StreamWriter(ssl) { AutoFlush = true, NewLine = "\r\n" };
                    tls = true;
                }
                else if (command.StartsWith("AUTH"))
                {
                    // AUTH LOGIN prompts twice and AUTH PLAIN once. The answers are read and
                    // ignored, so only Refuse decides between 535 and 235.
                    for (int i = command == "AUTH LOGIN" ? 2 : command == "AUTH PLAIN" ? 1 : 0; i > 0; i--)
                    {
                        writer.WriteLine("334 ");
                        reader.ReadLine();
                    }
                    writer.WriteLine(Refuse ? "535 authentication refused" : "235 ok");
                }
                else if (command == "DATA")
                {
                    writer.WriteLine("354 go on");
                    // Every line up to the lone dot is appended after the envelope commands
                    // already collected in message.
                    for (string data; (data = reader.ReadLine()) != ".";)
                        message.AppendLine(data);
                    // The server thread adds to this list while the tests read it.
                    lock (Messages) Messages.Add(message.ToString());
                    message.Clear();
                    writer.WriteLine("250 queued");
                }
                else if (command == "QUIT")
                {
                    writer.WriteLine("221 bye");
                    return;
                }
                else
                {
                    // Any other command, such as MAIL FROM or RCPT TO, is accepted and kept in
                    // message. This is why envelope recipients show up in Messages.
                    message.AppendLine(line);
                    writer.WriteLine("250 ok");
                }
            }
        }

        /// <summary>
        /// Stopping the listener is what ends the accept thread.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
            ServicePointManager.ServerCertificateValidationCallback = null;
        }
    }

    public class MonitorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own server and freshly
        /// emptied tables.
        /// </summary>
        readonly SmtpServer smtp = new SmtpServer();
        readonly string[] folders;

        public MonitorTests()
        {
            // Clears e-mails, attachment links, images, the send log and the cnt rows of type ENV
            // in the main database, then the images in the CAX database.
            TestEnv.Sql("DELETE FROM eml; DELETE FROM eml_anx; DELETE FROM img; DELETE FROM eml_env; DELETE FROM cnt WHERE cnt_tipo = 'ENV'");
            TestEnv.Sql("DELETE FROM img", "SECURITY_CAX");
            // The subfolders next to the service assembly are recorded so a test can check that
            // sending leaves no new ones.
            folders = Directory.GetDirectories(ExeFolder);
        }

        public void Dispose()
        {
            smtp.Dispose();
            // EstaExecutando is static, and one test sets it. Clearing it here stops later runs
            // from being skipped as busy.
            Constantes.EstaExecutando = false;
        }

        static string ExeFolder { get { return Path.GetDirectoryName(typeof(EmailServices).Assembly.Location); } }

        static string B64(string text) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)); }

        string Enter(string smart = "", string sections = "")
        {
            // LogPass takes the database password in the form vl_cst_encryptor.of_set returns for
            // it.
            string password = new Criptografia_PB.vl_cst_encryptor().of_set("security", "MWA");
            // The order is TestEnv.Database, then the SMTP lines, the caller's extra settings, the
            // MONITOREMAIL section and any further sections. The return value is whatever
            // TestEnv.Enter returns.
            return TestEnv.Enter(TestEnv.Database + "SMTP_FROM=from@test.local\nSMTP_PORT=" + smtp.Port + "\nSMTP_PWD=pwd\nSMTP_USER=user\n" + smart
                + "[MONITOREMAIL]\nDbms=ODBC\nDsn=SECURITY\nUserId=security\nLogPass=" + password + "\n" + sections);
        }

        static void Queue(int eml, string to, string bcc, params object[] attachments)
        {
            // Recipient, subject, body and hidden copy are stored base64-encoded, and status P
            // marks the e-mail as pending.
            TestEnv.Sql(string.Format("INSERT INTO eml VALUES ({0}, '{1}', '{2}', '{3}', '{4}', 'P')", eml, B64(to), B64("Subject " + eml), B64("Body of " + eml), B64(bcc)));
            // attachments come in pairs of image code and content. For example, 11 and "first
            // file" add image row 11, named file11 with type txt, and link it to this e-mail.
            for (int i = 0; i < attachments.Length; i += 2)
            {
                TestEnv.Sql(string.Format("INSERT INTO img VALUES ({0}, 'file{0}', 'txt', '{1}'); INSERT INTO eml_anx VALUES ({2}, {0})", attachments[i], attachments[i + 1], eml));
            }
        }

        static string Statuses()
        {
            // For example, "1E,2E|11S,22S" means e-mails 1 and 2 are marked E, and log rows 1 and
            // 2, one for each of them, show success S. An empty log leaves nothing after the bar.
            return TestEnv.Sql("SELECT string_agg(concat(eml_cod, eml_status), ',' ORDER BY eml_cod) FROM eml") + "|"
                + TestEnv.Sql("SELECT string_agg(concat(e_env_cod, e_env_eml_cod, e_env_ind_sucesso), ',' ORDER BY e_env_cod) FROM eml_env");
        }

        [Fact]
        public void PendingEmailsAreSentWithAttachmentsMarkedAndLogged()
        {
            Enter("SMTP_HOST=127.0.0.1\n");
            // E-mail 1 has a hidden copy and two attachments, and e-mail 2 has neither.
            Queue(1, "one@test.local", "hidden@test.local", 11, "first file", 12, "second file");
            Queue(2, "two@test.local", "");
            TestEnv.Sql("INSERT INTO eml_anx VALUES (2, 99)"); // a link whose image row is missing: nothing to attach
            new EmailServices().VerificarPendenciasEnvio();

            // Both e-mails are marked E and logged as successes, even though image 99 is missing
            // for e-mail 2.
            Assert.Equal("1E,2E|11S,22S", Statuses());
            Assert.Equal(2, smtp.Messages.Count);
            string first = smtp.Messages.Single(m => m.Contains("Subject: Subject 1"));
            foreach (string part in new[] { "RCPT TO:<one@test.local>", "RCPT TO:<hidden@test.local>", "Body of 1", "file11.txt", "file12.txt", B64("first file"), B64("second file") })
                Assert.Contains(part, first);
            // The hidden copy may appear only as an envelope recipient, never in the headers or
            // body that start at Subject.
            Assert.DoesNotContain("hidden@", first.Substring(first.IndexOf("Subject")));
            Assert.Contains("RCPT TO:<two@test.local>", smtp.Messages.Single(m => m.Contains("Subject: Subject 2")));
            // Sending attachments must leave no new folders beside the executable.
            Assert.Equal(folders, Directory.GetDirectories(ExeFolder));
        }

        [Fact]
        public void AMissingSettingKeepsTheEmailPendingAndARefusalIsLoggedAsFailed()
        {
            // With an empty host the e-mail stays P and nothing is logged.
            Enter("SMTP_HOST=\n");
            Queue(1, "one@test.local", "");
            new EmailServices().VerificarPendenciasEnvio();
            Assert.Equal("1P|", Statuses());

            Enter("SMTP_HOST=127.0.0.1\n");
            // The attachments cannot be read: the e-mail is not sent without them.
            TestEnv.Sql("ALTER TABLE eml_anx RENAME TO eml_anx_off");
            try { new EmailServices().VerificarPendenciasEnvio(); }
            finally { TestEnv.Sql("ALTER TABLE eml_anx_off RENAME TO eml_anx"); }
            Assert.Equal("1P|", Statuses());
            // When the login is refused, the e-mail is marked E but logged with N and the server's
            // reply as its error text, and no message reaches DATA.
            smtp.Refuse = true;
            new EmailServices().VerificarPendenciasEnvio();
            Assert.Equal("1E|11N", Statuses());
            Assert.Contains("refused", (string)TestEnv.Sql("SELECT e_env_erro FROM eml_env"));
            Assert.Empty(smtp.Messages);
        }

        [Fact]
        public void ImagesComeFromAndArePurgedOnTheCaxDatabase()
        {
            string password = new Criptografia_PB.vl_cst_encryptor().of_set("security", "MWA");
            // BD_IMG_CAX=7 points at the CAX7 section, a second database that attachment images
            // are read from.
            Enter("SMTP_HOST=127.0.0.1\nBD_IMG_CAX=7\n", "[CAX7]\nDbms=ODBC\nDsn=SECURITY_CAX\nUserId=security\nLogPass=" + password + "\n");
            Queue(1, "one@test.local", "", 11, "main copy");
            // The image cannot be read from the CAX database: the e-mail waits, not sent with the main copy.
            TestEnv.Sql("ALTER TABLE img RENAME TO img_off", "SECURITY_CAX");
            try { new EmailServices().VerificarPendenciasEnvio(); }
            finally { TestEnv.Sql("ALTER TABLE img_off RENAME TO img", "SECURITY_CAX"); }
            Assert.Equal("1P|", Statuses());
            // The CAX copy differs from the main copy, and the sent message must carry the CAX
            // copy.
            TestEnv.Sql("INSERT INTO img VALUES (11, 'file11', 'txt', 'cax copy')", "SECURITY_CAX");
            new EmailServices().VerificarPendenciasEnvio();
            Assert.Contains(B64("cax copy"), smtp.Messages.Single());

            // Making the log 25 hours old lets the next run purge the image from both databases.
            TestEnv.Sql("UPDATE eml_env SET e_env_dthr = now() - interval '25 hours'");
            new EmailServices().VerificarPendenciasEnvio();
            Assert.Equal(0L, TestEnv.Sql("SELECT count(*) FROM img", "SECURITY_CAX"));
            Assert.Equal(0L, TestEnv.Sql("SELECT count(*) FROM img"));
        }

        [Fact]
        public void SuccessfulSendsOlderThanDiferencaTempoArePurged()
        {
            Enter("SMTP_HOST=127.0.0.1\n");
            Queue(1, "one@test.local", "", 11, "old");
            Queue(2, "two@test.local", "", 12, "new");
            Queue(3, "three@test.local", "", 13, "failed");
            // Three e-mails already sent: a success 25 h ago, a success 23 h ago and a failure 25
            // h ago. Only e-mail 1 is both successful and older than the limit, so its e-mail, log
            // row, link and image go, while the failure is kept whatever its age.
            TestEnv.Sql("UPDATE eml SET eml_status = 'E'; INSERT INTO eml_env VALUES (1, 1, now() - interval '25 hours', 'S', ''), "
                + "(2, 2, now() - interval '23 hours', 'S', ''), (3, 3, now() - interval '25 hours', 'N', 'error')");
            new EmailServices().VerificarPendenciasEnvio();
            Assert.Equal("2E,3E|22S,33N", Statuses());
            Assert.Equal("12,13", TestEnv.Sql("SELECT string_agg(e_anx_img_cod::text, ',' ORDER BY 1) FROM eml_anx"));
            Assert.Equal("12,13", TestEnv.Sql("SELECT string_agg(img_cod::text, ',' ORDER BY 1) FROM img"));
        }

        [Fact]
        public async Task TheServiceSendsOnEachRunAndSkipsARunWhileOneIsBusy()
        {
            string folder = Enter("SMTP_HOST=127.0.0.1\n");
            Queue(1, "one@test.local", "");
            // IniciarDebug has finished sending by the time it returns, as the next check shows.
            new Service().IniciarDebug();
            Assert.Equal("1E|11S", Statuses());

            Queue(2, "two@test.local", "");
            // While EstaExecutando is set, Execute returns without sending, so e-mail 2 stays P.
            Constantes.EstaExecutando = true;
            await new JobServices().Execute(null);
            Assert.Equal("1E,2P|11S", Statuses());
            Constantes.EstaExecutando = false;

            var service = new Service();
            // Iniciar starts scheduled runs in the background. The loop below waits up to 100 ×
            // 100 ms = 10 s for the send to be logged.
            service.Iniciar();
            // The run has ended once the send is logged, a moment after the SMTP server has the message.
            for (int i = 0; i < 100 && Statuses() != "1E,2E|11S,22S"; i++)
                Thread.Sleep(100);
            service.Stop();
            Assert.Equal("1E,2E|11S,22S", Statuses());
            Queue(3, "three@test.local", "");
            // After Stop, no run may send e-mail 3 within the next 1.5 s.
            Thread.Sleep(1500);
            Assert.Equal("1E,2E,3P|11S,22S", Statuses());
        }
    }
}
