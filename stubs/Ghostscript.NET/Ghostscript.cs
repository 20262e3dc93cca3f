// Stand-in for Ghostscript.NET (GhostscriptVersionInfo, Rasterizer.GhostscriptRasterizer): runs Debian's gs program.
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Ghostscript.NET
{
    public class GhostscriptVersionInfo
    {
        internal string Gs;

        // The gs program found on the PATH.
        public static GhostscriptVersionInfo GetLastInstalledVersion() => new GhostscriptVersionInfo
        {
            Gs = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator).Select(d => Path.Combine(d, "gs")).First(File.Exists)
        };
    }
}

namespace Ghostscript.NET.Rasterizer
{
    public class GhostscriptRasterizer : IDisposable
    {
        string path;
        GhostscriptVersionInfo version;

        public int PageCount { get; private set; }

        /// <summary>
        /// The dllFromMemory flag is ignored here; Ghostscript.NET uses it to load the Ghostscript
        /// library from memory.
        /// </summary>
        public void Open(string path, GhostscriptVersionInfo version, bool dllFromMemory)
        {
            this.path = path;
            this.version = version;
            PageCount = int.Parse(global::Gs.Run(version.Gs, $"-dNODISPLAY -dNOSAFER \"-sPDF={path}\" -c \"PDF (r) file runpdfbegin pdfpagecount = quit\""));
        }

        public Image GetPage(int dpi, int pageNumber) => global::Gs.Render(version.Gs, path, pageNumber, dpi, dpi);

        public void Dispose() { }
    }
}
