using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace AplGen
{
    /// <summary>
    /// Marca d'água feita com o iTextSharp, usada por PdfUtil.AddMarcaDagua.
    /// </summary>
    public class PdfUtilITextSharp
    {
        /// <summary>
        /// Escreve o texto centrado no meio de cada página, com o ângulo, o tamanho e a cor
        /// informados, e grava o resultado em arquivoPdfDestino.
        /// </summary>
        public bool AddMarcaDagua(string arquivoPdf, string arquivoPdfDestino, string texto, int angulo, int fonteTamanho, int red, int green, int blue)
        {
            byte[] bytes = File.ReadAllBytes(arquivoPdf);
            Font fonte = FontFactory.GetFont("Arial", fonteTamanho);
            using (MemoryStream stream = new MemoryStream())
            {
                PdfReader reader = new PdfReader(bytes);
                PdfReader.unethicalreading = true;
                using (PdfStamper stamper = new PdfStamper(reader, stream))
                {
                    for (int pagina = 1; pagina <= reader.NumberOfPages; pagina++)
                    {
                        Rectangle tamanho = reader.GetPageSize(pagina);
                        PdfContentByte cb = stamper.GetOverContent(pagina);
                        cb.SetColorFill(new BaseColor(red, green, blue));
                        ColumnText.ShowTextAligned(cb, Element.ALIGN_CENTER, new Phrase(texto, fonte), tamanho.Width / 2, tamanho.Height / 2, angulo);
                    }
                }
                bytes = stream.ToArray();
            }
            File.WriteAllBytes(arquivoPdfDestino, bytes);
            return true;
        }
    }
}
