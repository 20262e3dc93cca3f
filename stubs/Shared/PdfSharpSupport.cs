// PDFsharp support shared by the iText 7 and iTextSharp 5 stand-ins (linked into both projects).
using System.IO;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace StandIn
{
    // PDFsharp finds no system fonts on Linux: every family asked for ("Arial", "Helvetica", ...) is drawn with Debian's
    // Liberation Sans (package fonts-liberation).
    internal class LiberationFonts : IFontResolver
    {
        internal static void Use()
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new LiberationFonts();
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new FontResolverInfo("LiberationSans-" + (bold ? (italic ? "BoldItalic" : "Bold") : (italic ? "Italic" : "Regular")));

        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/liberation/" + faceName + ".ttf");
    }

    internal static class PdfFiles
    {
        internal static PdfDocument Read(byte[] bytes) => PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import);

        // PDFsharp modifies a file with an owner password only when given it; unethical reading copies its pages into a new document instead.
        internal static PdfDocument Modify(byte[] bytes, bool unethical)
        {
            try { return PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify); }
            catch (PdfReaderException) when (unethical)
            {
                var copy = new PdfDocument();
                foreach (var page in Read(bytes).Pages) copy.AddPage(page);
                return copy;
            }
        }
    }
}
