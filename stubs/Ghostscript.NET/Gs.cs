// Runs Debian's gs program; shared by the Ghostscript.NET and Spire.Pdf stand-ins.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

static class Gs
{
    internal static string Run(string gs, string args)
    {
        var info = new ProcessStartInfo(gs, "-q -dBATCH -dNOPAUSE " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process p = Process.Start(info))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException("gs: " + output);
            return output;
        }
    }

    // One page (from 1) of a PDF as a picture at the given resolution.
    internal static Image Render(string gs, string pdf, int number, int dpiX, int dpiY)
    {
        string png = Path.GetTempFileName();
        try
        {
            Run(gs, $"-dSAFER -sDEVICE=png16m -r{dpiX}x{dpiY} -dFirstPage={number} -dLastPage={number} \"-sOutputFile={png}\" \"{pdf}\"");
            var page = new Bitmap(new MemoryStream(File.ReadAllBytes(png)));
            page.SetResolution(dpiX, dpiY);
            return page;
        }
        finally { File.Delete(png); }
    }
}
