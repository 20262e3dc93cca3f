// Stand-in for iTextSharp 5 (iTextSharp.text, iTextSharp.text.pdf): PDFs are read, stamped and saved with PDFsharp.
// Coordinates are PDF points from the page's lower-left corner, as in iTextSharp.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using StandIn;

namespace iTextSharp.text
{
    public class Font
    {
        internal readonly XFont X;
        internal Font(string name, float size) { LiberationFonts.Use(); X = new XFont(name, size); }
    }

    public static class FontFactory
    {
        public static Font GetFont(string fontname, float size) => new Font(fontname, size);
    }

    public class BaseColor
    {
        public static readonly BaseColor WHITE = new BaseColor(255, 255, 255);
        public static readonly BaseColor BLACK = new BaseColor(0, 0, 0);
        internal readonly XColor X;
        public BaseColor(int red, int green, int blue) { X = XColor.FromArgb(red, green, blue); }
    }

    public class Phrase
    {
        internal readonly string Text;
        internal readonly Font Font;
        public Phrase(string str, Font font) { Text = str; Font = font; }
    }

    public static class Element
    {
        public const int ALIGN_CENTER = 1;
        public const int ALIGN_RIGHT = 2;
    }

    public class Rectangle
    {
        public float Width { get; }
        public float Height { get; }
        internal Rectangle(float width, float height) { Width = width; Height = height; }
    }
}

namespace iTextSharp.text.pdf
{
    public class PdfReader : IDisposable
    {
        // Lets PdfStamper modify a file with an owner password without it.
        public static bool unethicalreading;
        internal readonly byte[] Bytes;
        readonly PdfSharp.Pdf.PdfDocument doc;

        public PdfReader(byte[] pdfIn) { Bytes = pdfIn; doc = PdfFiles.Read(pdfIn); }
        public PdfReader(string filename) : this(File.ReadAllBytes(filename)) { }

        public int NumberOfPages => doc.PageCount;

        public Rectangle GetPageSize(int index)
        {
            var page = doc.Pages[index - 1];
            return new Rectangle((float)page.Width.Point, (float)page.Height.Point);
        }

        public void Dispose() => doc.Dispose();
    }

    /// <summary>Writes the stamped PDF into the stream when disposed.</summary>
    public class PdfStamper : IDisposable
    {
        readonly PdfSharp.Pdf.PdfDocument doc;
        readonly Stream os;

        public PdfStamper(PdfReader reader, Stream os)
        {
            doc = PdfFiles.Modify(reader.Bytes, PdfReader.unethicalreading);
            this.os = os;
        }

        public PdfContentByte GetOverContent(int pageNum) => new PdfContentByte(doc.Pages[pageNum - 1]);

        public void Dispose() => doc.Save(os, false);
    }

    public class PdfContentByte
    {
        readonly PdfSharp.Pdf.PdfPage page;
        readonly List<XRect> path = new List<XRect>();
        internal XColor FillColor = XColors.Black;

        internal PdfContentByte(PdfSharp.Pdf.PdfPage page) { this.page = page; }

        // An operation draws a point (x, y) at (x, top - y) of the XGraphics, whose y grows downwards.
        internal void Draw(Action<XGraphics, double> op)
        {
            using (var g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append)) op(g, page.Height.Point);
        }

        public void SetColorFill(BaseColor color) { FillColor = color.X; }
        public void Rectangle(float x, float y, float w, float h) { path.Add(new XRect(x, y, w, h)); }

        public void Fill()
        {
            var brush = new XSolidBrush(FillColor);
            var rects = path.ToArray();
            path.Clear();
            Draw((g, top) => { foreach (var r in rects) g.DrawRectangle(brush, r.X, top - r.Y - r.Height, r.Width, r.Height); });
        }
    }

    public static class ColumnText
    {
        /// <summary>Draws the phrase in the canvas's fill colour, its baseline through (x, y), turned by rotation degrees about that point.</summary>
        public static void ShowTextAligned(PdfContentByte canvas, int alignment, Phrase phrase, float x, float y, float rotation)
        {
            var brush = new XSolidBrush(canvas.FillColor);
            canvas.Draw((g, top) =>
            {
                double width = g.MeasureString(phrase.Text, phrase.Font.X).Width;
                g.TranslateTransform(x, top - y);
                g.RotateTransform(-rotation);
                // Left (0) starts at x, centre (1) is centred on it, right (2) ends at it.
                g.DrawString(phrase.Text, phrase.Font.X, brush, -width * alignment / 2, 0);
            });
        }
    }
}
