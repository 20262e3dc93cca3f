using System;
using System.Runtime.InteropServices;
using Spire.Barcode;
using System.Drawing;
using System.Windows.Forms;
using AplGen;

namespace SyreVia
{
    #region BarCode
    [Guid("912A0EB6-1283-4857-A6F0-9191BF683C6E")]
    [ProgId("SyreVia.BarCode")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class BarCode
    {
        private int corteX;
        private int corteY;
        private int tamOriginal;
        private int tamImpressao;

        ///<summary>
        /// Metodo para gerar o QRCode
        /// </summary>
        /// <param name="dados">O parametro dados é o String que vai ser utilizado no QrCode, é atraves deste codigo que o leitor o identifica</param>
        /// <param name="tamanho">O parametro tamanho é o tamanho do QrCode em pixels, aqui você deve ter bastante atenção porque deste tamanho que vai ser possivel ou não a leitura, sendo que quanto maio o tamanho mais facil sera a leitura, mas não pode ser tão grande que nao caiba na tela do celular</param>
        /// <returns></returns>
        public string GerarQRCode(string dados, int tamanho)
        {
            // Only the sizes 100 through 500 in steps of 50 have DPI and crop values; any other
            // size is refused.
            tamImpressao = tamanho;
            switch (tamImpressao)
            {
                case 100:
                    tamOriginal = 211;
                    corteX = 34;
                    corteY = 81;
                    break;
                case 150:
                    tamOriginal = 300;
                    corteX = 60;
                    corteY = 124;
                    break;
                case 200:
                    tamOriginal = 300;
                    corteX = 60;
                    corteY = 124;
                    break;

                case 250:
                    tamOriginal = 508;
                    corteX = 100;
                    corteY = 213;
                    break;
                case 300:
                    tamOriginal = 600;
                    corteX = 115;
                    corteY = 250;
                    break;
                case 350:
                    tamOriginal = 719;
                    corteX = 135;
                    corteY = 269;
                    break;
                case 400:
                    tamOriginal = 810;
                    corteX = 157;
                    corteY = 340;
                    break;
                case 450:
                    tamOriginal = 931;
                    corteX = 180;
                    corteY = 387;
                    break;
                case 500:
                    tamOriginal = 1016;
                    corteX = 198;
                    corteY = 428;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("tamanho", "O tamanho do QRCode deve ser de 100 a 500, em passos de 50.");
            }
            BarcodeSettings settings = new BarcodeSettings();
            settings.Data = dados;
            settings.Type = BarCodeType.QRCode;
            // The DPI is raised with the size so the generated image is large enough for a square
            // of tamImpressao pixels to be cropped at (corteX, corteY).
            settings.DpiX = tamOriginal;
            settings.DpiY = tamOriginal;
            BarCodeGenerator generator = new BarCodeGenerator(settings);

            Image barcode = generator.GenerateImage();
            Bitmap bmpPrincipal;
            Rectangle corte;
            Bitmap imagemCortada;

            bmpPrincipal = new Bitmap(barcode);
            corte = new Rectangle(corteX, corteY, tamImpressao, tamImpressao);
            imagemCortada = cortarImgem(bmpPrincipal, corte);
            // The file name has millisecond resolution on a 24-hour clock. C:\Temp must already
            // exist.
            string atual = "C:\\Temp\\QRCode_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".bmp";
            imagemCortada.Save(atual);
            imagemCortada.Dispose();
            bmpPrincipal.Dispose();
            barcode.Dispose();
            return atual;
        }
        /// <summary>
        /// Gerar Código de barra
        /// </summary>
        /// <param name="a_img_file">Caminho da imagem</param>
        /// <param name="a_BasecodBarra">Qual código será gerado</param>
        /// <returns></returns>
        public bool GerarCodBarra(string a_img_file, string a_BasecodBarra)
        {
            try
            {
                // These locals hide the fields of the same name, so a barcode does not change the
                // QR settings.
                int corteX, corteY, Qt_DpiX;
                BarcodeSettings settings = new BarcodeSettings();

                settings.Data = a_BasecodBarra;
                Qt_DpiX = 300;
                corteX = 60;
                corteY = 124;

                settings.DpiX = Qt_DpiX;
                settings.DpiY = Qt_DpiX;
                BarCodeGenerator generator = new BarCodeGenerator(settings);

                Image barcode = generator.GenerateImage();
                Bitmap bmpPrincipal;
                Rectangle corte;
                Bitmap imagemCortada;

                bmpPrincipal = new Bitmap(barcode);
                // The crop keeps everything right of x=60 and below y=124 at 300 DPI.
                corte = new Rectangle(corteX, corteY, bmpPrincipal.Width - corteX, bmpPrincipal.Height - corteY);
                imagemCortada = cortarImgem(bmpPrincipal, corte);
                imagemCortada.Save(a_img_file, System.Drawing.Imaging.ImageFormat.Bmp);
                imagemCortada.Dispose();
                bmpPrincipal.Dispose();
                barcode.Dispose();
            }
            catch (Exception)
            {
                return false;
            }
            // Success is judged by the file existing afterwards, so a file left from an earlier
            // run also returns true.
            if (System.IO.File.Exists(a_img_file))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        //Método usado na geração do QRCode e Código de barra
        private Bitmap cortarImgem(Bitmap imagem, Rectangle corte)
        {
            // The result has the crop's size. The source bitmap is not disposed here.
            Bitmap imagemCortada = new Bitmap(corte.Width, corte.Height);
            using (Graphics gImagemCortada = Graphics.FromImage(imagemCortada))
                gImagemCortada.DrawImage(imagem, 0, 0, corte, GraphicsUnit.Pixel);
            return imagemCortada;
        }
        /// <summary>
        /// Método para utilizar a lib de leitura do QRCode
        /// </summary>
        /// <returns> retorna o conteúdo lido do QRCode</returns>
        public string LerQrCode()
        {
            // A modal dialog; the result is read from Globals.QrCode after the dialog closes.
            using (QrCodeReader qrCodeReader = new QrCodeReader())
                qrCodeReader.ShowDialog();
            return Globals.QrCode;
        }
    }
    #endregion
}
