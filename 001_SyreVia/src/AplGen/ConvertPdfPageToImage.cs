/*
 * Renders PDF pages to image files and can package them. ToImage renders one page to PNG with
 * Spire and can pass that file to CortarImagem. CortarImagem writes a copy with a top strip
 * removed and deletes the uncropped file. PdfToImageZip counts pages with iTextSharp, rasterizes
 * each page to JPEG with Ghostscript, passes the list to CreateZipFile, and then deletes the
 * JPEGs. Page images are written next to the source PDF, with names built by replacing ".pdf" in
 * its path.
 */
using Ghostscript.NET.Rasterizer;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;

namespace AplGen
{
    public class ConvertPdfPageToImage
    {
        /// <summary>
        /// The output path replaces every ".pdf" in pdfPath with "-" and appends the page number,
        /// so "C:\docs\a.pdf" with page 2 gives "C:\docs\a-2.png". pageNum also goes straight to
        /// Spire as the page index, rendered at 500 DPI in both directions.
        /// </summary>
        public String ToImage(string pdfPath, int pageNum, Boolean cortar = false, int tamcorte = 230)
        {
            String retorno = pdfPath.Replace(".pdf", "-") + pageNum.ToString() + ".png";

            PdfDocument pdf = new PdfDocument();
            try
            {
                pdf.LoadFromFile(pdfPath);
                using (Image bmp = pdf.SaveAsImage(pageNum, PdfImageType.Bitmap, 500, 500))
                    bmp.Save(retorno);

                pdf.Close();

                // Cropping runs only after the PNG is written and the document is closed. The
                // returned path then names the cropped file, or the uncropped one if cropping
                // failed.
                retorno = cortar ? CortarImagem(retorno,tamcorte) : retorno;
            }
            catch (Exception ex)
            {
                // The document is closed on failure as well, and the exception is rethrown
                // unchanged.
                pdf.Close();
                throw;
            }

            return retorno;
        }

        /// <summary>
        /// Removes the top corte pixel rows. A 1000x1500 image with corte 230 becomes 1000x1270,
        /// and its first row is source row 230. The result is saved with "cr" before ".png", so
        /// a-2.png becomes a-2cr.png.
        /// </summary>
        public String CortarImagem(string caminhoImagemOriginal, int corte)
        {
            string retorno = caminhoImagemOriginal.Replace(".png", "cr.png");

            try
            {
                using (System.Drawing.Image imgPhoto = System.Drawing.Image.FromFile(caminhoImagemOriginal))
                {
                    using (Bitmap bmPhoto = new Bitmap(imgPhoto.Width, imgPhoto.Height - corte))
                    {
                        bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);

                        using (Graphics gfxPhoto = Graphics.FromImage(bmPhoto))
                        {
                            gfxPhoto.DrawImage(imgPhoto, new Rectangle(0, 0, bmPhoto.Width, bmPhoto.Height),
                                new Rectangle(0, corte, imgPhoto.Width, imgPhoto.Height - corte),
                                GraphicsUnit.Pixel);
                        }
                        bmPhoto.Save(retorno);
                    }
                }
                // Deletion runs after the using blocks, so the source image, which Image.FromFile
                // keeps open, has already been disposed.
                File.Delete(caminhoImagemOriginal);
            }
            catch (Exception ex)
            {
                // On any failure, such as corte being at least the image height so the Bitmap size
                // is invalid, the original file stays and its path is returned.
                retorno = caminhoImagemOriginal;
            }

            return retorno;
        }

        public String PdfToImageZip(string pdfFilePath, string pathSaida)
        {
            int totalPage = GetPageCount(pdfFilePath);
            // Path.Combine resolves a relative pathSaida against the PDF's folder. An absolute
            // pathSaida is used as given.
            pathSaida = Path.Combine(Path.GetDirectoryName(pdfFilePath), pathSaida);
            int iPage = 1;
            List<string> arquivos = new List<string>() { };
            while (iPage <= totalPage)
            {
                // Pages are numbered from 1 here, giving a-1.jpg, a-2.jpg and so on.
                string pageFilePath = pdfFilePath.Replace(".pdf", "-") + iPage.ToString() + ".jpg";

                arquivos.Add(pageFilePath);

                var version = Ghostscript.NET.GhostscriptVersionInfo.GetLastInstalledVersion();          
                // A new rasterizer is opened for every page and disposed after that page is saved
                // at 300 DPI.
                using (GhostscriptRasterizer rasterizer = new GhostscriptRasterizer())
                {
                    rasterizer.Open(pdfFilePath, version, false);

                    if (iPage > rasterizer.PageCount || iPage < 1)
                    {
                        throw new ArgumentOutOfRangeException("pageNumber");
                    }
                    using (Image img = rasterizer.GetPage(300, iPage))
                        img.Save(pageFilePath, ImageFormat.Jpeg);
                }
                iPage++;
            }
            CreateZipFile(arquivos, pathSaida);

            foreach (var item in arquivos)
            {
                File.Delete(item);
            }
            return pathSaida;
        }

        public int GetPageCount(string pdfPath)
        {
            using (var pdf = new iTextSharp.text.pdf.PdfReader(pdfPath))
                return pdf.NumberOfPages;
        }


        public void CreateZipFile(List<string> filePaths, string zipPath)
        {
            // ZipFile.Open in Create mode fails if the file already exists, so any existing
            // archive is deleted and replaced.
            if (File.Exists(zipPath))
                File.Delete(zipPath);

            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var filePath in filePaths)
                {
                    // Entries are named by file name only, so the archive has no folders.
                    archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
                }
            }
        }
    }
}
