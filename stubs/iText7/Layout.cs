// Stand-in for iText 7 (iText.Layout, iText.IO.Image): paragraphs wrapped to their box and images placed on pages, drawn with PDFsharp.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;
using StandIn;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout.Element;
using iText.Layout.Properties;

namespace iText.Layout.Properties
{
    public enum TextAlignment { LEFT }

    public enum VerticalAlignment { BOTTOM }
}

namespace iText.IO.Image
{
    public class ImageData
    {
        internal readonly XImage X;
        internal ImageData(XImage x) { X = x; }
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(string filename) => new ImageData(XImage.FromFile(filename));
    }
}

namespace iText.Layout.Element
{
    public class Image
    {
        internal readonly XImage X;
        public Image(ImageData img) { X = img.X; }
    }

    public class Paragraph
    {
        string text;
        string font = "Helvetica";
        float size = 12;
        Color color = ColorConstants.BLACK;
        bool bottom;
        double angle;
        internal int Page;
        internal float X, Y, Width;

        public Paragraph() : this("") { }
        public Paragraph(string text) { this.text = text; }
        public Paragraph Add(string text) { this.text += text; return this; }
        public Paragraph SetFont(PdfFont font) { this.font = font.Name; return this; }
        public Paragraph SetFontSize(float fontSize) { size = fontSize; return this; }
        public Paragraph SetFontColor(Color fontColor) { color = fontColor; return this; }
        // LEFT is the only alignment the callers ask for, and the one drawn.
        public Paragraph SetTextAlignment(TextAlignment alignment) => this;
        public Paragraph SetVerticalAlignment(VerticalAlignment alignment) { bottom = true; return this; }
        public Paragraph SetFixedPosition(int pageNumber, float left, float bottom, float width) { Page = pageNumber; X = left; Y = bottom; Width = width; return this; }
        public Paragraph SetRotationAngle(double radAngle) { angle = radAngle; return this; }

        /// <summary>
        /// Draws the text wrapped to width, the lower-left corner of its box at (x, y), or its top at boxTop unless aligned to the bottom.
        /// A rotated box turns about that corner and is moved back so that it still lies above and to the right of (x, y).
        /// </summary>
        internal void Draw(XGraphics g, double left, double top, double x, double y, double width, double? boxTop)
        {
            LiberationFonts.Use();
            var f = new XFont(font, size);
            var lines = new List<string>();
            foreach (var part in text.Split('\n'))
            {
                var line = "";
                foreach (var word in part.Split(' '))
                {
                    var longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && g.MeasureString(longer, f).Width > width) { lines.Add(line); line = word; }
                    else line = longer;
                }
                lines.Add(line);
            }
            double lead = size * 1.2, h = lines.Count * lead, c = Math.Cos(angle), s = Math.Sin(angle);
            if (boxTop != null && !bottom) y = boxTop.Value - h;
            double dx = -Math.Min(Math.Min(0, width * c), Math.Min(-h * s, width * c - h * s));
            double dy = -Math.Min(Math.Min(0, width * s), Math.Min(h * c, width * s + h * c));
            var state = g.Save();
            g.TranslateTransform(left + x + dx, top - y - dy);
            g.RotateTransform(-angle * 180 / Math.PI);
            var brush = new XSolidBrush(color.X);
            for (int i = 0; i < lines.Count; i++)
                if (lines[i].Length > 0) g.DrawString(lines[i], f, brush, 0, -h + i * lead + size);
            g.Restore(state);
        }
    }
}

namespace iText.Layout
{
    /// <summary>Lays paragraphs out inside a box of a page or form canvas.</summary>
    public class Canvas
    {
        readonly PdfCanvas canvas;
        readonly Rectangle box;

        public Canvas(PdfCanvas pdfCanvas, Rectangle rootArea) { canvas = pdfCanvas; box = rootArea; }
        public Canvas(PdfCanvas pdfCanvas, PdfDocument pdfDocument, Rectangle rootArea) : this(pdfCanvas, rootArea) { }

        public Canvas Add(Paragraph element)
        {
            canvas.Draw((g, left, top) => element.Draw(g, left, top, box.X, box.Y, box.W, box.Y + box.H));
            return this;
        }

        public void Close() { }
    }

    /// <summary>Paragraphs go where SetFixedPosition puts them; images flow down the pages inside 36 pt margins, a new page when one does not fit.</summary>
    public class Document
    {
        readonly PdfDocument pdf;
        double y;

        public Document(PdfDocument pdfDoc) { pdf = pdfDoc; }
        public PdfDocument GetPdfDocument() => pdf;

        public Document Add(Paragraph element)
        {
            new PdfCanvas(pdf.GetPage(element.Page)).Draw((g, left, top) => element.Draw(g, left, top, element.X, element.Y, element.Width, null));
            return this;
        }

        public Document Add(Image image)
        {
            double w = image.X.PointWidth, h = image.X.PointHeight;
            if (pdf.GetNumberOfPages() == 0 || y - h < 36) y = pdf.Doc.AddPage().Height.Point - 36;
            y -= h;
            double bottom = y;
            new PdfCanvas(pdf.GetLastPage()).Draw((g, left, top) => g.DrawImage(image.X, left + 36, top - bottom - h, w, h));
            return this;
        }

        public void Close() => pdf.Close();
    }
}
