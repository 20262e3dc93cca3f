// Stand-in for Spire.Barcode (BarcodeSettings, BarCodeType, BarCodeGenerator): the symbol is made by ZXing.Net.
// The image grows with the DPI: the symbol starts 0.21" from the left and 0.43" from the top and is 0.42" tall, inside what BarCode crops.
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace Spire.Barcode
{
    public enum BarCodeType { Code128, QRCode }

    public class BarcodeSettings
    {
        public string Data { get; set; }
        public BarCodeType Type { get; set; }
        public float DpiX { get; set; } = 96;
        public float DpiY { get; set; } = 96;
    }

    public class BarCodeGenerator
    {
        readonly BarcodeSettings s;

        public BarCodeGenerator(BarcodeSettings settings) { s = settings; }

        public Image GenerateImage()
        {
            bool qr = s.Type == BarCodeType.QRCode;
            int x = (int)(s.DpiX * 0.21f), y = (int)(s.DpiY * 0.43f), h = (int)(s.DpiY * 0.42f);
            var options = new EncodingOptions { Width = 1, Height = h, Margin = 0, PureBarcode = true };
            var writer = new BarcodeWriter { Format = qr ? BarcodeFormat.QR_CODE : BarcodeFormat.CODE_128, Options = options };
            // QR: a square; 1-D: bars one hundredth of an inch wide per module.
            options.Width = qr ? (int)(s.DpiX * 0.42f) : writer.Encode(s.Data).Width * (int)s.DpiX / 100;
            using (Bitmap code = writer.Write(s.Data))
            {
                var image = new Bitmap(x + code.Width + (int)(s.DpiX * 0.29f), (int)(s.DpiY * 1.1f));
                image.SetResolution(s.DpiX, s.DpiY);
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    g.DrawImage(code, x, y, code.Width, code.Height);
                }
                return image;
            }
        }
    }
}
