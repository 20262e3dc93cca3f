/*
 * Reads and builds QR code images through ZXing and System.Drawing, exposed to COM clients under
 * the ProgId SyreVia.SmartQrCode. Reading decodes the Base64String property into a bitmap and
 * reports failures through Erro instead of throwing. Building writes the QR code and a caption
 * strip with a numeric code to GUID-named temporary BMP files, then stacks them into one BMP at
 * the requested path. GerarBmpSecretCode and ConcatenaQrCodeSecretCode both use a strip height of
 * 40 pixels, so the two must change together.
 */
using RestSharp;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using ZXing;
using ZXing.Common;
using System.Security.Cryptography;

namespace SyreVia
{
    [Guid("8A9D9A05-3E06-4018-A473-BB3A74D6F8FB")]
    [ProgId("SyreVia.SmartQrCode")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SmartQrCode 
    {
        /// <summary>
        /// Used only for a debug trace in LerQRCode, which reads the image from Base64String, not
        /// from this path.
        /// </summary>
        public string Filepath { get; set; }
        /// <summary>
        /// LerQRCode clears this at the start. A null decode result sets a plain message, and a
        /// thrown exception sets one prefixed with -1.
        /// </summary>
        public string Erro { get; set; }

        public string Base64String { get; set; }

        public string LerQRCode()
        {
            string retorno = string.Empty;
            Erro = "";
            try
            {
                System.Diagnostics.Debug.Print(this.Filepath);

                // A null or malformed string throws here and lands in the catch, so the caller
                // gets an empty string and Erro rather than an exception.
                byte[] imageBytes = System.Convert.FromBase64String(this.Base64String);
                // The stream must stay open while the bitmap is in use, since an Image created
                // from a stream depends on that stream for its lifetime.
                System.IO.MemoryStream ms = new System.IO.MemoryStream(imageBytes, 0, imageBytes.Length);
                System.Drawing.Bitmap bitMap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms, true);

                ZXing.BarcodeReader barcodeReader = new ZXing.BarcodeReader();

                Result result = barcodeReader.Decode((Bitmap)bitMap);
                // The decoded text is already held in result, so the bitmap can be freed before it
                // is read.
                bitMap.Dispose();

                if (result != null)
                {
                    // Result.ToString yields the decoded text, and Trim drops surrounding
                    // whitespace before it is returned.
                    retorno = result.ToString().Trim();
                    System.Diagnostics.Debug.Print("1: " + retorno);
                }
                else
                {
                    Erro = "Erro ao decodificar a imagem.";
                }

            }
            catch (Exception ex)
            {
                Erro = "-1 Erro ao decodificar a imagem: " + ex.Message;
            }


            return retorno;

        }

        /// <summary>
        /// Returns true only when every step finishes. Any failure reaches the caller unchanged,
        /// because the catch only rethrows.
        /// </summary>
        public bool MontarQrCode(string texto, int tamanhoQuarado, string arquivoParaSalvar, int secretCode)
        {
            // The folder must already exist or the Save below throws, and the GUID keeps
            // concurrent calls from sharing a file.
            string caminho_qrcode_temp = @"C:\Smart\TEMP\qrcode_" + Guid.NewGuid() + ".bmp";
            try
            {
                var barcodeWriter = new BarcodeWriter();

                // Margin 0 drops ZXing's quiet zone so the code fills the whole tamanhoQuarado
                // square.
                var encodingOptions = new EncodingOptions
                {
                    Width = tamanhoQuarado,
                    Height = tamanhoQuarado,
                    Margin = 0
                };
                barcodeWriter.Options = encodingOptions;
                barcodeWriter.Format = BarcodeFormat.QR_CODE;

                // Both bitmaps are disposed when the using block ends, after the file has been
                // written.
                using (Bitmap codigo = barcodeWriter.Write(texto))
                using (Bitmap finalImage = new Bitmap(codigo))
                    finalImage.Save(caminho_qrcode_temp, ImageFormat.Bmp);

                string secretCodeImage = GerarBmpSecretCode(tamanhoQuarado, secretCode);

                ConcatenaQrCodeSecretCode(caminho_qrcode_temp, secretCodeImage, tamanhoQuarado, arquivoParaSalvar);

                return true;
            }
            catch 
            {
                throw;
            }
        }


        /// <summary>
        /// Stacks the QR image above the 40-pixel strip on a canvas tamanhoLargura wide and
        /// tamanhoLargura + 40 high. For 200, the canvas is 200 x 240, with the QR in rows 0–199
        /// and the strip in rows 200–239. Each source is scaled to fit its slot, whatever its own
        /// size.
        /// </summary>
        public bool ConcatenaQrCodeSecretCode(string caminhoQrCode, string caminhoSecretCode, int tamanhoLargura, string arquivoQrcodeBmpFinal)
        {
            // Criar uma imagem em branco
            Bitmap bitmap = new Bitmap(tamanhoLargura, tamanhoLargura + 40);

            // Criar um objeto Graphics para desenhar no bitmap
            Graphics graphics = Graphics.FromImage(bitmap);

            // Carregar as duas imagens para concatenar
            Image img1 = Image.FromFile(caminhoQrCode);
            // Image.FromFile keeps each file locked until the image is disposed below.
            Image img2 = Image.FromFile(caminhoSecretCode);

            // Desenhar as imagens no bitmap
            graphics.DrawImage(img1, 0, 0, tamanhoLargura, tamanhoLargura);
            graphics.DrawImage(img2, 0, tamanhoLargura, tamanhoLargura, 40);

            // Salvar a imagem concatenada
            bitmap.Save(arquivoQrcodeBmpFinal, ImageFormat.Bmp);
            // Disposal follows Save, so the canvas is written out before the source images and
            // graphics are released.
            img1.Dispose();
            img2.Dispose();
            graphics.Dispose();
            bitmap.Dispose();

            return true;
        }

        /// <summary>
        /// Draws a white strip tamanhoQuarado wide and 40 high, with a caption on the first line
        /// and the code in bold on the second. Saves it as a temporary BMP and returns that path
        /// for ConcatenaQrCodeSecretCode.
        /// </summary>
        public string GerarBmpSecretCode(int tamanhoQuarado, int secretCode)
        {

            string caminho_qrcode_temp_sc = @"C:\Smart\TEMP\qrcode_sc_" + Guid.NewGuid() + ".bmp";

            int largura = tamanhoQuarado;
            int altura = 40;

            using (Bitmap bitmap = new Bitmap(largura, altura))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);

                    Font fonte = new Font("Arial", 8);
                    SolidBrush brush = new SolidBrush(Color.Black);
                    float x = 0;
                    float y = 0;

                    graphics.DrawString("Código de Validação:", fonte, brush, x, y);

                    string numeroFormatado1 = secretCode.ToString();
                    // Pads with spaces to 14 characters for codes of 1 to 10 characters, pushing
                    // shorter numbers right; 12345 has 5 digits and gets 9 spaces. A minus sign
                    // counts as a character, so -2147483648 has 11 characters, gets 4 spaces and
                    // gives 15.
                    if (numeroFormatado1.Length >= 10)
                    {
                        numeroFormatado1 = "    " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 9)
                    {
                        numeroFormatado1 = "     " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 8)
                    {
                        numeroFormatado1 = "      " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 7)
                    {
                        numeroFormatado1 = "       " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 6)
                    {
                        numeroFormatado1 = "        " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 5)
                    {
                        numeroFormatado1 = "         " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 4)
                    {
                        numeroFormatado1 = "          " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 3)
                    {
                        numeroFormatado1 = "           " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 2)
                    {
                        numeroFormatado1 = "            " + numeroFormatado1;
                    }
                    else if (numeroFormatado1.Length == 1)
                    {
                        numeroFormatado1 = "             " + numeroFormatado1;
                    }


                    fonte.Dispose();
                    brush.Dispose();
                    fonte = new Font("Arial", 10, FontStyle.Bold);
                    brush = new SolidBrush(Color.Black);

                    // Uses the same origin as the caption, but the leading newline drops the code
                    // onto the next line in the larger bold font.
                    graphics.DrawString("\n" + numeroFormatado1, fonte, brush, x, y);
                    fonte.Dispose();
                    brush.Dispose();
                }

                // Saving after the Graphics block has ended means all drawing is finished before
                // the file is written.
                bitmap.Save(caminho_qrcode_temp_sc, ImageFormat.Bmp);

                return caminho_qrcode_temp_sc;
            }
        }


    }
}
