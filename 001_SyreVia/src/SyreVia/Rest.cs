/*
 * Exposes HTTP calls, file uploads and JSON response readers to COM callers, returning results or
 * error text instead of throwing. Consume, ConsumeWithHeader and requisicao send one request each;
 * the multipart senders post a JSON part plus files with a bearer token. PostXml posts an XML
 * document up to three times and records the outcome in the osm, smm and nwa tables and in a
 * per-order S/F log file, on a background thread when smmNum is not zero. carregarToken and
 * carregarSync must run before their accessors, which read the deserialized objects kept in
 * fields. requisicaoCertificado prepares the shared request field, which requisicao then uses and
 * clears.
 */
using System; 
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Data.Common;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Net.Security;

namespace SyreVia
{
    /// <summary>
    /// AutoDual exposes every public method here to COM clients, and the ProgId lets them create
    /// the object by name.
    /// </summary>
    [Guid("77CA6C7A-0EF2-4989-BE43-27472E366590"), 
        ProgId("SyreVia.Rest"),
        ClassInterface(ClassInterfaceType.AutoDual),
        ComVisible(true)]
    public class Rest
    {
        /// <summary>
        /// Copies of PostXml's arguments, read by _PostXml, which takes no parameters so that it
        /// can run as a thread start.
        /// </summary>
        private int _osmSerie;
        private int _osmNum;
        private int _smmNum;
        private int _smmTotal;
        private int _nwaId;
        private string _url;
        private string _xml;
        private string _pathFile;
        /// <summary>
        /// Null until carregarToken runs; every token accessor dereferences it.
        /// </summary>
        private TokenJwt tokenJwt;
        /// <summary>
        /// Null until carregarSync runs; every sync_, produto_, modulo_ and message accessor reads
        /// through it.
        /// </summary>
        private SyncResponse sync;

        /// <summary>
        /// Holds a request prepared by requisicaoCertificado so that requisicao sends it with the
        /// client certificate attached; requisicao resets it to null when it finishes.
        /// </summary>
        private HttpWebRequest request;

