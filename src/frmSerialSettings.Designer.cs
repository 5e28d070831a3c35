namespace GenericHid
{
    partial class frmSerialSettings
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblComPortName;
        private System.Windows.Forms.ComboBox cboComPortName;
        private System.Windows.Forms.Label lblI2cSlaveAddress;
        private System.Windows.Forms.TextBox txtI2cSlaveAddress;
        private System.Windows.Forms.Label lblProtocol;
        private System.Windows.Forms.ComboBox cboProtocol;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblComPortName = new System.Windows.Forms.Label();
            this.cboComPortName = new System.Windows.Forms.ComboBox();
            this.lblI2cSlaveAddress = new System.Windows.Forms.Label();
            this.txtI2cSlaveAddress = new System.Windows.Forms.TextBox();
            this.lblProtocol = new System.Windows.Forms.Label();
            this.cboProtocol = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblComPortName
            // 
            this.lblComPortName.AutoSize = true;
            this.lblComPortName.Location = new System.Drawing.Point(12, 15);
            this.lblComPortName.Name = "lblComPortName";
            this.lblComPortName.Text = "Port:";
            // 
            // cboComPortName
            // 
            this.cboComPortName.Location = new System.Drawing.Point(175, 12);
            this.cboComPortName.Name = "cboComPortName";
            this.cboComPortName.Size = new System.Drawing.Size(220, 21);
            // 
            // lblI2cSlaveAddress
            // 
            this.lblI2cSlaveAddress.AutoSize = true;
            this.lblI2cSlaveAddress.Location = new System.Drawing.Point(12, 45);
            this.lblI2cSlaveAddress.Name = "lblI2cSlaveAddress";
            this.lblI2cSlaveAddress.Text = "I2C Slave Address (hex):";
            // 
            // txtI2cSlaveAddress
            // 
            this.txtI2cSlaveAddress.Location = new System.Drawing.Point(175, 42);
            this.txtI2cSlaveAddress.Name = "txtI2cSlaveAddress";
            this.txtI2cSlaveAddress.Size = new System.Drawing.Size(60, 20);
            // 
            // lblProtocol
            // 
            this.lblProtocol.AutoSize = true;
            this.lblProtocol.Location = new System.Drawing.Point(12, 75);
            this.lblProtocol.Name = "lblProtocol";
            this.lblProtocol.Text = "Protocol:";
            // 
            // cboProtocol
            // 
            this.cboProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboProtocol.Location = new System.Drawing.Point(175, 72);
            this.cboProtocol.Name = "cboProtocol";
            this.cboProtocol.Size = new System.Drawing.Size(220, 21);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(239, 110);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(320, 110);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.Text = "Cancel";
            // 
            // frmSerialSettings
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(410, 148);
            this.Controls.Add(this.lblComPortName);
            this.Controls.Add(this.cboComPortName);
            this.Controls.Add(this.lblI2cSlaveAddress);
            this.Controls.Add(this.txtI2cSlaveAddress);
            this.Controls.Add(this.lblProtocol);
            this.Controls.Add(this.cboProtocol);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSerialSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Serial Updater - Settings";
            this.Load += new System.EventHandler(this.frmSerialSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
