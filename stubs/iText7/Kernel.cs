// Stand-in for iText 7 (iText.Kernel): PDFs are read, stamped, merged and saved with PDFsharp; page text is extracted with PdfPig.
// Coordinates are PDF points from the page's lower-left corner, as in iText.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using StandIn;
using iText.Kernel.Colors;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Parser.Listener;
using iText.Kernel.Pdf.Xobject;

namespace iText.Kernel.Pdf
{
    public class PdfReader
    {
        internal readonly byte[] Bytes;
        internal bool Unethical;
        public PdfReader(string filename) { Bytes = File.ReadAllBytes(filename); }
        // Lets a file with an owner password be stamped without it.
        public void SetUnethicalReading(bool unethicalReading) { Unethical = unethicalReading; }
        public void Close() { }
    }

    public class WriterProperties { }

    public class PdfWriter
    {
        internal readonly Stream Stream;
        public PdfWriter(string filename) { Stream = File.Create(filename); }
        public PdfWriter(string filename, WriterProperties properties) : this(filename) { }
        public void Close() { Stream.Dispose(); }
    }

    /// <summary>With a reader only it is read; with a writer only it is new; with both, the reader's pages are stamped into the writer's file.</summary>
    public class PdfDocument : IDisposable
    {
        internal readonly PdfSharp.Pdf.PdfDocument Doc;
        internal readonly byte[] Bytes;
        readonly PdfWriter writer;
        bool closed;

        public PdfDocument(PdfReader reader) : this(reader, null) { }
        public PdfDocument(PdfWriter writer) { this.writer = writer; Doc = new PdfSharp.Pdf.PdfDocument(); }
        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            Bytes = reader.Bytes;
            this.writer = writer;
            // A document only read opens in Import mode, from which PdfMerger can copy pages.
            Doc = writer == null ? PdfFiles.Read(Bytes) : PdfFiles.Modify(Bytes, reader.Unethical);
        }

        public int GetNumberOfPages() => Doc.PageCount;
        public PdfPage GetPage(int pageNum) => new PdfPage(this, pageNum);
        public PdfPage GetLastPage() => GetPage(Doc.PageCount);
        // iText's default page size is A4, whatever the pages hold.
        public PageSize GetDefaultPageSize() => PageSize.A4;
        public PdfDocumentInfo GetDocumentInfo() => new PdfDocumentInfo(Doc.Info);

        // PDFsharp refuses to save a document with no pages, as iText does.
        public void Close()
        {
            if (closed) return;
            closed = true;
            if (writer == null) return;
            Doc.Save(writer.Stream, false);
            writer.Close();
        }

        public void Dispose() => Close();
    }

    public class PdfPage
    {
        internal readonly PdfDocument Owner;
        internal readonly int Number;
        internal PdfPage(PdfDocument owner, int number) { Owner = owner; Number = number; }
        internal PdfSharp.Pdf.PdfPage Page => Owner.Doc.Pages[Number - 1];
        public Rectangle GetPageSize() => new Rectangle(0, 0, (float)Page.Width.Point, (float)Page.Height.Point);
    }

    public class PdfDocumentInfo
    {
        readonly PdfSharp.Pdf.PdfDocumentInformation info;
        internal PdfDocumentInfo(PdfSharp.Pdf.PdfDocumentInformation info) { this.info = info; }
        public string GetMoreInfo(string key) => info.Elements.ContainsKey("/" + key) ? info.Elements.GetString("/" + key) : null;
    }
}

namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        internal readonly float X, Y, W, H;
        public Rectangle(float x, float y, float width, float height) { X = x; Y = y; W = width; H = height; }
        public float GetWidth() => W;
        public float GetHeight() => H;
    }

    public class PageSize : Rectangle
    {
        internal static readonly PageSize A4 = new PageSize(595, 842);
        PageSize(float width, float height) : base(0, 0, width, height) { }
    }
}