        /// <summary>
        /// Appends text as one line and returns only after the write. An IOException, such as
        /// another thread holding the file open, is retried after 100 ms. After the third
        /// IOException the text is dropped without an error. Any other exception reaches the
        /// caller.
        /// </summary>
        private void _FileWriteAsync(string path, string text)
        {
            bool retry = true;
            int errorCount = 0;

            while (retry && errorCount < 3)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(path, true))
                    {
                        sw.WriteLine(text);
                        sw.Close();
                        retry = false;
                    }
                }
                catch (IOException)
                {
                    errorCount++;
                    Thread.Sleep(100);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Numeric HTTP status of the last PostXmlAsync reply. _PostXml sets it to 0 first and
        /// retries until it becomes 200.
        /// </summary>
        public int ResponseStatusCode { get; set; }

        public string ResponseStatus { get; set; }
        
        /// <summary>
        /// Returns the response body, or "-1" followed by the exception message when sending or
        /// reading the response fails. An error while opening or writing the request stream happens
        /// before the try and reaches the caller.
        /// </summary>
        public string Consume(string url, string data, string method, string contentType)
        {
            if (method == "DELETE")
            {
                // ServicePointManager settings apply to the whole process, so this stays off for
                // later calls until ConsumeWithHeader or requisicao sets it back to true.
                ServicePointManager.Expect100Continue = false;
            }
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.Method = method;
            httpRequest.ContentType = contentType;
            // ASCII writes one byte per character, so the character count equals the bytes
            // written.
            httpRequest.ContentLength = data.Length;
            StreamWriter requestWriter = new StreamWriter(httpRequest.GetRequestStream(), System.Text.Encoding.ASCII);
            requestWriter.Write(data);
            requestWriter.Close();
            try
            {
                WebResponse webResponse = httpRequest.GetResponse();
                Stream webStream = webResponse.GetResponseStream();
                StreamReader responseReader = new StreamReader(webStream);
                string response = responseReader.ReadToEnd();
                responseReader.Close();
                if (method == "DELETE")
                {
                    // Each char is narrowed to its low byte and the bytes are decoded again as
                    // UTF-8. For example, the chars 0xC3 0xA9 become the bytes C3 A9, which decode
                    // to "é".
                    byte[] bytes = new byte[response.Length];
                    for (int i = 0; i < response.Length; i++)
                    {
                        char c = response[i];
                        bytes[i] = (byte)c;
                    }
                    response = System.Text.Encoding.UTF8.GetString(bytes, 0, response.Length);
                }
                return response;
            }
            catch (Exception ex)
            {
                return "-1" + ex.Message;
            }
        }
        /// <summary>
        /// header holds comma-separated "Name: value" entries, each added as a whole. For example,
        /// "Authorization: Bearer x,Accept-Language: pt" gives two headers, so a value containing a
        /// comma is split into separate entries.
        /// </summary>
        public string ConsumeWithHeader(string url, string data, string method, string contentType, string header)
        {
            ServicePointManager.Expect100Continue = true;
            // Sets TLS 1.2 alone for the whole process until another method here changes it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.Method = method;
            httpRequest.ContentType = contentType;
            httpRequest.ContentLength = data.Length;
            string[] arr_header = header.Split(new char[] { ',' });

            foreach (String str in arr_header)
            {
                httpRequest.Headers.Add(str);
            }
            // A GET request never opens a request stream, so data is ignored for it.
            if (method != "GET")
            {
                StreamWriter requestWriter = new StreamWriter(httpRequest.GetRequestStream(), System.Text.Encoding.ASCII);
                requestWriter.Write(data);
                requestWriter.Close();
            }
            try
            {
                WebResponse webResponse = httpRequest.GetResponse();
                Stream webStream = webResponse.GetResponseStream();
                StreamReader responseReader = new StreamReader(webStream);
                string response = responseReader.ReadToEnd();
                responseReader.Close();
                return response;
            }
            catch (WebException e)
            {
                // A null Response means no HTTP reply arrived, for example a DNS or connection
                // failure. Only this case and unexpected exceptions carry the "-1" prefix.
                if (e.Response == null)
                {
                    return "-1" + e.Message;
                }
                string responseString = "";
                using (var stream = e.Response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    // An HTTP error status returns the server's body unmarked, the same way a
                    // success does.
                    responseString = reader.ReadToEnd();
                    return responseString;
                }
            }
            catch (Exception ex)
            {
                return "-1" + ex.Message;
            }
        }



        /// <summary>
        /// Envio de Guia e Consulta do maida através de SendAsync (multipart)
        /// </summary>
        public string SendGuiaConsultaMaida(string url, string token, string guia, string arquivos)
        {
            var req = SendGuiaConsultaMaidaAsync(url, token, guia, arquivos);
            return req.GetAwaiter().GetResult();
        }
        /// <summary>
        /// arquivos holds paths separated by '|', and empty entries are skipped, so "a.pdf||b.pdf|"
        /// sends two files. The guia JSON goes in the part named "consultaCadastroDto", and each
        /// file goes in a "files" part whose file name is the full path given. Disposing the
        /// multipart content also disposes the file streams it holds.
        /// </summary>
        private async Task<string> SendGuiaConsultaMaidaAsync(string url, string token, string guia, string arquivos)
        {
            try
            {
                string[] arrCaminhosArquivos = arquivos.Split(new char[] { '|' });
   
                using HttpClient client = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("Accept", "application/json");
                request.Headers.Add("Authorization", "Bearer " + token);

                using var content = new MultipartFormDataContent();
                content.Add(new StringContent(guia, Encoding.UTF8, "application/json"), "consultaCadastroDto");
                foreach (var sCaminhoArquivo in arrCaminhosArquivos)
                {
                    if (sCaminhoArquivo != "")
                    {
                        content.Add(new StreamContent(File.OpenRead(sCaminhoArquivo)), "files", sCaminhoArquivo);
                    }
                }
                request.Content = content;

                // The body is returned whatever the status code. Any exception, including a
                // missing file in File.OpenRead, becomes "-1" plus the message.
                var response = await client.SendAsync(request);
                var resposta = await response.Content.ReadAsStringAsync();

                return resposta;
            }
            catch (Exception e)
            {
                return "-1" + e.Message;
            }
        }

        /// <summary>
        /// Envio de Guia do maida através de SendAsync (multipart)
        /// </summary>
        public string SendGuiaMaida(string url, string token, string guia, string arquivos)
        {
            var req = SendGuiaMaidaAsync(url, token, guia, arquivos);
            return req.GetAwaiter().GetResult();
        }
        /// <summary>
        /// Same steps as SendGuiaConsultaMaidaAsync, except that the JSON part is named "guia".
        /// </summary>
        private async Task<string> SendGuiaMaidaAsync(string url, string token, string guia, string arquivos)
        {
            try
            {
                string[] arrCaminhosArquivos = arquivos.Split(new char[] { '|' });
   
                using HttpClient client = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("Accept", "application/json");
                request.Headers.Add("Authorization", "Bearer " + token);

                using var content = new MultipartFormDataContent();
                content.Add(new StringContent(guia, Encoding.UTF8, "application/json"), "guia");
                foreach (var sCaminhoArquivo in arrCaminhosArquivos)
                {
                    if (sCaminhoArquivo != "")
                    {
                        content.Add(new StreamContent(File.OpenRead(sCaminhoArquivo)), "files", sCaminhoArquivo);
                    }
                }
                request.Content = content;

                var response = await client.SendAsync(request);
                var resposta = await response.Content.ReadAsStringAsync();

                return resposta;
            }
            catch (Exception e)
            {
                return "-1" + e.Message;
            }
        }

        /// <summary>
        /// Only url and xml shape the request. Every reply, including an error status, returns its
        /// body and updates ResponseStatus and ResponseStatusCode. An exception returns just its
        /// message and leaves both properties unchanged.
        /// </summary>
        public async Task<string> PostXmlAsync(int osmSerie, int osmNum, int smmNum, int smmTotal, int nwaId, string url, string xml)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
                    client.DefaultRequestHeaders.AcceptCharset.Clear();

                    var httpContent = new StringContent(xml, Encoding.UTF8, "application/xml");
                    // Blanks the charset parameter that StringContent adds to the Content-Type
                    // header.
                    httpContent.Headers.ContentType.CharSet = "";

                    HttpResponseMessage response = await client.PostAsync(url, httpContent);
                    ResponseStatus = response.StatusCode.ToString();
                    // GetHashCode on this int-based enum gives the numeric code, for example 200
                    // for OK.
                    ResponseStatusCode = response.StatusCode.GetHashCode();
                    string responseString = await response.Content.ReadAsStringAsync();
                    return responseString;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Retries the post, then records the result. With smmNum 0 it writes S or F to the log
        /// file and sets the osm flag. Otherwise it writes the item's S or F, sets the smm flag and
        /// then recomputes the osm flag from the whole log file. Finally it stores the status and
        /// body in nwa.
        /// </summary>
        private void _PostXml()
        {
            ResponseStatusCode = 0;
            int cont = 0;
            string responseString = "";
            StringBuilder sql = new StringBuilder();
            StringBuilder sqlSmm = new StringBuilder();
            StringBuilder sqlNwa = new StringBuilder();

            // At most three attempts, because an exception in PostXmlAsync leaves the code at 0
            // and a non-200 reply also repeats. .Result blocks this thread on each attempt.
            while (ResponseStatusCode != 200 && cont < 3)
            { 
                responseString = PostXmlAsync(_osmSerie, _osmNum, _smmNum, _smmTotal, _nwaId, _url, _xml).Result;
                cont++;
            }

            string indClick = "";
            string indClickVideo = "";

            try
            {
                using (DataBase db = new DataBase())
                {
                    using (DbCommand dbCmd = db.Conex.CreateCommand())
                    {
                            if (_smmNum == 0)
                            {
                                sql.Clear();

                                indClick = "F";
                                if (ResponseStatusCode == 200)
                                {
                                    indClick = "S";
                                }

                                // Written before the update, so the log keeps the outcome even if
                                // the database step then throws.
                                _FileWriteAsync(_pathFile, indClick);

                                sql.Append("update osm ");
                                sql.AppendFormat("set osm_click_ind_integracao = '{0}' ", indClick);
                                sql.AppendFormat("where osm_serie = {0} and osm_num = {1} ", _osmSerie, _osmNum);
                                dbCmd.CommandText = sql.ToString();
                                dbCmd.ExecuteNonQuery();
                            } else
                            {
                                sql.Clear();
                                sqlSmm.Clear();

                                indClickVideo = "F";
                                if (ResponseStatusCode == 200)
                                {
                                    indClickVideo = "S";
                                }

                                _FileWriteAsync(_pathFile, indClickVideo);

                                sqlSmm.Append("update smm ");
                                sqlSmm.AppendFormat("set smm_ind_click = '{0}' ", indClickVideo);
                                sqlSmm.AppendFormat("where smm_osm_serie = {0} and smm_osm = {1} and smm_num = {2} ", _osmSerie, _osmNum, _smmNum);
                                dbCmd.CommandText = sqlSmm.ToString();
                                dbCmd.ExecuteNonQuery();

                                // This is the same path PostXml built. For example, serie 1 and
                                // num 23 give logcv-123.txt.
                                string sLogPath = "C:\\Smart\\logcv-" + _osmSerie.ToString() + _osmNum.ToString() + ".txt";
                                string sLogContent = File.ReadAllText(sLogPath);
                                // Any F line in the order's log marks the whole order F, even when
                                // this item succeeded. For example, a log of "S", "F", "S" gives
                                // F.
                                if (sLogContent.Contains("F"))
                                {
                                    indClick = "F";
                                } else
                                {
                                    indClick = "S";
                                }
                                sql.Append("update osm ");
                                sql.AppendFormat("set osm_click_ind_integracao = '{0}' ", indClick);
                                sql.AppendFormat("where osm_serie = {0} and osm_num = {1} ", _osmSerie, _osmNum);
                                dbCmd.CommandText = sql.ToString();
                                dbCmd.ExecuteNonQuery();
                            }

                            sqlNwa.Append("update nwa ");
                            // Status name and body are joined by a space, and single quotes are
                            // doubled so that the text stays inside the SQL literal.
                            sqlNwa.AppendFormat("set nwa_xml = '{0}' ", (ResponseStatus + " " + responseString).Replace("'", "''"));
                            sqlNwa.AppendFormat("where nwa_id = {0} ", _nwaId);
                            dbCmd.CommandText = sqlNwa.ToString();
                            dbCmd.ExecuteNonQuery();
                            dbCmd.Dispose();
                    }
                }
            } catch (Exception)
            {
                // A database failure, including a missing log file, is not rethrown. The outcome
                // is appended to the log again so that the thread ends quietly.
                if (ResponseStatusCode == 200)
                {
                    _FileWriteAsync(_pathFile, "S");
                } else
                {
                    _FileWriteAsync(_pathFile, "F");
                }
            }
        }

        /// <summary>
        /// Deletes logcv-*.txt files last accessed 30 or more minutes ago. For example, a file last
        /// read at 10:00 is removed by a call at 10:31 but kept by a call at 10:29.
        /// </summary>
        private void _LimparLogClickvita()
        {
            try
            {
                var arquivos = System.IO.Directory.GetFiles(@"C:\smart",
                                                       "logcv-*.txt");

                foreach (string file in arquivos)
                {
                    TimeSpan dateDiff = DateTime.Now - System.IO.File.GetLastAccessTime(file);

                    if (dateDiff.TotalMinutes >= 30)
                    {
                        System.IO.File.Delete(file);
                    }
                }
            }
            catch (Exception)
            {
                // Runs on its own thread: a missing folder or a locked log is left for the next call.
            }
        }

        /// <summary>
        /// Every call starts a log cleanup thread. With smmNum 0 the post runs synchronously and
        /// returns true only for status 200. Any other smmNum starts the post on a copy in a new
        /// thread and returns true at once, so its outcome is visible only in the log file and the
        /// tables.
        /// </summary>
        public bool PostXml(int osmSerie, int osmNum, int smmNum, int smmTotal, int nwaId, string url, string xml)
        {
            _osmNum = osmNum;
            _osmSerie = osmSerie;
            _smmNum = smmNum;
            _smmTotal = smmTotal;
            _nwaId = nwaId;
            _url = url;
            _xml = xml;

            // The serie and number are joined with no separator to name the per-order log file
            // shared by the order post and its item posts.
            _pathFile = "C:\\Smart\\logcv-" + osmSerie.ToString() + osmNum.ToString() + ".txt";

            Thread t1 = new Thread(_LimparLogClickvita);
            t1.Start();

            if (smmNum == 0)
            {
                // Creates or truncates the log, so an order post starts a fresh S/F history that
                // later item posts append to and read back.
                System.IO.File.WriteAllText(_pathFile, string.Empty);

                _PostXml();

                if (ResponseStatusCode == 200)
                {
                    return true;
                }
                else return false;
            }
            else
            {
                // The thread works on a copy, so the next call's values do not replace this one's.
                Thread t = new Thread(((Rest)MemberwiseClone())._PostXml);
                t.Start();
                return true;
            }
        }

        /// <summary>
        /// When certPaths is non-empty, it creates the request with its own server check and
        /// attaches the client certificate loaded from the certPaths file with certKeys as its
        /// password. It then sends through requisicao, which reuses that request.
        /// </summary>
        public string[] requisicaoCertificado(string url, string method, string contentType, string accept, string body, string[] headersKey, string[] headersValue, string certPaths, string certKeys)
        {
            if (certPaths.Length > 0)
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                // A callback set on the request takes precedence over the process-wide one that
                // requisicao adds. The exceptions thrown here end in requisicao's catch blocks as
                // an "error" result.
                request.ServerCertificateValidationCallback += (_, cert, chain, policyErrors) =>
                {
                    if (policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
                    {
                        throw new Exception("Certificado não encontrado");
                    }

                    if (policyErrors == SslPolicyErrors.None)
                    {
                        return true;
                    }
                    else
                    {
                        if (policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
                        {
                            throw new Exception("Falha ao checar nome do certificado");
                        }
                        bool certificadoComPolitica = policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors);

                        if (certificadoComPolitica)
                        {
                            throw new Exception("Certificado com erros de politica: " + policyErrors.ToString());
                        }
                        return true;
                    }
                }; 

                if (certPaths != null && certKeys != null)
                {
                    try
                    {
                        // If the certificate cannot be loaded, the result is {"error", message,
                        // "422"} and request is cleared, so a later call starts from a new
                        // request.
                        request.ClientCertificates.Add(new X509Certificate2(certPaths, certKeys));
                    } catch(Exception ex)
                    {
                        request = null;
                        string[] fail = new string[3];
                        fail[0] = "error";
                        fail[1] = ex.Message;
                        fail[2] = "422";
                        return fail;
                    }
                }
            }

            string[] result = requisicao(url, method, contentType, accept, body, headersKey, headersValue);

            return result;
        }
        /// <summary>
        /// Returns three strings: "ok" or "error", then the body or an error text, then the HTTP
        /// status as decimal text (for example "200"), or "500" when no reply arrived. It uses the
        /// request prepared by requisicaoCertificado when there is one.
        /// </summary>
        public string[] requisicao(string url, string method, string contentType, string accept,  string body, string[] headersKey, string[] headersValue)
        {
            string[] result = new string[3];
            result[0] = "";
            result[1] = "";
            result[2] = "";

            try
            {
                System.Net.ServicePointManager.Expect100Continue = true;
                // These ServicePointManager settings apply process-wide to every later request.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                if (request == null)
                {
                    request = (HttpWebRequest)WebRequest.Create(url);
                }

                request.Method = method;
                request.Accept = accept;
                request.ContentType = contentType;
                request.AutomaticDecompression = DecompressionMethods.GZip;

                // Headers are paired by index, so headersValue needs at least as many entries as
                // headersKey. For example, keys ["X-A","X-B"] with values ["1","2"] add X-A: 1 and
                // X-B: 2.
                int countHeader = (headersKey == null) ? 0 : headersKey.Length;
                int cHeader = 0;

                if (countHeader > cHeader)
                {
                    while (countHeader > cHeader)
                    {
                        request.Headers.Add(headersKey[cHeader], headersValue[cHeader]);
                        cHeader++;
                    }
                }

                if (!string.IsNullOrEmpty(body))
                {
                    // ContentLength is the UTF-8 byte count, not the character count. For example,
                    // "ação" has 4 characters but 6 bytes.
                    var bodyBytes = System.Text.Encoding.UTF8.GetBytes(body);
                    request.ContentLength = bodyBytes.Length;
                    using (var outputStream = request.GetRequestStream())
                    {
                        outputStream.Write(bodyBytes, 0, bodyBytes.Length);
                    }
                }

                // HttpWebRequest throws WebException for 4xx and 5xx replies, so those are handled
                // in the catch below, not here.
                HttpWebResponse respostaWeb = (HttpWebResponse)request.GetResponse();

                using (WebResponse newResponse = respostaWeb)
                {
                    var response = (HttpWebResponse)newResponse;
                    using (Stream stream = respostaWeb.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            result[0] = "ok";
                            result[1] = reader.ReadToEnd();
                            result[2] = ((int)response.StatusCode).ToString();
                        }
                    }
                }

                return result;
            }
            catch (WebException e)
            {
                // Verificar exceção
                using (WebResponse newResponse = e.Response)
                {
                    // A non-null Response means the server answered with an error status. Its body
                    // is returned after the fixed prefix, together with the real status code.
                    if (newResponse != null)
                    {
                        var response = (HttpWebResponse)newResponse;
                        using (var stream = newResponse.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            result[0] = "error";
                            result[1] = "Não foi possível enviar o arquivo.\n Erro retornado: " + reader.ReadToEnd();
                            // caso a variavel response esteja null envia 500 como erro.. 
                            result[2] = (response == null) ? "500" : ((int)response.StatusCode).ToString();
                            return result;
                        }
                    }
                    else
                    {
                        result[0] = "error";
                        result[1] = "Não foi possível enviar o arquivo.\n Erro retornado: " + e.Message;
                        result[2] = "500";
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                result[0] = "error";
                result[1] = e.Message;
                result[2] = "500";
                return result;
            }
            finally
            {
                // Runs after each return value is set. Clearing the field keeps a certificate
                // request from being reused by the next call.
                request = null;
            }
        }

        /// <summary>
        /// Fills the object that the five token accessors read. JSON fields that are missing keep
        /// null or 0.
        /// </summary>
        public void carregarToken(String json)
        {
            tokenJwt = JsonConvert.DeserializeObject<TokenJwt>(json);
        }

        public string access_token()
        {
            return tokenJwt.access_token;
        }

        public int expires_in()
        {
            return tokenJwt.expires_in;
        }

        public int refresh_expires_in()
        {
            return tokenJwt.refresh_expires_in;
        }

        public string token_type()
        {
            return tokenJwt.token_type;
        }

        public string scope()
        {
            return tokenJwt.scope;
        }

        /// <summary>
        /// Fills the object behind all sync, product, module, equipment and message accessors.
        /// Calling it again replaces the previous response.
        /// </summary>
        public void carregarSync(String json)
        {
            sync = JsonConvert.DeserializeObject<SyncResponse>(json);
        }

        public string sync_expiresIn()
        {
            return sync.expiresIn;
        }

        public string sync_status()
        {
            return sync.status;
        }

        public int sync_nextCommunicationDays()
        {
            return sync.nextCommunicationDays;
        }

        public int sync_total()
        {
            return sync.total;
        }

        public bool sync_overflowLock()
        {
            return sync.overflowLock;
        }
        #region Método com lista de produtos
        /// <summary>
        /// If the JSON has no "products" array, the list stays null and this throws.
        /// </summary>
        public int ObterTotalProdutos()
        {
            return sync.products.Count;
        }

        /// <summary>
        /// Zero-based. A COM caller loops from 0 to ObterTotalProdutos() - 1, and an index outside
        /// that range throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public ProductSync ObterProduto(int indexProd)
        {
            return sync.products[indexProd];
        }

        public string produto_productId(int indexProd)
        {
            return ObterProduto(indexProd).productId;
        }

        public string produto_versionId(int indexProd)
        {
            return ObterProduto(indexProd).versionId;
        }

        public string produto_velvibexProductCode(int indexProd)
        {
            return ObterProduto(indexProd).velvibexProductCode;
        }

        public int produto_total(int indexProd)
        {
            return ObterProduto(indexProd).total;
        }

        public string produto_licenseType(int indexProd)
        {
            return ObterProduto(indexProd).licenseType;
        }
        #endregion

        #region Método com lista de módulo x produto

        public int ObterTotalModulosProduto(int indexProd)
        {
            return sync.products[indexProd].modules.Count;
        }

        /// <summary>
        /// Both indexes are zero-based. indexMod is bounded by ObterTotalModulosProduto(indexProd).
        /// </summary>
        public Module ObterModuloPorProduto(int indexProd, int indexMod)
        {
            return sync.products[indexProd].modules[indexMod];
        }

        public string modulo_moduleId(int indexProd, int indexMod)
        {
            return ObterModuloPorProduto(indexProd, indexMod).moduleId;
        }

        public string modulo_version(int indexProd, int indexMod)
        {
            return ObterModuloPorProduto(indexProd, indexMod).version;
        }

        #endregion

        #region Métodos com lista de Interface X produto
        public int ObterTotalInterfaceProProduto(int indexProd)
        {
            return sync.products[indexProd].laboratoryEquipments.Count;
        }
        /// <summary>
        /// Returns a new array of the equipment names, so changes to it do not reach the stored
        /// list.
        /// </summary>
        public string[] ObterInterfacesProProduto(int indexProd)
        {
            return sync.products[indexProd].laboratoryEquipments.ToArray();
        }

        public string ObterInterfacePorProduto(int indexProd, int indexInterface)
        {
            return sync.products[indexProd].laboratoryEquipments[indexInterface];
        }
        #endregion

        #region Métodos com lista de Mensagem X produto
        public int ObterTotalMessagesProduto(int indexProd)
        {
            return sync.products[indexProd].messages.Count;
        }

        /// <summary>
        /// indexMes is zero-based and bounded by ObterTotalMessagesProduto(indexProd).
        /// </summary>
        public Message ObterMessageProduto(int indexProd, int indexMes)
        {
            return sync.products[indexProd].messages[indexMes];
        }

        public string message_language(int indexProd, int indexMes)
        {
            return ObterMessageProduto(indexProd, indexMes).language;
        }

        public string message_message(int indexProd, int indexMes)
        {
            return ObterMessageProduto(indexProd, indexMes).message;
        }
        #endregion
        #region Link lixo
        private List<string> _listaResultado = new List<string>();

        #endregion
    }
}
