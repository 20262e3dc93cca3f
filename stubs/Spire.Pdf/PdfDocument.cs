// Stand-in for Spire.Pdf (PdfDocument, Graphics.PdfImageType): pages are rendered by Debian's gs program.
using System.Drawing;
using Spire.Pdf.Graphics;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        string path;

        public void LoadFromFile(string fileName) { path = fileName; }

        // pageIndex counts from 0.
        public Image SaveAsImage(int pageIndex, PdfImageType type, int dpiX, int dpiY) => Gs.Render("gs", path, pageIndex + 1, dpiX, dpiY);

        public void Close() { }
    }
}

namespace Spire.Pdf.Graphics
{
    public enum PdfImageType { Bitmap }
}