namespace iText.Kernel.Colors
{
    public class Color
    {
        internal readonly XColor X;
        internal Color(int r, int g, int b) { X = XColor.FromArgb(r, g, b); }
    }

    public class DeviceRgb : Color
    {
        public static readonly Color BLACK = new DeviceRgb(0, 0, 0);
        DeviceRgb(int r, int g, int b) : base(r, g, b) { }
    }

    public static class ColorConstants
    {
        public static readonly Color BLACK = DeviceRgb.BLACK;
        public static readonly Color WHITE = new Color(255, 255, 255);
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal readonly string Name;
        internal PdfFont(string name) { Name = name; }
    }

    public static class PdfFontFactory
    {
        public static PdfFont CreateFont(string fontProgram) => new PdfFont(fontProgram);
    }
}

namespace iText.Kernel.Pdf.Xobject
{
    /// <summary>Keeps its drawing until it is placed on a page (not clipped to its box).</summary>
    public class PdfFormXObject
    {
        internal readonly List<Action<XGraphics, double, double>> Ops = new List<Action<XGraphics, double, double>>();
        public PdfFormXObject(Rectangle bBox) { }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        readonly PdfSharp.Pdf.PdfPage page;
        readonly PdfFormXObject form;
        readonly List<Rectangle> path = new List<Rectangle>();
        XColor fill = XColors.Black;

        public PdfCanvas(PdfPage page) { this.page = page.Page; }
        public PdfCanvas(PdfFormXObject form, PdfDocument document) { this.form = form; }

        // An operation draws a point (x, y) at (left + x, top - y) of the XGraphics, whose y grows downwards.
        internal void Draw(Action<XGraphics, double, double> op)
        {
            if (form != null) { form.Ops.Add(op); return; }
            using (var g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append)) op(g, 0, page.Height.Point);
        }

        public PdfCanvas SetFillColor(Color color) { fill = color.X; return this; }
        public PdfCanvas Rectangle(float x, float y, float width, float height) => Rectangle(new Rectangle(x, y, width, height));
        public PdfCanvas Rectangle(Rectangle rectangle) { path.Add(rectangle); return this; }

        public PdfCanvas Fill()
        {
            var brush = new XSolidBrush(fill);
            var rects = path.ToArray();
            path.Clear();
            Draw((g, left, top) => { foreach (var r in rects) g.DrawRectangle(brush, left + r.X, top - r.Y - r.H, r.W, r.H); });
            return this;
        }

        public PdfCanvas AddXObjectAt(PdfFormXObject xObject, float x, float y)
        {
            Draw((g, left, top) => { foreach (var op in xObject.Ops) op(g, left + x, top - y); });
            return this;
        }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser.Listener
{
    public interface ITextExtractionStrategy { }

    public class SimpleTextExtractionStrategy : ITextExtractionStrategy { }
}

namespace iText.Kernel.Pdf.Canvas.Parser
{
    public static class PdfTextExtractor
    {
        /// <summary>One '\n'-separated line per text line of the page, top to bottom, words left to right.</summary>
        public static string GetTextFromPage(PdfPage page, ITextExtractionStrategy strategy)
        {
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(page.Owner.Bytes))
                return string.Join("\n", doc.GetPage(page.Number).GetWords()
                    .GroupBy(w => Math.Round(w.Letters[0].StartBaseLine.Y))
                    .OrderByDescending(l => l.Key)
                    .Select(l => string.Join(" ", l.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text))));
        }
    }
}

namespace iText.Kernel.Utils
{
    public class PdfMerger
    {
        readonly PdfDocument destination;
        public PdfMerger(PdfDocument pdfDocument) { destination = pdfDocument; }

        public PdfMerger Merge(PdfDocument from, int fromPage, int toPage)
        {
            for (int i = fromPage; i <= toPage; i++) destination.Doc.AddPage(from.Doc.Pages[i - 1]);
            return this;
        }
    }
}
