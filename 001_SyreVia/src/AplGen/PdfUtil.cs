/*
 * Exposes PDF operations to COM clients: merging files, reading and writing Info dictionary
 * entries, stamping signature footers and stamps, turning images into PDFs, counting pages and
 * reading a protocol number. Most methods catch exceptions and report the result as a string or
 * boolean instead. The footer path reads a JSON margin entry through GetMetadata and collects
 * signer details from a signature helper. It then draws the text with AddTextToPdf or AddText.
 * AddCarimboRelatorioPdf opens the writer itself and hands it to AddTextCarimboPdf, which closes
 * the document that owns it.
 */
namespace AplGen {
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.IO;
    using iTextSharp.text;
    using PdfSharp.Pdf.IO;
    using PdfSharp.Pdf.AcroForms;
    using PdfSharp.Drawing;
    using System.Dynamic;
    using PdfSharp.Drawing.Layout;
    using PdfSharp.Pdf;
    using System.Collections.Generic;
    using PdfSharp.Internal;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using iTextSharp.text.pdf;
    using SyreVia;
    using System.Text.RegularExpressions;
    using iText.Kernel.Pdf.Canvas.Parser;
    using iText.Kernel.Pdf.Canvas.Parser.Listener;
    using System.Linq.Expressions;

    [ProgId("SyreVia.PdfUtil")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true), Guid("BAE4692E-3D0E-43BE-A1C9-8AC77BFA2FD0")]
    public class PdfUtil {
        public string MergePdf(string pListaPdf, string pPdfFinal) {
            if (pListaPdf.Equals("")) return "Lista de PDF vazia!";
            if (pPdfFinal.Equals("")) return "Nome do arquivo final inválido!";


            // Paths are split on commas without trimming. "a.pdf, b.pdf" therefore looks for "
            // b.pdf" with a leading space, and a path that contains a comma cannot be listed.
            string[] listaMerge = pListaPdf.Split(',');

            iText.Kernel.Pdf.PdfDocument pdfDoc;
            iText.Kernel.Pdf.PdfWriter pdfWriter;
            iText.Kernel.Pdf.PdfReader pdfReader = null;
            iText.Kernel.Pdf.PdfDocument pdfDocCopy;

            // The destination file is created before any source is checked, so it is opened even
            // when no listed file exists.
            pdfWriter = new iText.Kernel.Pdf.PdfWriter(pPdfFinal);
            pdfDoc = new iText.Kernel.Pdf.PdfDocument(pdfWriter);

            var merger = new iText.Kernel.Utils.PdfMerger(pdfDoc);

            try {
                foreach (string pArquivo in listaMerge) {
                    // Missing files are skipped without any message. If none exist, the output has
                    // no pages and closing it may fail, which surfaces as a -3 message.
                    if (File.Exists(pArquivo)) {
                        pdfReader = new iText.Kernel.Pdf.PdfReader(pArquivo);
                        pdfReader.SetUnethicalReading(true);
                        pdfDocCopy = new iText.Kernel.Pdf.PdfDocument(pdfReader);
                        // Pages 1 through the last are copied, so each whole source is appended in
                        // list order.
                        merger.Merge(pdfDocCopy, 1, pdfDocCopy.GetNumberOfPages());
                        pdfReader.Close();
                    }
                }
                try {
                    // Closing the document writes the merged file. An error here also yields a -3
                    // message, and success returns an empty string.
                    pdfDoc.Close();
                } catch (Exception e) {
                    return "-3: " + e.Message;
                }

            } catch (Exception e) {
                return "-3: " + e.Message;
            } finally {
                pdfReader?.Close();
                pdfWriter.Close();
            }
            return "";
        }

        /// <summary>
        /// Opens the file with PdfSharp using senha as the password, sets one Info entry and saves
        /// over the same file. It returns "SUCESSO" or the exception message.
        /// </summary>
        public string AddMetadata(string pdfFileName, string key, string data, string senha = "1") {
            try {
                PdfSharp.Pdf.PdfDocument document = PdfSharp.Pdf.IO.PdfReader.Open(pdfFileName, senha);
                // Info dictionary keys are PDF names, which PdfSharp indexes with a leading slash,
                // so "Autor" becomes "/Autor".
                if (!key.StartsWith("/")) {
                    key = "/" + key;
                }

                var infoDictionary = ((PdfSharp.Pdf.PdfDictionary)document.Info).Elements;
                // An existing entry under the same key is replaced.
                infoDictionary[key] = new PdfSharp.Pdf.PdfString(data);

                document.Save(pdfFileName);

                return "SUCESSO";
            } catch (Exception e) {
                return e.Message;
            }
        }

        /// <summary>
        /// The key is given without a slash. The method returns the value, "Vazio" when the entry
        /// is missing or empty, or "ERRO: " plus the message.
        /// </summary>
        public string GetMetadata(string pdfFileName, string key) {
            try {
                var retorno = " ";

                iText.Kernel.Pdf.PdfDocument pdfDoc;

                pdfDoc = new iText.Kernel.Pdf.PdfDocument(new iText.Kernel.Pdf.PdfReader(pdfFileName));
                var info = pdfDoc.GetDocumentInfo();
                pdfDoc.Close();
                retorno = info.GetMoreInfo(key);

                return String.IsNullOrEmpty(retorno) ? "Vazio" : retorno;
            } catch (Exception e) {
                return "ERRO: " + e.Message;
            }
        }

        /// <summary>
        /// Scales the margins read from POSICAO_ASSINATURA: 1000 × 0.02835… gives 28.35, which the
        /// int casts below truncate to 28.
        /// </summary>
        public const decimal FatorConversaUnitsMm = 0.0283501683501684m;

        /// <summary>
        /// Shape of the JSON stored under the POSICAO_ASSINATURA metadata entry. Only these three
        /// margins are read from it.
        /// </summary>
        public class MargensPdf {
            public decimal marg_esquerda { get; set; }
            public decimal marg_direita { get; set; }
            public decimal marg_inferior { get; set; }
        }

        /// <summary>
        /// Returns false when AddTextToPdf reports that the footer could not be stamped.
        /// Position and width passed in are replaced when the source carries POSICAO_ASSINATURA
        /// metadata; otherwise the caller's values are used.
        /// </summary>
        public bool AddRodapeAssinaturaSbis(string arquivoPdf, string arquivoPdfDestino, int posicaoX, int posicaoY, int largura, int altura, int motorAssinatura, string Partograma = "N") {
            iText.Kernel.Pdf.PdfReader pdfReader = null;
            iText.Kernel.Pdf.PdfWriter pdfWriter = null;
            try {
                iText.Kernel.Pdf.PdfDocument pdfDoc;

                pdfReader = new iText.Kernel.Pdf.PdfReader(arquivoPdf);
                pdfReader.SetUnethicalReading(true);
                // The destination is opened here as well, so closing pdfDoc first writes an
                // unchanged copy of the source to arquivoPdfDestino. AddTextToPdf or AddText later
                // writes that path again.
                pdfWriter = new iText.Kernel.Pdf.PdfWriter(arquivoPdfDestino);
                pdfDoc = new iText.Kernel.Pdf.PdfDocument(pdfReader, pdfWriter);
                // Only the default page size is read, so every page gets a footer width based on
                // it.
                iText.Kernel.Geom.PageSize defaultPage = pdfDoc.GetDefaultPageSize();
                pdfDoc.Close();
                pdfReader.Close();
                // When the entry is absent, GetMetadata returns "Vazio" or an "ERRO: " text,
                // neither of which is JSON. Deserialization then throws, and the catch leaves the
                // caller's position and width in place.
                var textoPos = GetMetadata(arquivoPdf, "POSICAO_ASSINATURA");
                var margens = Newtonsoft.Json.JsonConvert.DeserializeObject<MargensPdf>(textoPos);
                posicaoX = (int)(margens.marg_esquerda * FatorConversaUnitsMm);
                posicaoY = (int)(margens.marg_inferior * FatorConversaUnitsMm);
                largura = (int)(defaultPage.GetWidth());
                var marg_direita = (int)(margens.marg_direita * FatorConversaUnitsMm);
                // Example: a page 595 wide with left and right margins of 1000 gives posicaoX =
                // 28, marg_direita = 28 and largura = 595 − 28 − 28 = 539. altura always stays as
                // the caller passed it.
                largura = largura - marg_direita - posicaoX;
            } catch (Exception e) {
                pdfReader?.Close();
                pdfWriter?.Close();
            }

            try {

                VelvibexAssinadorBry oAssinador = new VelvibexAssinadorBry();
                string conteudoRetorno = "";

                string textoRodape = "Documento assinado digitalmente de acordo com a ICP - Brasil, " +
                    "MP 2.200 - 2 / 2001, no sistema certificado SBIS nº 107/108, por " +
                    "{0}, às {1} {2} de {3}. Estado da assinatura: {4}.";

                // Format turns the numbered slots into @-tokens. The loop then replaces these
                // tokens in a fresh copy for each signature.
                textoRodape = String.Format(textoRodape, "@NOME", "@HORA", "@UTC", "@DATA", "@ESTADO");
                string textoRodapeAtual = "";
                string textoRodapeResumo = "";

                // The signature count is re-read on every pass because it is the loop condition.
                // With zero signatures the footer text stays empty and is still stamped.
                for (int i = 0; i < oAssinador.BuscaQuantidadeAssinaturas(arquivoPdf, motorAssinatura); i++) {
                    textoRodapeAtual = textoRodape;
                    // When the name lookup reports failure, whatever it left in conteudoRetorno
                    // becomes that signature's whole block instead of the filled template.
                    if (!oAssinador.BuscaDadosAssinatura(arquivoPdf, i, "NOME", ref conteudoRetorno, motorAssinatura)) {
                        textoRodapeAtual = conteudoRetorno;
                    } else {
                        textoRodapeAtual = textoRodapeAtual.Replace("@NOME", conteudoRetorno);

                        oAssinador.BuscaDadosAssinatura(arquivoPdf, i, "HORA", ref conteudoRetorno, motorAssinatura);
                        textoRodapeAtual = textoRodapeAtual.Replace("@HORA", conteudoRetorno);

                        oAssinador.BuscaDadosAssinatura(arquivoPdf, i, "UTC", ref conteudoRetorno, motorAssinatura);
                        textoRodapeAtual = textoRodapeAtual.Replace("@UTC", conteudoRetorno);

                        oAssinador.BuscaDadosAssinatura(arquivoPdf, i, "DATA", ref conteudoRetorno, motorAssinatura);
                        textoRodapeAtual = textoRodapeAtual.Replace("@DATA", conteudoRetorno);

                        oAssinador.BuscaDadosAssinatura(arquivoPdf, i, "ESTADOASSINATURA", ref conteudoRetorno, motorAssinatura);
                        textoRodapeAtual = textoRodapeAtual.Replace("@ESTADO", conteudoRetorno);
                    }

                    // Blocks are joined with a blank line after each one, one block per signature
                    // in index order.
                    textoRodapeResumo = textoRodapeResumo + textoRodapeAtual + "\n\n";
                }

          
                // With "N", AddTextToPdf stamps the rectangle on every page. Any other value has
                // AddText draw rotated text on page 1 at (50, 30), and AddText's outcome does not
                // change the return value.
                if (Partograma == "N")
                {
                    if (!AddTextToPdf(arquivoPdf, arquivoPdfDestino, textoRodapeResumo, posicaoX, posicaoY, largura, altura))
                        return false;
                }
                else
                {
                    AddText(arquivoPdf, arquivoPdfDestino, textoRodapeResumo, 50, 30);
                }
   

            } 
            catch (Exception e) 
            {
                // Errors from the signature lookups or from AddText reach the caller as
                // exceptions, not as false.
                throw e;
            }
            return true;
        }

        /// <summary>
        /// Stamps only the details of the first signature (index 0), on the last page. It returns
        /// an empty string on success or the exception message.
        /// </summary>
        public string AddCarimboRelatorioPdf(string pdfArquivo, string pdfDestino, int motorAssinatura) {
            iText.Kernel.Pdf.PdfDocument pdfDoc = null;
            iText.Kernel.Pdf.PdfReader pdfReader = null;
            iText.Kernel.Pdf.PdfWriter pdfWriter = null;
            try {
                pdfReader = new iText.Kernel.Pdf.PdfReader(pdfArquivo);
                pdfReader.SetUnethicalReading(true);
                iText.Kernel.Pdf.WriterProperties writerProperties = new iText.Kernel.Pdf.WriterProperties();
                pdfWriter = new iText.Kernel.Pdf.PdfWriter(pdfDestino, writerProperties);
                // Only read here: the writer belongs to the document of AddTextCarimboPdf alone.
                pdfDoc = new iText.Kernel.Pdf.PdfDocument(pdfReader);

                try {
                    var textoRodape = "Documento assinado digitalmente de acordo " +
                           "com a ICP-Brasil, MP 2.200 - 2 / 2001. \n " +
                           "Por: {0}, às {1} {2} de {3}. " +
                           "\nEstado da assinatura: Válido.";
                    // The state line is fixed as "Válido" in this template. Unlike the footer, no
                    // ESTADOASSINATURA lookup is made here.
                    textoRodape = String.Format(textoRodape, "@NOME", "@HORA", "@UTC", "@DATA");
                    VelvibexAssinadorBry oAssinador = new VelvibexAssinadorBry();
                    string conteudoRetorno = "";
                    string textoRodapeAtual = "";
                    string textoRodapeResumo = "";
                    textoRodapeAtual = textoRodape;



                    int qtAssinaturas = oAssinador.BuscaQuantidadeAssinaturas(pdfArquivo, motorAssinatura);
                    int assinaturaAtual = 0;
                    iText.Kernel.Pdf.PdfPage paginaAtual = pdfDoc.GetLastPage();

                    float posicaoPaginaY = paginaAtual.GetPageSize().GetHeight();
                    float posicaoX2 = 30;
                    float posicaoY2 = posicaoX2;
                    float posicaoY = 25;

                    if (!oAssinador.BuscaDadosAssinatura(pdfArquivo, assinaturaAtual, "NOME", ref conteudoRetorno, motorAssinatura)) {
                        textoRodapeAtual = conteudoRetorno;
                    } else {
                        textoRodapeAtual = textoRodapeAtual.Replace("@NOME", conteudoRetorno);
                        oAssinador.BuscaDadosAssinatura(pdfArquivo, assinaturaAtual, "HORA", ref conteudoRetorno, motorAssinatura);
                        textoRodapeAtual = textoRodapeAtual.Replace("@HORA", conteudoRetorno);
                        oAssinador.BuscaDadosAssinatura(pdfArquivo, assinaturaAtual, "UTC", ref conteudoRetorno, motorAssinatura);
                        textoRodapeAtual = textoRodapeAtual.Replace("@UTC", conteudoRetorno);
                        oAssinador.BuscaDadosAssinatura(pdfArquivo, assinaturaAtual, "DATA", ref conteudoRetorno, motorAssinatura);
                        textoRodapeAtual = textoRodapeAtual.Replace("@DATA", conteudoRetorno);

                    }

                    textoRodapeResumo = textoRodapeResumo + textoRodapeAtual + "\n\n";


                    // The arguments arrive as x = 25 (posicaoY) and y = 30 (posicaoY2). The callee
                    // opens its own reader on the same source, and disposing its document is what
                    // writes pdfDestino.
                    AddTextCarimboPdf(pdfArquivo, pdfWriter, textoRodapeResumo, posicaoY, posicaoY2);




                } catch (Exception e) {
                    return e.Message;
                }
            } catch (Exception e) {
                return e.Message;
            } finally {
                pdfReader?.Close();
                pdfWriter?.Close();
            }
            return "";

        }

        /// <summary>
        /// Pairs a fresh reader on pdfArqPath with the caller's writer, so the output is the source
        /// plus one paragraph. The document is written when the using block disposes it.
        /// </summary>
        public static void AddTextCarimboPdf(string pdfArqPath, iText.Kernel.Pdf.PdfWriter writer, string text, float x, float y) {
            bool fileExists = File.Exists(pdfArqPath);
            iText.Kernel.Pdf.PdfReader pdfReader = new iText.Kernel.Pdf.PdfReader(pdfArqPath);
            pdfReader.SetUnethicalReading(true);

            var font = iText.Kernel.Font.PdfFontFactory.CreateFont("Helvetica");


            using (iText.Kernel.Pdf.PdfDocument pdfDoc = new iText.Kernel.Pdf.PdfDocument(pdfReader, writer)) {
                iText.Layout.Document document = new iText.Layout.Document(pdfDoc);

                // The page count doubles as the target page number, so the stamp lands on the last
                // page.
                int index = document.GetPdfDocument().GetNumberOfPages();

                // The text is set in Helvetica 8 pt, 500 units wide, anchored at (x, y) from the
                // page's lower-left corner. Longer text wraps within that width.
                iText.Layout.Element.Paragraph paragraph = new iText.Layout.Element.Paragraph(text).SetFontSize(8).SetFont(font).SetFontColor(iText.Kernel.Colors.ColorConstants.BLACK).SetFixedPosition(index, x, y, 500);

                document.Add(paragraph);

            }
        }

        /// <summary>
        /// Writes fileDestino as a copy of filePath with one 5 pt paragraph, 500 units wide, placed
        /// at (x, y) on page 1.
        /// </summary>
        public static void AddText(string filePath, string fileDestino, string text, float x, float y) {

            bool fileExists = File.Exists(filePath);
            iText.Kernel.Pdf.PdfReader pdfReader = new iText.Kernel.Pdf.PdfReader(filePath);
            pdfReader.SetUnethicalReading(true);

            using (iText.Kernel.Pdf.PdfDocument pdfDoc = new iText.Kernel.Pdf.PdfDocument(pdfReader, new iText.Kernel.Pdf.PdfWriter(fileDestino))) {
                iText.Layout.Document document = new iText.Layout.Document(pdfDoc);

            iText.Layout.Element.Paragraph paragraph = new iText.Layout.Element.Paragraph(text)
                .SetFontSize(5)
                .SetFontColor(iText.Kernel.Colors.ColorConstants.BLACK)
                .SetFixedPosition(1, x, y, 500);

                float degree = 90;
                // The rotation is given in radians: 90 × π / 180 ≈ 1.5708, a quarter turn.
                var angle = (float)(degree * System.Math.PI / 180);

            paragraph.SetRotationAngle(angle);
                document.Add(paragraph);

                // Closing the layout document closes pdfDoc as well, which writes fileDestino.
                document.Close();

            }
        }

        /// <summary>
        /// Copies arquivoPdf to arquivoPdfDestino with textoNovo laid out at 5 pt inside the same
        /// rectangle on every page. It returns false on any exception and true otherwise.
        /// </summary>
        public bool AddTextToPdf(string arquivoPdf,
          string arquivoPdfDestino,
          string textoNovo,
          int posicaoX,
          int posicaoY,
          int largura,
          int altura) {
            //funcao que apenas inserir um texto simples no pdf, ACRESCENTA COISAS, não apaga nada
            iText.Kernel.Pdf.PdfReader pdfReader = null;
            iText.Kernel.Pdf.PdfWriter pdfWriter = null;
            try {
                pdfReader = new iText.Kernel.Pdf.PdfReader(arquivoPdf);
                pdfReader.SetUnethicalReading(true);
                pdfWriter = new iText.Kernel.Pdf.PdfWriter(arquivoPdfDestino);
                iText.Kernel.Pdf.PdfDocument pdfDoc;
                pdfDoc = new iText.Kernel.Pdf.PdfDocument(pdfReader, pdfWriter);

                int qtPaginas;
                qtPaginas = pdfDoc.GetNumberOfPages();

                // iText numbers pages from 1, hence the inclusive bounds.
                for (int i = 1; i <= qtPaginas; i++) {
                    iText.Kernel.Pdf.PdfPage paginaAtual;
                    paginaAtual = pdfDoc.GetPage(i);
                    {
                        iText.Kernel.Pdf.Canvas.PdfCanvas pdfCanvas = new iText.Kernel.Pdf.Canvas.PdfCanvas(paginaAtual);

                        iText.Kernel.Geom.Rectangle areaRetanguloAssinatura;
                        // The rectangle takes the x and y of its lower-left corner plus width and
                        // height. posicaoY is therefore the bottom edge, measured up from the page
                        // bottom.
                        areaRetanguloAssinatura = new iText.Kernel.Geom.Rectangle(posicaoX, posicaoY, largura, altura);

                        pdfCanvas.Rectangle(areaRetanguloAssinatura);

                        iText.Layout.Canvas canvasAssinatura;
                        // The layout canvas confines the paragraph to the rectangle. Closing it on
                        // each page finishes that page's drawing before the next one starts.
                        canvasAssinatura = new iText.Layout.Canvas(pdfCanvas, areaRetanguloAssinatura);

                        iText.Layout.Element.Paragraph assinaturaTextoParagrafo = new iText.Layout.Element.Paragraph().Add(textoNovo).SetFontSize(5);
                        canvasAssinatura.Add(assinaturaTextoParagrafo);
                        canvasAssinatura.Close();

                    }
                }

                // Closing the document writes the destination. The reader and writer are also
                // closed in finally, which covers the error path.
                pdfDoc.Close();
                pdfReader.Close();
            }
            catch (Exception) {
                return false;
            }
            finally {
                pdfReader?.Close();
                pdfWriter?.Close();
            }
            return true;
        }

        /// <summary>
        /// Returns the created PDF paths joined by ";", or a message on failure. Each path is
        /// caminhoSaidaPDF followed by a new GUID and ".pdf", so caminhoSaidaPDF acts as a prefix
        /// rather than a file name.
        /// </summary>
        public string ImagensParaPDF(string[] listaImagens, string caminhoSaidaPDF, bool unificarImagens = false) {
            iText.Layout.Document doc;
            iText.Layout.Element.Image img;

            string arquivoTemporario = string.Empty;
            string listaArquivos = string.Empty;

            try {
                if (listaImagens.Length == 0) return "Lista de PDF vazia!";
                if (caminhoSaidaPDF.Equals(""))
                    return "Caminho do arquivo final inválido";

                System.Collections.ArrayList alImgNames = this.GetImageFiles(listaImagens);
                arquivoTemporario = caminhoSaidaPDF + Guid.NewGuid().ToString() + ".pdf";

                // A first document is opened before the loop. It receives the first image, or
                // every image when unificarImagens is set.
                doc = new iText.Layout.Document(new iText.Kernel.Pdf.PdfDocument(new iText.Kernel.Pdf.PdfWriter(arquivoTemporario)));

                if (alImgNames.Count > 0) {
                    foreach (Object img_fo in alImgNames) {

                        // Every image after the first gets a new document, a repeated path too.
                        if (!unificarImagens && listaArquivos.Length > 0) {
                            arquivoTemporario = caminhoSaidaPDF + Guid.NewGuid().ToString() + ".pdf";
                            doc = new iText.Layout.Document(new iText.Kernel.Pdf.PdfDocument(new iText.Kernel.Pdf.PdfWriter(arquivoTemporario)));
                        }

                        img = new iText.Layout.Element.Image(iText.IO.Image.ImageDataFactory.Create(img_fo.ToString()));
                        doc.Add(img);

                        // Without unificarImagens, each document is closed right after its single
                        // image and its path is recorded. Two images with prefix p give
                        // "p<g1>.pdf;p<g2>.pdf".
                        if (!unificarImagens) {
                            doc.Close();
                            listaArquivos = listaArquivos + arquivoTemporario + ";";
                        }
                    }

                    // With unificarImagens, the one shared document is closed after all images,
                    // which yields a single path.
                    if (unificarImagens) {
                        doc.Close();
                        listaArquivos = listaArquivos + arquivoTemporario + ";";
                    }
                } else {
                    return "Erro, Imagens não encontradas.";
                }

                //removendo o ultimo caracter da string
                if (listaArquivos.Length > 0)
                    listaArquivos = listaArquivos.Substring(0, listaArquivos.Length - 1);

            } catch (Exception ex) {
                return "Erro ao converter imagens: " + ex.Message;
            }

            return listaArquivos;
        }

        /// <summary>
        /// Copies every entry of ImageSource into an ArrayList in order, with no filtering or
        /// existence check. A bad path fails later in ImageDataFactory.Create and comes back as the
        /// conversion error message.
        /// </summary>
        public System.Collections.ArrayList GetImageFiles(string[] ImageSource) {
            System.Collections.ArrayList imgList = new System.Collections.ArrayList();

            string[] dirs = ImageSource;
            imgList.AddRange(dirs);

            return imgList;
        }

        /// <summary>
        /// Forwards all arguments to PdfUtilITextSharp.AddMarcaDagua and returns its result. An
        /// exception becomes false.
        /// </summary>
        public bool AddMarcaDagua(string arquivoPdf,
            string arquivoPdfDestino,
            string texto,
            int angulo,
            int fonteTamanho,
            int red,
            int green,
            int blue) {
            try {
                PdfUtilITextSharp itextutil = new PdfUtilITextSharp();
                return itextutil.AddMarcaDagua(arquivoPdf,
                    arquivoPdfDestino,
                    texto,
                    angulo,
                    fonteTamanho,
                    red,
                    green,
                    blue);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Delegates to ContadorPagina. The value -1 marks a failure and is kept apart from any
        /// real page count.
        /// </summary>
        public int CountPdfPages(string PdfPathName) {
            try {
                return new ContadorPagina().CountPdfPages(PdfPathName);
            } catch (Exception) {
                return -1;
            }
        }

        /// <summary>
        /// Opens the file with the iTextSharp reader. An empty string means it parsed and has at
        /// least one page; any other result is an "Erro" text.
        /// </summary>
        public string ValidaPdf(string PdfPathName) {
            try {
                using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(PdfPathName)) {
                    if (reader.NumberOfPages > 0) return "";
                    return "Erro: PDF sem paginas";
                }
            } catch (Exception ex) {
                return "Erro: " + ex.Message;
            }
        }


        /// <summary>
        /// Reads the text of page 1 as lines and returns JSON with protocolo and lote. Nothing here
        /// catches exceptions, so text with too few lines makes the index reads throw to the
        /// caller.
        /// </summary>
        public string GetProtocolNumber(string pdfPath) {
            iText.Kernel.Pdf.Canvas.Parser.Listener.ITextExtractionStrategy its = new iText.Kernel.Pdf.Canvas.Parser.Listener.SimpleTextExtractionStrategy();


            iText.Kernel.Pdf.PdfReader pdfRead = new iText.Kernel.Pdf.PdfReader(pdfPath);

            iText.Kernel.Pdf.PdfDocument pdfDoc = new iText.Kernel.Pdf.PdfDocument(pdfRead);
            string currentPageText = iText.Kernel.Pdf.Canvas.Parser.PdfTextExtractor.GetTextFromPage(pdfDoc.GetPage(1), its);
            pdfDoc.Close();

            string[] linhas = currentPageText.Split('\n');

            string protocolo = linhas[2];

            // lote is taken whole from the third line (index 2).
            string loteNro = linhas[2];

            if (linhas[0] != "Guia de Remessa de Documentos - GRD" && linhas[1] != "(Orizon)" && linhas[4] != "Nº do Lote") {
                return "Erro ao identificar protocolo: arquivo diferente do padrão";
            } else if (!Regex.IsMatch(linhas[3], "\\d_")) {
                return "Erro ao identificar protocolo: protocolo diferente do padrão";
            } else {
                protocolo = linhas[3].Split('_')[0];
            }

            // The JSON is built by concatenation, for example {"protocolo":"12345","lote":"..."},
            // with the values inserted as read.
            return "{\"protocolo\":\"" + protocolo + "\",\"lote\":\"" + loteNro + "\"}";
        }

    }
}
