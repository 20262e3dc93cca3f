using AForge.Video;
using AForge.Video.DirectShow;
using ZXing;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AplGen
{
    public partial class QrCodeReader : Form
    {
        FilterInfoCollection CaptureDevice;
        VideoCaptureDevice FinalFrame;

        public QrCodeReader()
        {
            InitializeComponent();
        }

        private void btnCapturar_Click(object sender, EventArgs e)
        {
            if (cmbDispositivo.Items.Count == 0)
            {
                MessageBox.Show("Não foi encontrado dispositivo de câmera instalado!", "Erro");
                return;
            }

            // Combo items were added in CaptureDevice order, so the selected index maps to the
            // same device. A device started by an earlier click is stopped first.
            if (FinalFrame.IsRunning)
                FinalFrame.Stop();
            FinalFrame = new VideoCaptureDevice(CaptureDevice[cmbDispositivo.SelectedIndex].MonikerString);
            FinalFrame.NewFrame += FinalFrame_NewFrame;
            FinalFrame.Start();

            tmrReader.Enabled = true;
        }

        private void FinalFrame_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // AForge reuses the frame bitmap after the handler returns, so a copy is kept for the
            // picture box and for the timer's decoder. It is set on the UI thread, which paints and
            // decodes, and the copy it replaces is disposed there.
            Bitmap quadro = (Bitmap)eventArgs.Frame.Clone();
            picQrCode.BeginInvoke((Action)(() =>
            {
                Image anterior = picQrCode.Image;
                picQrCode.Image = quadro;
                anterior?.Dispose();
            }));
        }

        private void QrCodeReader_Load(object sender, EventArgs e)
        {
            // Cleared on load, so a caller sees an empty string if the window closes without a
            // read.
            Globals.QrCode = string.Empty;

            CaptureDevice = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            foreach (FilterInfo Device in CaptureDevice)
            {
                cmbDispositivo.Items.Add(Device.Name);
            }

            if (cmbDispositivo.Items.Count > 0)
            {
                cmbDispositivo.SelectedIndex = 0;
            }

            FinalFrame = new VideoCaptureDevice();
        }

        private void tmrReader_Tick(object sender, EventArgs e)
        {
            // VERIFICA SE O TIPO É BITMAP
            if (picQrCode.Image is Bitmap)
            {
                string qrResult = string.Empty;
                BarcodeReader Reader = new BarcodeReader();
                // Decode returns null when no code is found. ToString then throws, the catch
                // leaves qrResult empty, and the timer keeps polling.
                Result result = Reader.Decode((Bitmap)picQrCode.Image);

                try
                {
                    qrResult = result.ToString().Trim();
                }
                catch (Exception)
                {
                    // ignored
                }

                if (qrResult != "")
                {
                    Globals.QrCode = qrResult;
                    tmrReader.Stop();
                    Close();
                }
            }
        }

        private void QrCodeReader_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Load always assigns FinalFrame, so it is set by the time the form closes.
            if (FinalFrame.IsRunning == true)
                FinalFrame.Stop();
        }
    }
}
