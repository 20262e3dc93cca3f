/*
 * Tests Rest's HTTP calls against Http, a local listener that records what each request carried
 * and echoes its body back. Each test makes a call, then checks the returned string or array
 * against what the server saw. Failure paths use a non-2xx Status or Nobody, a port with no
 * listener. Other tests cover a client certificate over a raw SslStream server, multipart uploads,
 * JSON loaded into getters, and PostXml's database marks and log file. Http's fields are written
 * on the serving thread and read by the test only after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SyreVia;
using Xunit;

namespace Security.Tests
{
    // An HTTP listener on 127.0.0.1: keeps the last request and answers "answer:" + its body with Status.
    sealed class Http : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The port comes from FreePort, which has already released it, so it is only likely to
        /// still be free. HttpListener prefixes must end with "/".
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";
        /// <summary>
        /// Each request overwrites these fields, so a test reads them right after the call it
        /// checks and before making another.
        /// </summary>
        public string Method, Body;
        public NameValueCollection Headers;
        /// <summary>
        /// Status is read for every request, so a test can change it between calls. Hits counts
        /// every request served, which is how PostXml's retries are counted.
        /// </summary>
        public int Status = 200, Hits;
        /// <summary>
        /// When set, the answer is gzip-compressed and labelled with Content-Encoding, so the
        /// client must decompress it.
        /// </summary>
        public bool Gzip;

        public Http()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // Requests are served one at a time on a pool thread. After Dispose closes the
            // listener, GetContext throws and the empty catch ends the loop.
            Task.Run(() => { try { while (true) Serve(listener.GetContext()); } catch (Exception) { } });
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. Stopping the listener frees it again for the
            // caller.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        void Serve(HttpListenerContext context)
        {
            Method = context.Request.HttpMethod;
            Headers = context.Request.Headers;
            // An empty request body reads as "", so the answer is just "answer:".
            Body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Hits++;
            byte[] answer = Encoding.UTF8.GetBytes("answer:" + Body);
            if (Gzip)
            {
                var zipped = new MemoryStream();
                // The GZipStream must be disposed before ToArray so that its last block and footer
                // are in zipped.
                using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
                    gzip.Write(answer, 0, answer.Length);
                answer = zipped.ToArray();
                context.Response.AddHeader("Content-Encoding", "gzip");
            }
            // The status must be set before the first write, because the headers go out with it.
            context.Response.StatusCode = Status;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            // Closing ends the response, so the client's read completes.
            context.Response.Close();
        }

        public void Dispose() { listener.Close(); }
    }

    public class RestTests
    {
        /// <summary>
        /// Nobody points at a port FreePort found free and that nothing here opens, so requests to
        /// it fail to connect.
        /// </summary>
        static readonly string Nobody = "http://127.0.0.1:" + Http.FreePort() + "/";

        [Fact]
        public void ConsumeSendsTheRequestAndReturnsTheAnswer()
        {
            var rest = new Rest();
            using (var http = new Http())
            {
                // The form body is sent as given and echoed back whole.
                Assert.Equal("answer:a=1", rest.Consume(http.Url, "a=1", "POST", "application/x-www-form-urlencoded"));
                Assert.Equal(new[] { "POST", "application/x-www-form-urlencoded" }, new[] { http.Method, http.Headers["Content-Type"] });
                Assert.Equal("answer:{}", rest.Consume(http.Url, "{}", "DELETE", "application/json"));
                Assert.Equal("DELETE", http.Method);
                // Headers are given as "Name: value" pairs separated by commas, and each arrives
                // as a header of its own.
                Assert.Equal("answer:{\"a\":1}", rest.ConsumeWithHeader(http.Url, "{\"a\":1}", "PUT", "application/json", "X-Um: 1,X-Dois: 2"));
                Assert.Equal(new[] { "PUT", "1", "2" }, new[] { http.Method, http.Headers["X-Um"], http.Headers["X-Dois"] });
                // The new status applies from the next request on.
                http.Status = 400;
                Assert.Equal("answer:", rest.ConsumeWithHeader(http.Url, "", "GET", "text/plain", "X-Um: 1")); // the error's body
            }
            // A failed connection gives a result that starts with "-1" instead of an answer.
            Assert.StartsWith("-1", rest.ConsumeWithHeader(Nobody, "", "GET", "text/plain", "X-Um: 1"));
            // After these calls, the ServicePointManager protocols still exclude Ssl3.
            Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
        }

        [Fact]
        public void RequisicaoSendsHeadersAndReadsGzip()
        {
            var rest = new Rest();
            using (var http = new Http { Gzip = true, Status = 201 })
            {
                // requisicao returns three strings: "ok" or "error", the body, and the status code
                // as text. Header names and values come as parallel arrays. Here a gzipped 201
                // still counts as "ok", and the body comes back decompressed.
                Assert.Equal(new[] { "ok", "answer:{\"a\":1}", "201" }, rest.requisicao(http.Url, "POST", "application/json", "application/json", "{\"a\":1}", new[] { "X-Um" }, new[] { "1" }));
                // The custom header arrived, and the request asked for gzip and JSON.
                Assert.Equal(new[] { "1", "gzip", "application/json" }, new[] { http.Headers["X-Um"], http.Headers["Accept-Encoding"], http.Headers["Accept"] });
                http.Gzip = false;
                http.Status = 404;
                // With null header arrays no extra headers are sent. A 404 gives "error" with a
                // message that ends in the server's echoed body.
                Assert.Equal(new[] { "error", "Não foi possível enviar o arquivo.\n Erro retornado: answer:", "404" }, rest.requisicao(http.Url, "GET", "", "text/plain", "", null, null));
            }
            string[] refused = rest.requisicao(Nobody, "GET", "", "text/plain", "", null, null);
            // On a refused connection the message is not compared, only the "error" marker and
            // "500".
            Assert.Equal(new[] { "error", "500" }, new[] { refused[0], refused[2] });
            Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
        }

        [Fact]
        public void RequisicaoCertificadoSendsTheClientCertificate()
        {
            string dir = TestEnv.Enter("");
            // Certificate writes files named after its second argument into dir, such as
            // 127.0.0.1.pem and cliente.pfx. The returned server certificate is used below to
            // authenticate as server.
            X509Certificate2 server = Openssl.Certificate(dir, "127.0.0.1");
            Openssl.Certificate(dir, "cliente");
            // mono's TLS (btls) trusts the certificates in ~/.config/.mono/new-certs/Trust, named by their subject hash, and
            // matches the host against the common name.
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono/new-certs/Trust");
            Directory.CreateDirectory(trust);
            // The output of openssl x509 -hash becomes the file name, followed by ".0". The copy
            // is deleted in finally so that the trust does not outlast the test.
            string trusted = Path.Combine(trust, Openssl.Run("x509 -hash -noout -in " + dir + "/127.0.0.1.pem") + ".0");
            File.Copy(dir + "/127.0.0.1.pem", trusted, true);
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            string client = null, head = "";
            Task.Run(() =>
            {
                // The callback accepts any client certificate. The test only checks that one was
                // sent, through its subject below.
                using (var ssl = new SslStream(tcp.AcceptTcpClient().GetStream(), false, (s, c, chain, errors) => true))
                {
                    // Passing true requests a client certificate. Only TLS 1.2 is offered, and
                    // revocation is not checked.
                    ssl.AuthenticateAsServer(server, true, SslProtocols.Tls12, false);
                    client = ssl.RemoteCertificate.Subject;
                    var reader = new StreamReader(ssl);
                    // Reads the header lines up to the blank line that ends the HTTP head. A GET
                    // sends nothing after it.
                    for (string line; (line = reader.ReadLine()) != ""; ) head += line + "\n";
                    // Content-Length and Connection: close let the client read exactly "ok" and
                    // then finish.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    ssl.Write(answer, 0, answer.Length);
                }
            });
            try
            {
                var rest = new Rest();
                string url = "https://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
                // The pfx path and its password are the last two arguments. The body "ok" is
                // returned twice, once as the status word and once as the content.
                Assert.Equal(new[] { "ok", "ok", "200" }, rest.requisicaoCertificado(url, "GET", "", "text/plain", "", new[] { "X-Um" }, new[] { "1" }, dir + "/cliente.pfx", "senha"));
                Assert.Equal("CN=cliente", client);
                Assert.Contains("X-Um: 1\n", head);
                // With another password the call gives "error" and "422". The message is not
                // compared.
                string[] wrong = rest.requisicaoCertificado(url, "GET", "", "text/plain", "", null, null, dir + "/cliente.pfx", "errada");
                Assert.Equal(new[] { "error", "422" }, new[] { wrong[0], wrong[2] });
            }
            finally
            {
                // This cleanup runs even when an assert fails, so neither the trust entry nor the
                // port is left behind.
                File.Delete(trusted);
                tcp.Stop();
            }
        }

        [Fact]
        public void SendGuiaMaidaPostsTheJsonAndFilesAsMultipart()
        {
            string file = Path.Combine(TestEnv.Enter(""), "laudo.pdf");
            File.WriteAllText(file, "%PDF laudo");
            var rest = new Rest();
            // Both methods take a URL, a token, the JSON and a file list. They differ in the form
            // field name of the JSON part, which is the dictionary key.
            var calls = new Dictionary<string, Func<string, string, string, string, string>> { ["guia"] = rest.SendGuiaMaida, ["consultaCadastroDto"] = rest.SendGuiaConsultaMaida };
            using (var http = new Http())
                foreach (var call in calls)
                {
                    // The file list is separated by "|", and here it ends with one.
                    string answer = call.Value(http.Url, "tok", "{\"n\":1}", file + "|");
                    // The answer is the server's echo of the exact multipart body it received.
                    Assert.Equal("answer:" + http.Body, answer);
                    Assert.Equal(new[] { "Bearer tok", "application/json" }, new[] { http.Headers["Authorization"], http.Headers["Accept"] });
                    Assert.StartsWith("multipart/form-data", http.Headers["Content-Type"]);
                    // The JSON part has no Content-Type line, so its name is followed directly by
                    // the blank line and the JSON.
                    Assert.Contains("Content-Disposition: form-data; name=" + call.Key + "\r\n\r\n{\"n\":1}\r\n", http.Body);
                    Assert.Contains("Content-Disposition: form-data; name=files; filename=\"" + file + "\"", http.Body);
                    Assert.Contains("\r\n\r\n%PDF laudo\r\n", http.Body);
                    Assert.Contains(file + ".nao", call.Value(http.Url, "tok", "{}", file + ".nao")); // the exception's message
                }
        }

        [Fact]
        public void CarregarTokenAndSyncReadTheJson()
        {
            var rest = new Rest();
            // The JSON uses single quotes, and the getters return numbers as ints.
            rest.carregarToken("{'access_token':'abc','expires_in':300,'refresh_expires_in':1800,'token_type':'Bearer','scope':'email'}");
            Assert.Equal(new object[] { "abc", 300, 1800, "Bearer", "email" }, new object[] { rest.access_token(), rest.expires_in(), rest.refresh_expires_in(), rest.token_type(), rest.scope() });
            rest.carregarSync("{'expiresIn':'2026-12-31','nextCommunicationDays':7,'status':'ACTIVE','overflowLock':true,'total':2,'products':["
                + "{'productId':'p1','versionId':'v1','velvibexProductCode':'SMART','total':5,'licenseType':'FULL','modules':[{'moduleId':'m1','version':'1.2'}],"
                + "'laboratoryEquipments':['eq1','eq2'],'messages':[{'language':'pt','message':'Olá'}]},{'productId':'p2'}]}");
            // ObterTotalProdutos counts the products array, which gives 2 here. It matches the
            // "total" field only because both are 2.
            Assert.Equal(new object[] { "2026-12-31", "ACTIVE", 7, 2, true, 2 }, new object[] { rest.sync_expiresIn(), rest.sync_status(), rest.sync_nextCommunicationDays(), rest.sync_total(), rest.sync_overflowLock(), rest.ObterTotalProdutos() });
            Assert.Equal(new object[] { "p1", "v1", "SMART", 5, "FULL" }, new object[] { rest.produto_productId(0), rest.produto_versionId(0), rest.produto_velvibexProductCode(0), rest.produto_total(0), rest.produto_licenseType(0) });
            Assert.Equal(new object[] { 1, "m1", "1.2" }, new object[] { rest.ObterTotalModulosProduto(0), rest.modulo_moduleId(0, 0), rest.modulo_version(0, 0) });
            // Index 1 of product 0's laboratoryEquipments is the second entry, "eq2".
            Assert.Equal(new object[] { 2, "eq2" }, new object[] { rest.ObterTotalInterfaceProProduto(0), rest.ObterInterfacePorProduto(0, 1) });
            Assert.Equal(new[] { "eq1", "eq2" }, rest.ObterInterfacesProProduto(0));
            Assert.Equal(new object[] { 1, "pt", "Olá" }, new object[] { rest.ObterTotalMessagesProduto(0), rest.message_language(0, 0), rest.message_message(0, 0) });
            // Product p2 has no modules, equipments or messages, and each count comes out as 0.
            Assert.Equal(new object[] { 0, 0, 0 }, new object[] { rest.ObterTotalModulosProduto(1), rest.ObterTotalInterfaceProProduto(1), rest.ObterTotalMessagesProduto(1) });
        }

        [Fact]
        public void PostXmlMarksTheOrderAndKeepsTheAnswer()
        {
            string dir = TestEnv.Enter(TestEnv.Database);
            // The log name joins serie 9801 with 7 to give logcv-98017. Off Windows the
            // backslashes are not separators, so the whole "C:\Smart\..." string is one file name
            // under dir.
            string log = Path.Combine(dir, "C:\\Smart\\logcv-98017.txt");
            // The filter keeps the query to the three rows this test inserts.
            Func<string, object> column = sql => TestEnv.Sql(sql + " where osm_serie = 9801 and smm_osm_serie = 9801 and nwa_id = 9801");
            TestEnv.Sql("insert into osm values (9801, 7, null); insert into smm values (9801, 7, 1, null); insert into nwa values (9801, null)");
            try
            {
                var rest = new Rest();
                object lost = null;
                // This catches any exception that escapes on a background thread during the first
                // post.
                UnhandledExceptionEventHandler seen = (s, e) => lost = e.ExceptionObject;
                AppDomain.CurrentDomain.UnhandledException += seen;
                using (var http = new Http())
                {
                    // The third argument is the smmNum that the video comment below refers to.
                    // With 0 the post is made inline, and a 2xx gives true.
                    Assert.True(rest.PostXml(9801, 7, 0, 1, 9801, http.Url, "<guia/>"));
                    AppDomain.CurrentDomain.UnhandledException -= seen;
                    Assert.Null(lost); // no C:\smart yet: the purge of old logs, on its own thread, does not fail the host
                    Assert.Equal(new[] { "POST", "application/xml", "<guia/>" }, new[] { http.Method, http.Headers["Content-Type"], http.Body });
                    // The log holds only the latest result's letter, each on its own line.
                    Assert.Equal("S\n", File.ReadAllText(log));
                    // osm gets S, and nwa_xml keeps the status name followed by the answer body.
                    Assert.Equal("S|OK answer:<guia/>", column("select osm_click_ind_integracao || '|' || nwa_xml from osm, smm, nwa"));
                    Directory.CreateDirectory(Path.Combine(dir, "C:\\smart")); // C:\Smart on Windows, purged of old logcv files
                    http.Status = 500;
                    // A 500 is retried. The single earlier hit plus three tries makes Hits equal
                    // 4.
                    Assert.False(rest.PostXml(9801, 7, 0, 1, 9801, http.Url, "<guia/>"));
                    Assert.Equal(4, http.Hits); // three tries
                    Assert.Equal("F\n", File.ReadAllText(log));
                    // The status name is HttpStatusCode's, "InternalServerError" for 500.
                    Assert.Equal("F|InternalServerError answer:<guia/>", column("select osm_click_ind_integracao || '|' || nwa_xml from osm, smm, nwa"));
                    // A video (smmNum > 0) is sent in the background: smm gets its mark, osm an F while the log holds one.
                    http.Status = 200;
                    // Clearing nwa_xml lets the loop below detect when the background post has
                    // written its answer.
                    TestEnv.Sql("update nwa set nwa_xml = null where nwa_id = 9801");
                    Assert.True(rest.PostXml(9801, 7, 1, 1, 9801, http.Url, "<video/>"));
                    // Polls up to 100 times at 100 ms, about ten seconds, for the background post
                    // to finish.
                    for (int i = 0; i < 100 && column("select nwa_xml from osm, smm, nwa") is DBNull; i++) Thread.Sleep(100);
                    Assert.Equal("S|F|OK answer:<video/>", column("select smm_ind_click || '|' || osm_click_ind_integracao || '|' || nwa_xml from osm, smm, nwa"));
                    Assert.Equal("F\nS\n", File.ReadAllText(log));
                    // Two videos in a row: each background post marks its own video.
                    TestEnv.Sql("update smm set smm_ind_click = null; insert into smm values (9801, 7, 2, null)");
                    // Both videos go to the same order, with smmNum 1 and 2 and a fourth argument
                    // of 2.
                    Assert.True(rest.PostXml(9801, 7, 1, 2, 9801, http.Url, "<video1/>"));
                    Assert.True(rest.PostXml(9801, 7, 2, 2, 9801, http.Url, "<video2/>"));
                    Func<object> marks = () => TestEnv.Sql("select string_agg(smm_ind_click, ',' order by smm_num) from smm where smm_osm_serie = 9801");
                    // Polls until both rows carry S, in whatever order the two background posts
                    // finish.
                    for (int i = 0; i < 100 && !"S,S".Equals(marks()); i++) Thread.Sleep(100);
                    Assert.Equal("S,S", marks());
                }
            }
            finally
            {
                // The cleanup removes the rows even when an assert fails, so reruns can insert
                // them again.
                TestEnv.Sql("delete from osm where osm_serie = 9801; delete from smm where smm_osm_serie = 9801; delete from nwa where nwa_id = 9801");
            }
        }
    }
}
