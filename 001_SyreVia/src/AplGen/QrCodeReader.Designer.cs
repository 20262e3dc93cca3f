namespace AplGen
{
    partial class QrCodeReader
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblDispositivo = new System.Windows.Forms.Label();
            this.cmbDispositivo = new System.Windows.Forms.ComboBox();
            this.picQrCode = new System.Windows.Forms.PictureBox();
            this.btnCapturar = new System.Windows.Forms.Button();
            this.tmrReader = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.picQrCode)).BeginInit();
            this.SuspendLayout();
            // 
            // lblDispositivo
            // 
            this.lblDispositivo.AutoSize = true;
            this.lblDispositivo.Location = new System.Drawing.Point(12, 15);
            this.lblDispositivo.Name = "lblDispositivo";
            this.lblDispositivo.Size = new System.Drawing.Size(61, 13);
            this.lblDispositivo.TabIndex = 0;
            this.lblDispositivo.Text = "Dispositivo:";
            // 
            // cmbDispositivo
            // 
            this.cmbDispositivo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDispositivo.FormattingEnabled = true;
            this.cmbDispositivo.Location = new System.Drawing.Point(75, 12);
            this.cmbDispositivo.Name = "cmbDispositivo";
            this.cmbDispositivo.Size = new System.Drawing.Size(195, 21);
            this.cmbDispositivo.TabIndex = 1;
            // 
            // picQrCode
            // 
            this.picQrCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picQrCode.Location = new System.Drawing.Point(15, 43);
            this.picQrCode.Name = "picQrCode";
            this.picQrCode.Size = new System.Drawing.Size(255, 255);
            this.picQrCode.TabIndex = 2;
            this.picQrCode.TabStop = false;
            // 
            // btnCapturar
            // 
            this.btnCapturar.Location = new System.Drawing.Point(195, 306);
            this.btnCapturar.Name = "btnCapturar";
            this.btnCapturar.Size = new System.Drawing.Size(75, 23);
            this.btnCapturar.TabIndex = 3;
            this.btnCapturar.Text = "Capturar";
            this.btnCapturar.UseVisualStyleBackColor = true;
            this.btnCapturar.Click += new System.EventHandler(this.btnCapturar_Click);
            // 
            // tmrReader
            // 
            this.tmrReader.Tick += new System.EventHandler(this.tmrReader_Tick);
            // 
            // QrCodeReader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(286, 341);
            this.Controls.Add(this.btnCapturar);
            this.Controls.Add(this.picQrCode);
            this.Controls.Add(this.cmbDispositivo);
            this.Controls.Add(this.lblDispositivo);
            this.Name = "QrCodeReader";
            this.Text = "QrCodeReader";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.QrCodeReader_FormClosing);
            this.Load += new System.EventHandler(this.QrCodeReader_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picQrCode)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblDispositivo;
        private System.Windows.Forms.ComboBox cmbDispositivo;
        private System.Windows.Forms.PictureBox picQrCode;
        private System.Windows.Forms.Button btnCapturar;
        private System.Windows.Forms.Timer tmrReader;
    }
}
