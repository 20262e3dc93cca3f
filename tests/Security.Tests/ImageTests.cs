/*
 * Runs BarCode, SmartQrCode and ConvertPdfPageToImage on files in the folder TestEnv.Enter
 * returns, and checks each result by reading the picture back: ZXing decodes the codes, and Bitmap
 * reports size, format and pixels. QrPng makes a known QR picture that is then used as a camera
 * frame or as base64 input. Pdf builds a two-page document with black squares at known points, so
 * Black can test pixels of the rendered pages. LerQrCode runs a WinForms timer inside the dialog's
 * own modal loop so that it can press the capture button or close the dialog.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using AplGen;
using PdfSharp.Drawing;
using SyreVia;
using Xunit;
using ZXing;

namespace Security.Tests
{
    // S16-S19, S21: barcodes, QR codes, the camera dialog (needs an X display: DISPLAY, e.g. Xvfb) and PDF pages as pictures (gs).
    public class ImageTests
    {
        /// <summary>
        /// Returns null when ZXing finds no code, so a comparison with an expected text fails
        /// instead of throwing.
        /// </summary>
        static string Decode(string file)
        {
            using (var bitmap = new Bitmap(file))
                return new BarcodeReader().Decode(bitmap)?.Text;
        }

        /// <summary>
        /// Makes a 200 × 200 pixel QR code of the text and saves it as PNG. It returns the path so
        /// the call can be passed straight into another one.
        /// </summary>
        static string QrPng(string text, string file)
        {
            var writer = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200 } };
            writer.Write(text).Save(file, ImageFormat.Png);
            return file;
        }

        [Fact]
        public void GerarQRCodeAndGerarCodBarraWriteCodesThatDecode()
        {
            string dir = TestEnv.Enter();
            var barCode = new BarCode();
            // Sizes 100, 150 and so on up to 500 give nine pictures. Each one must be exactly size
            // × size and decode to its own text.
            for (int size = 100; size <= 500; size += 50)
            {
                string file = Path.Combine(dir, barCode.GerarQRCode("S16 QR " + size, size));
                using (var bitmap = new Bitmap(file))
                    Assert.Equal(new Size(size, size), bitmap.Size);
                Assert.Equal("S16 QR " + size, Decode(file));
            }
            // 120 is not one of the loop's steps, and GerarQRCode must reject it with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => barCode.GerarQRCode("S16 QR 120", 120));
            string bar = Path.Combine(dir, "bar.bmp");
            Assert.True(barCode.GerarCodBarra(bar, "7891234567895"));
            Assert.Equal("7891234567895", Decode(bar));
            // The "missing" subfolder is never created, so the bitmap cannot be written there and
            // GerarCodBarra returns false rather than throwing.
            Assert.False(barCode.GerarCodBarra(Path.Combine(dir, "missing", "bar.bmp"), "1"));
        }

        // Clicks "Capturar" (or closes the dialog) from a timer that runs in the dialog's message loop; closes it after 20 s at the latest.
        static string LerQrCode(bool capture)
        {
            // ticks only counts ticks seen while the dialog is open. When capturing, the first
            // such tick presses Capturar, and the 100th tick (100 × 200 ms = 20 s) closes the
            // dialog. Without capture, the first open tick closes it.
            int ticks = 0;
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    Form form = Application.OpenForms.OfType<QrCodeReader>().FirstOrDefault();
                    if (form != null && ++ticks == 1 && capture)
                        ((Button)form.Controls["btnCapturar"]).PerformClick();
                    else if (form != null && (!capture || ticks == 100))
                        form.Close();
                };
                timer.Start();
                // The timer is disposed only after LerQrCode returns, so its ticks keep firing for
                // as long as the dialog is shown.
                return new BarCode().LerQrCode();
            }
        }

        [Fact]
        public void LerQrCodeReturnsTheCodeTheCameraSees()
        {
            string dir = TestEnv.Enter();
            try
            {
                // The variable names the picture the reader should see. Capturing must return that
                // picture's text and leave no QrCodeReader open.
                Environment.SetEnvironmentVariable("SECURITY_CAMERA_IMAGE", QrPng("S17 camera", Path.Combine(dir, "camera.png")));
                Assert.Equal("S17 camera", LerQrCode(true));
                Assert.Empty(Application.OpenForms.OfType<QrCodeReader>());
                Environment.SetEnvironmentVariable("SECURITY_CAMERA_IMAGE", null);
                // With the variable cleared and the dialog closed without a capture, the result is
                // an empty string, not null.
                Assert.Equal("", LerQrCode(false));
            }
            finally { Environment.SetEnvironmentVariable("SECURITY_CAMERA_IMAGE", null); }
        }

        [Fact]
        public void LerQRCodeDecodesBase64Pictures()
        {
            string dir = TestEnv.Enter();
            // Text that is not base64 gives an empty result and an error starting with -1.
            var qr = new SmartQrCode { Base64String = "not base64!" };
            Assert.Equal("", qr.LerQRCode());
            Assert.StartsWith("-1", qr.Erro);
            // The spaces around the text are encoded into the QR, yet the result comes back
            // trimmed, and a success resets Erro to empty.
            qr.Base64String = Convert.ToBase64String(File.ReadAllBytes(QrPng(" S18 text ", Path.Combine(dir, "qr.png"))));
            Assert.Equal("S18 text", qr.LerQRCode());
            Assert.Equal("", qr.Erro);
            // A blank 50 × 50 PNG is valid base64 but holds no code, so it gives the decoding
            // error message.
            using (var blank = new Bitmap(50, 50))
            {
                blank.Save(Path.Combine(dir, "blank.png"), ImageFormat.Png);
                qr.Base64String = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, "blank.png")));
            }
            Assert.Equal("", qr.LerQRCode());
            Assert.Equal("Erro ao decodificar a imagem.", qr.Erro);
        }

        [Fact]
        public void MontarQrCodeWritesTheCodeAboveTheSecretCode()
        {
            string file = Path.Combine(TestEnv.Enter(), "final.bmp");
            Assert.True(new SmartQrCode().MontarQrCode("S19 text", 200, file, 1234567));
            using (var bitmap = new Bitmap(file))
            {
                // The QR keeps its 200-pixel width, and the picture is 40 pixels taller to hold
                // the secret code. It is saved as BMP, and the QR in it still decodes.
                Assert.Equal(new Size(200, 240), bitmap.Size);
                Assert.Equal(ImageFormat.Bmp, bitmap.RawFormat);
            }
            Assert.Equal("S19 text", Decode(file));
        }

        // Two pages of 2 x 3 inches, each with a black square an inch wide: page 1 at (0.5", 0.5"), page 2 at (1", 0.5").
        static string Pdf(string file)
        {
            var document = new PdfSharp.Pdf.PdfDocument();
            for (int i = 0; i < 2; i++)
            {
                var page = document.AddPage();
                page.Width = XUnit.FromPoint(144);
                page.Height = XUnit.FromPoint(216);
                using (var g = XGraphics.FromPdfPage(page))
                    g.DrawRectangle(XBrushes.Black, 36 + 36 * i, 36, 36, 36);
            }
            document.Save(file);
            return file;
        }

        /// <summary>
        /// A pixel whose brightness is under 0.1 on the 0 to 1 scale counts as black.
        /// </summary>
        static bool Black(Bitmap bitmap, int x, int y) => bitmap.GetPixel(x, y).GetBrightness() < 0.1;

        [Fact]
        public void ConvertPdfPageToImageRendersPages()
        {
            string dir = TestEnv.Enter();
            string pdf = Pdf(Path.Combine(dir, "doc.pdf"));
            var convert = new ConvertPdfPageToImage();
            Assert.Equal(2, convert.GetPageCount(pdf));

            // Index 1 is the second page, written as doc-1.png beside the PDF. 1000 × 1500 pixels
            // is 2 × 3 inches at 500 pixels per inch, so that page's square, at 72 to 108 points
            // across and 36 to 72 down, fills pixels 500 to 750 across and 250 to 500 down. That
            // square covers (600, 300), while (300, 300) stays white.
            string png = convert.ToImage(pdf, 1);
            Assert.Equal(Path.Combine(dir, "doc-1.png"), png);
            using (var bitmap = new Bitmap(png))
            {
                Assert.Equal(ImageFormat.Png, bitmap.RawFormat);
                Assert.Equal(new Size(1000, 1500), bitmap.Size);
                Assert.True(Black(bitmap, 600, 300) && !Black(bitmap, 300, 300));
            }
            // Cropping page 0 writes doc-0cr.png and leaves no doc-0.png behind. 1500 − 1270 = 230
            // rows are cut. For (300, 70) to be black and (300, 300) to be white, more than 200 of
            // those rows must come off the top, above the square that starts at row 250.
            png = convert.ToImage(pdf, 0, true);
            Assert.Equal(Path.Combine(dir, "doc-0cr.png"), png);
            Assert.False(File.Exists(Path.Combine(dir, "doc-0.png")));
            using (var bitmap = new Bitmap(png))
            {
                Assert.Equal(new Size(1000, 1270), bitmap.Size);
                Assert.True(Black(bitmap, 300, 70) && !Black(bitmap, 300, 300));
            }
            // A missing picture gives back its own path, while a missing PDF must throw.
            Assert.Equal(Path.Combine(dir, "none.png"), convert.CortarImagem(Path.Combine(dir, "none.png"), 10));
            Assert.ThrowsAny<Exception>(() => convert.ToImage(Path.Combine(dir, "none.pdf"), 0));

            // The zip name is taken relative to the PDF's folder. Pages go in as doc-1.jpg and
            // doc-2.jpg at 600 × 900, which is 300 pixels per inch, and the JPEGs made on the way
            // must not stay in the folder.
            string zip = convert.PdfToImageZip(pdf, "pages.zip");
            Assert.Equal(Path.Combine(dir, "pages.zip"), zip);
            using (var archive = new ZipArchive(File.OpenRead(zip)))
            {
                Assert.Equal(new[] { "doc-1.jpg", "doc-2.jpg" }, archive.Entries.Select(e => e.Name));
                foreach (var entry in archive.Entries)
                {
                    var bytes = new MemoryStream();
                    using (var stream = entry.Open())
                        stream.CopyTo(bytes);
                    using (var jpeg = new Bitmap(bytes))
                        Assert.True(ImageFormat.Jpeg.Equals(jpeg.RawFormat) && jpeg.Size == new Size(600, 900));
                }
            }
            Assert.Empty(Directory.GetFiles(dir, "*.jpg"));
        }
    }
}
