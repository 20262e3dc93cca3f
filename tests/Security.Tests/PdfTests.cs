/*
 * Builds PDFs with PDFsharp, runs ContadorPagina, PdfUtil, VelvibexAssinadorSoluti and
 * VelvibexAssinadorBry on them, and reads the results back with PdfPig: text in reading order,
 * word and letter positions, letter colours and image counts. Signed builds a one-page PDF with a
 * detached CMS signature by hand. It saves the file with placeholder /ByteRange and /Contents,
 * patches the real offsets in place, signs every byte outside /Contents with BouncyCastle and
 * writes the hex signature into the gap. PdfPig coordinates are in points, with y rising from the
 * bottom of the page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using AplGen;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Utilities.Encoders;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using SyreVia;
using UglyToad.PdfPig.Content;
using Xunit;

namespace Security.Tests
{
    // S20, S23-S29, S32: the PDF jobs of ContadorPagina, PdfUtil and VelvibexAssinadorSoluti (through the iText stand-ins).
    public class PdfTests
    {
        const string Signer = "FULANO DE TAL";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes into a fresh folder.
        /// </summary>
        readonly string dir = TestEnv.Enter();
        readonly PdfUtil util = new PdfUtil();

        // PDFsharp needs a font resolver on Linux to draw the test's own text.
        class Fonts : IFontResolver
        {
            /// <summary>
            /// Every family and style maps to the one regular face, read from the Liberation fonts
            /// folder by file name.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string family, bool bold, bool italic) => new FontResolverInfo("LiberationSans-Regular");
            public byte[] GetFont(string face) => File.ReadAllBytes("/usr/share/fonts/truetype/liberation/" + face + ".ttf");
        }

        // A4 pages, each holding its lines of text from the top down.
        string Pdf(string name, params string[][] pages)
        {
            // The resolver is process-wide, so it is only set when none is there yet.
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new Fonts();
            var doc = new PdfDocument();
            // A known Title gives the metadata test a value to read and the tamper test a string
            // to change.
            doc.Info.Title = "ORIGINAL";
            foreach (var lines in pages)
                using (var g = XGraphics.FromPdfPage(doc.AddPage()))
                    for (int i = 0; i < lines.Length; i++) g.DrawString(lines[i], new XFont("Arial", 12), XBrushes.Black, 72, 72 + 20 * i);
            string file = Path.Combine(dir, name);
            doc.Save(file);
            return file;
        }

        static Page[] Pages(string file) => UglyToad.PdfPig.PdfDocument.Open(file).GetPages().ToArray();

        // Each page's words, line by line from the top, left to right.
        static string[] Text(string file) => Pages(file).Select(p => string.Join(" ", p.GetWords()
            .OrderByDescending(w => Math.Round(w.Letters[0].StartBaseLine.Y)).ThenBy(w => w.BoundingBox.Left).Select(w => w.Text))).ToArray();

        /// <summary>
        /// First throws when the page has no word equal to text.
        /// </summary>
        static Word Find(string file, int page, string text) => Pages(file)[page].GetWords().First(w => w.Text == text);

        [Fact]
        public void ContadorPaginaStampsPageNumbers()
        {
            string src = Pdf("a.pdf", new[] { "um" }, new[] { "dois" });
            var contador = new ContadorPagina { PdfPathName = src, NewPdfName = Path.Combine(dir, "b.pdf") };
            contador.AddPagesToPDf();
            // Each page gets "Página n/total" after its own text.
            Assert.Equal(new[] { "um Página 1/2", "dois Página 2/2" }, Text(contador.NewPdfName));
            // Right-aligned so that it ends at x=583 on the baseline y=10.
            var label = Find(contador.NewPdfName, 1, "2/2");
            Assert.InRange(label.BoundingBox.Right, 581, 585);
            Assert.InRange(label.Letters[0].StartBaseLine.Y, 9.5, 10.5);
            Assert.Equal(2, contador.CountPdfPages());
            Assert.Equal(2, contador.CountPdfPages(src));

            contador = new ContadorPagina { PdfPathName = src, NewPdfName = Path.Combine(dir, "c.pdf") };
            // AddTextToPdf writes the same label and returns a flag. Here the label is checked by
            // its left edge, 539 to 542.
            Assert.True(contador.AddTextToPdf());
            Assert.Equal(new[] { "um Página 1/2", "dois Página 2/2" }, Text(contador.NewPdfName));
            Assert.InRange(Find(contador.NewPdfName, 0, "Página").BoundingBox.Left, 539, 542);
            contador.PdfPathName = Path.Combine(dir, "none.pdf");
            // A missing source gives false rather than an exception.
            Assert.False(contador.AddTextToPdf());

            // A file with an owner password is numbered in place all the same.
            var locked = PdfSharp.Pdf.IO.PdfReader.Open(src);
            locked.SecuritySettings.OwnerPassword = "dono";
            locked.Save(src);
            // Without NewPdfName the numbered result replaces the source, which is why src itself
            // is read back.
            new ContadorPagina { PdfPathName = src }.AddPagesToPDf();
            Assert.Equal(new[] { "um Página 1/2", "dois Página 2/2" }, Text(src));
        }

        [Fact]
        public void MergePdfJoinsThePagesInOrder()
        {
            string a = Pdf("a.pdf", new[] { "um" }), b = Pdf("b.pdf", new[] { "dois" }, new[] { "tres" }), final = Path.Combine(dir, "final.pdf");
            // The missing file in the comma-separated list is skipped, the others keep their
            // order, and success returns an empty string.
            Assert.Equal("", util.MergePdf(a + "," + Path.Combine(dir, "none.pdf") + "," + b, final));
            Assert.Equal(new[] { "um", "dois", "tres" }, Text(final));
            Assert.Equal("Lista de PDF vazia!", util.MergePdf("", final));
            Assert.Equal("Nome do arquivo final inválido!", util.MergePdf(a, ""));
            // No input exists: the merged document has no pages and cannot be closed.
            Assert.StartsWith("-3: ", util.MergePdf(Path.Combine(dir, "none.pdf"), final));
        }

        [Fact]
        public void MetadataIsWrittenAndRead()
        {
            string file = Pdf("a.pdf", new[] { "um" });
            // AddMetadata returns SUCESSO and its key reads back. A key that is not there reads as
            // "Vazio", and a missing file gives "ERRO: " followed by the message.
            Assert.Equal("SUCESSO", util.AddMetadata(file, "Autor", "Fulano"));
            Assert.Equal("Fulano", util.GetMetadata(file, "Autor"));
            Assert.Equal("ORIGINAL", util.GetMetadata(file, "Title"));
            Assert.Equal("Vazio", util.GetMetadata(file, "Outro"));
            Assert.StartsWith("ERRO: ", util.GetMetadata(Path.Combine(dir, "none.pdf"), "Autor"));
        }

        // Signed attributes without the signing time, as poppler's pdfsig makes them: the date is then the /M of the signature.
        class NoSigningTime : DefaultSignedAttributeTableGenerator
        {
            /// <summary>
            /// Only SigningTime is dropped from the default signed attributes.
            /// </summary>
            public override Org.BouncyCastle.Asn1.Cms.AttributeTable GetAttributes(IDictionary<CmsAttributeTableParameter, object> parameters) =>
                base.GetAttributes(parameters).Remove(Org.BouncyCastle.Asn1.Cms.CmsAttributes.SigningTime);
        }

        // One page with a signature field whose detached CMS (SHA-256 with RSA, signing time or else the /M date) covers the /ByteRange.
        string Signed(string name, string declared = null)
        {
            string file = Pdf(name, new[] { "Receita" });
            var doc = PdfSharp.Pdf.IO.PdfReader.Open(file);
            var sig = new PdfDictionary(doc);
            sig.Elements["/Type"] = new PdfName("/Sig");
            sig.Elements["/Filter"] = new PdfName("/Adobe.PPKLite");
            sig.Elements["/SubFilter"] = new PdfName("/adbe.pkcs7.detached");
            // The placeholders reserve room for the final values: ten digits for each offset, and
            // 8192 hex digits (4096 bytes) for the CMS.
            sig.Elements["/ByteRange"] = new PdfLiteral("[0 0000000000 0000000000 0000000000]");
            sig.Elements["/Contents"] = new PdfLiteral("<" + new string('0', 8192) + ">");
            // Only the /M variant also leaves SigningTime out of the CMS, so readers must fall
            // back on /M.
            if (declared != null) sig.Elements["/M"] = new PdfString(declared);
            doc.Internals.AddObject(sig);
            var field = new PdfDictionary(doc);
            field.Elements["/FT"] = new PdfName("/Sig");
            field.Elements["/T"] = new PdfString("Assinatura1");
            field.Elements["/V"] = sig.Reference;
            doc.Internals.AddObject(field);
            var form = new PdfDictionary(doc);
            form.Elements["/Fields"] = new PdfArray(doc, field.Reference);
            doc.Internals.Catalog.Elements["/AcroForm"] = form;
            var stream = new MemoryStream();
            doc.Save(stream, false);
            byte[] pdf = stream.ToArray();
            string text = Encoding.ASCII.GetString(pdf);
            // start is the '<' of /Contents and end is one past its '>'. The signed ranges are 0
            // to start and end to the end of the file, and the gap is the whole hex string with
            // its brackets.
            int start = text.IndexOf("<0000"), end = text.IndexOf('>', start) + 1;
            // The real /ByteRange is padded to the 36 characters of its placeholder, so no byte
            // moves and the offsets just computed stay right.
            Encoding.ASCII.GetBytes(("[0 " + start + " " + end + " " + (pdf.Length - end) + "]").PadRight(36)).CopyTo(pdf, text.IndexOf("[0 0000000000"));

            // The subject's CN holds Signer, a colon and digits. Readers are expected to return
            // just Signer as NOME.
            var cert = TestCerts.Make("C=BR, O=ICP-Brasil, CN=" + Signer + ":12345678901");
            var bcCert = DotNetUtilities.FromX509Certificate(cert);
            var gen = new CmsSignedDataGenerator();
            // Signs with a SHA-256 digest and the certificate's RSA key, using the full default
            // attribute table unless a /M date was given.
            gen.AddSigner(DotNetUtilities.GetKeyPair(cert.PrivateKey).Private, bcCert, CmsSignedGenerator.DigestSha256,
                declared == null ? new DefaultSignedAttributeTableGenerator() : new NoSigningTime(), null);
            gen.AddCertificates(CollectionUtilities.CreateStore(new[] { bcCert }));
            // Passing false makes the CMS detached, so the content is not embedded. The signed
            // content is the file with the /Contents gap cut out.
            var cms = gen.Generate(new CmsProcessableByteArray(pdf.Take(start).Concat(pdf.Skip(end)).ToArray()), false).GetEncoded();
            // The hex is written just after '<', and any of the 8192 zeros it does not cover stay
            // as padding inside the brackets.
            Encoding.ASCII.GetBytes(Hex.ToHexString(cms)).CopyTo(pdf, start + 1);
            File.WriteAllBytes(file, pdf);
            return file;
        }

        [Fact]
        public void SolutiReadsAndChecksPdfSignatures()
        {
            string file = Signed("signed.pdf"), tampered = Path.Combine(dir, "tampered.pdf"), plain = Pdf("plain.pdf", new[] { "um" });
            // Changing the Title inside the signed range breaks the digest without changing the
            // file's length.
            File.WriteAllBytes(tampered, Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(File.ReadAllBytes(file)).Replace("(ORIGINAL)", "(ALTERADO)")));
            // Bytes added after the signed range, as an incremental update adds them: no signature covers the file.
            string appended = Path.Combine(dir, "appended.pdf");
            File.WriteAllBytes(appended, File.ReadAllBytes(file).Concat(Encoding.ASCII.GetBytes("% added after signing\n")).ToArray());
            // No signing time in the CMS: the /M date, from its offset to the machine's time zone.
            string declared = Signed("declared.pdf", "D:20260102030405-03'00'");
            // The -03'00' offset puts the declared time three hours behind UTC, so 03:04:05 there
            // is 06:04:05 UTC, which is then shown in local time.
            var when = new DateTime(2026, 1, 2, 6, 4, 5, DateTimeKind.Utc).ToLocalTime();
            var soluti = new VelvibexAssinadorSoluti();
            Assert.Equal(1, soluti.BuscaQuantidadeAssinaturas(file));
            Assert.Equal(0, soluti.BuscaQuantidadeAssinaturas(plain));
            string dado = "";
            // Each tuple holds a file, the field asked for and the expected text. For file, DATA
            // and UTC are compared with now, because its CMS signing time is the moment Signed
            // ran.
            foreach (var (pdf, key, expected) in new[] { (file, "NOME", Signer), (file, "DATA", DateTime.Now.ToString("dd/MM/yyyy")), (file, "UTC", DateTime.Now.ToString("zzz")),
                (file, "ESTADOASSINATURA", "assinatura válida"), (declared, "DATA", when.ToString("dd/MM/yyyy")), (declared, "HORA", when.ToString("HH:mm")), (declared, "UTC", when.ToString("zzz")), (appended, "ESTADOASSINATURA", "assinatura inválida") })
            {
                Assert.True(soluti.BuscaDadosAssinatura(pdf, 0, key, ref dado));
                Assert.Equal(expected, dado);
            }
            soluti.BuscaDadosAssinatura(file, 0, "HORA", ref dado);
            // HORA for a fresh signature must lie within two minutes of now, because the minute
            // may change during the test.
            Assert.True(Math.Abs((DateTime.Now - DateTime.Parse(dado)).TotalMinutes) < 2);
            soluti.BuscaDadosAssinatura(tampered, 0, "ESTADOASSINATURA", ref dado);
            Assert.Equal("assinatura inválida", dado);

            string msg = "";
            // 1 means valid, -1 means tampered or not covering the whole file, and 0 means the
            // file is missing.
            Assert.Equal(1, soluti.ValidarDocumento(file, ref msg));
            Assert.Equal(-1, soluti.ValidarDocumento(tampered, ref msg));
            Assert.Equal(-1, soluti.ValidarDocumento(appended, ref msg));
            Assert.Equal(0, soluti.ValidarDocumento(Path.Combine(dir, "none.pdf"), ref msg));

            var bry = new VelvibexAssinadorBry();
            // With ASSINATURA_SOLUTI, the Bry class gives the same count, name and validation
            // result for the same files.
            Assert.Equal(1, bry.BuscaQuantidadeAssinaturas(file, VelvibexAssinadorBry.ASSINATURA_SOLUTI));
            Assert.True(bry.BuscaDadosAssinatura(file, 0, "NOME", ref dado, VelvibexAssinadorBry.ASSINATURA_SOLUTI));
            Assert.Equal(Signer, dado);
            Assert.Equal(-1, bry.validarDocumento(tampered, ref msg, VelvibexAssinadorBry.ASSINATURA_SOLUTI));
        }

        [Fact]
        public void SignatureFootersAreStamped()
        {
            string file = Signed("signed.pdf"), footer = Path.Combine(dir, "footer.pdf"), rotated = Path.Combine(dir, "rotated.pdf"), stamp = Path.Combine(dir, "stamp.pdf");
            // Read against the checks below, the box starts at x 30, is 500 wide, and has its top
            // at 40 + 60 = 100.
            Assert.True(util.AddRodapeAssinaturaSbis(file, footer, 30, 40, 500, 60, VelvibexAssinadorBry.ASSINATURA_SOLUTI));
            string text = Text(footer)[0];
            Assert.StartsWith("Receita Documento assinado digitalmente de acordo com a ICP - Brasil,", text);
            Assert.Contains("por " + Signer + ", às ", text);
            Assert.EndsWith("Estado da assinatura: assinatura válida.", text);
            // 5 pt text wrapped inside the box from x=30 to 530, its top at y=100.
            var words = Pages(footer)[0].GetWords().Where(w => w.Text != "Receita").ToList();
            Assert.InRange(words.Min(w => w.BoundingBox.Left), 29, 32);
            // A right edge of at most 530 (30 + 500) keeps the text inside the box, and at least
            // 400 shows it wraps across most of the box's width.
            Assert.InRange(words.Max(w => w.BoundingBox.Right), 400, 530);
            Assert.InRange(words.Max(w => w.BoundingBox.Top), 94, 100);

            // The destination cannot be written: the footer is not stamped, and that is told.
            Assert.False(util.AddRodapeAssinaturaSbis(file, Path.Combine(dir, "none", "footer.pdf"), 30, 40, 500, 60, VelvibexAssinadorBry.ASSINATURA_SOLUTI));
            // "S" turns the footer, so every capital D has its baseline climbing inside the column
            // between x 50 and 70.
            Assert.True(util.AddRodapeAssinaturaSbis(file, rotated, 30, 40, 500, 60, VelvibexAssinadorBry.ASSINATURA_SOLUTI, "S"));
            var page = Pages(rotated)[0];
            Assert.Contains("por " + Signer + ", às ", page.Text);
            // Turned 90 degrees: the text climbs from y=30 in a column just right of x=50.
            var letters = page.Letters.Where(l => l.Value == "D").ToList();
            Assert.True(letters.All(l => l.StartBaseLine.X > 50 && l.StartBaseLine.X < 70 && l.EndBaseLine.Y > l.StartBaseLine.Y));

            // An empty string means success, and any other string is an error message, as with the
            // missing source below.
            Assert.Equal("", util.AddCarimboRelatorioPdf(file, stamp, VelvibexAssinadorBry.ASSINATURA_SOLUTI));
            Assert.Contains("MP 2.200 - 2 / 2001. Por: " + Signer + ", às ", Text(stamp)[0]);
            Assert.Contains("Estado da assinatura: Válido.", Text(stamp)[0]);
            Assert.NotEqual("", util.AddCarimboRelatorioPdf(Path.Combine(dir, "none.pdf"), stamp, VelvibexAssinadorBry.ASSINATURA_SOLUTI));
        }

        [Fact]
        public void ImagensParaPdfMakesOneOrManyFiles()
        {
            // Makes two blank pictures, 100 and 60 pixels wide, each 50 pixels high.
            var images = new[] { 100, 60 }.Select(w =>
            {
                string file = Path.Combine(dir, w + ".png");
                using (var bitmap = new Bitmap(w, 50)) bitmap.Save(file, ImageFormat.Png);
                return file;
            }).ToArray();
            // true puts both pictures on one page of one file. Without it, each picture gets its
            // own file, and the paths are joined with ';'.
            string one = util.ImagensParaPDF(images, Path.Combine(dir, "u"), true);
            Assert.DoesNotContain(";", one);
            Assert.Equal(new[] { 2 }, Pages(one).Select(p => p.GetImages().Count()));
            string[] many = util.ImagensParaPDF(images, Path.Combine(dir, "s")).Split(';');
            Assert.Equal(2, many.Length);
            Assert.All(many, f => Assert.Equal(new[] { 1 }, Pages(f).Select(p => p.GetImages().Count())));
            // An empty list gives the empty-list message.
            Assert.Equal("Lista de PDF vazia!", util.ImagensParaPDF(new string[0], dir));
        }

        [Fact]
        public void AddMarcaDaguaWritesOnEveryPage()
        {
            string src = Pdf("a.pdf", new[] { "um" }, new[] { "dois" }), dest = Path.Combine(dir, "marca.pdf");
            // The checks tie 45 to the climbing text and 255, 0, 0 to the pure red found on every
            // capital letter.
            Assert.True(util.AddMarcaDagua(src, dest, "CONFIDENCIAL", 45, 40, 255, 0, 0));
            foreach (var page in Pages(dest))
            {
                Assert.Contains("CONFIDENCIAL", page.Text);
                var letters = page.Letters.Where(l => char.IsUpper(l.Value[0])).ToList();
                Assert.All(letters, l => Assert.Equal((1.0, 0.0, 0.0), l.Color.ToRGBValues()));
                // Centred on the middle of the page, climbing at 45 degrees.
                Assert.InRange(letters.Average(l => l.StartBaseLine.X), 290, 305);
                Assert.InRange(letters.Average(l => l.StartBaseLine.Y), 410, 432);
                // The last capital sits more than 150 points above the first, so the text climbs.
                Assert.True(letters.Last().StartBaseLine.Y - letters.First().StartBaseLine.Y > 150);
            }
            // A missing source gives false.
            Assert.False(util.AddMarcaDagua(Path.Combine(dir, "none.pdf"), dest, "X", 0, 10, 0, 0, 0));
        }

        [Fact]
        public void CountAndValidate()
        {
            string good = Pdf("a.pdf", new[] { "um" }, new[] { "dois" }), broken = Path.Combine(dir, "broken.pdf");
            // The file has a PDF header and no body. Counting it gives -1, and ValidaPdf gives an
            // "Erro: " message, just as for a missing file.
            File.WriteAllText(broken, "%PDF-1.4\nnot really a pdf");
            Assert.Equal(2, util.CountPdfPages(good));
            Assert.Equal(-1, util.CountPdfPages(broken));
            Assert.Equal("", util.ValidaPdf(good));
            Assert.StartsWith("Erro: ", util.ValidaPdf(broken));
            Assert.StartsWith("Erro: ", util.ValidaPdf(Path.Combine(dir, "none.pdf")));
        }

        [Fact]
        public void GetProtocolNumberReadsAGrd()
        {
            // The result is JSON. Here the protocol is the digits before '_' on the fourth line,
            // and the lot is the third line.
            string grd = Pdf("grd.pdf", new[] { "Guia de Remessa de Documentos - GRD", "(Orizon)", "Lote 4567", "98765_ABC", "Nº do Lote" });
            Assert.Equal("{\"protocolo\":\"98765\",\"lote\":\"Lote 4567\"}", util.GetProtocolNumber(grd));
            // A page without such a protocol line gives the protocol error, and a page without the
            // GRD heading gives the file error.
            Assert.Equal("Erro ao identificar protocolo: protocolo diferente do padrão",
                util.GetProtocolNumber(Pdf("b.pdf", new[] { "Guia de Remessa de Documentos - GRD", "(Orizon)", "Lote 4567", "sem protocolo", "Nº do Lote" })));
            Assert.Equal("Erro ao identificar protocolo: arquivo diferente do padrão",
                util.GetProtocolNumber(Pdf("c.pdf", new[] { "Receita", "de", "outro", "1_2", "documento" })));
        }
    }
}
