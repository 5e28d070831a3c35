namespace GenericHid
{
    partial class frmUpgradeSetFiles
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblCodeFileName;
        private System.Windows.Forms.TextBox txtCodeFileName;
        private System.Windows.Forms.Button btnBrowseCode;
        private System.Windows.Forms.Label lblCodeFilePassword;
        private System.Windows.Forms.TextBox txtCodeFilePassword;
        private System.Windows.Forms.Label lblMfrDataFileName;
        private System.Windows.Forms.TextBox txtMfrDataFileName;
        private System.Windows.Forms.Button btnBrowseMfrData;
        private System.Windows.Forms.Label lblMatrixDataFileName;
        private System.Windows.Forms.TextBox txtMatrixDataFileName;
        private System.Windows.Forms.Button btnBrowseMatrixData;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.OpenFileDialog dlgOpenFile;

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
            this.lblCodeFileName = new System.Windows.Forms.Label();
            this.txtCodeFileName = new System.Windows.Forms.TextBox();
            this.btnBrowseCode = new System.Windows.Forms.Button();
            this.lblCodeFilePassword = new System.Windows.Forms.Label();
            this.txtCodeFilePassword = new System.Windows.Forms.TextBox();
            this.lblMfrDataFileName = new System.Windows.Forms.Label();
            this.txtMfrDataFileName = new System.Windows.Forms.TextBox();
            this.btnBrowseMfrData = new System.Windows.Forms.Button();
            this.lblMatrixDataFileName = new System.Windows.Forms.Label();
            this.txtMatrixDataFileName = new System.Windows.Forms.TextBox();
            this.btnBrowseMatrixData = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // lblCodeFileName
            // 
            this.lblCodeFileName.AutoSize = true;
            this.lblCodeFileName.Location = new System.Drawing.Point(12, 15);
            this.lblCodeFileName.Name = "lblCodeFileName";
            this.lblCodeFileName.Text = "Code File:";
            // 
            // txtCodeFileName
            // 
            this.txtCodeFileName.Location = new System.Drawing.Point(150, 12);
            this.txtCodeFileName.Name = "txtCodeFileName";
            this.txtCodeFileName.Size = new System.Drawing.Size(360, 20);
            // 
            // btnBrowseCode
            // 
            this.btnBrowseCode.Location = new System.Drawing.Point(516, 10);
            this.btnBrowseCode.Name = "btnBrowseCode";
            this.btnBrowseCode.Size = new System.Drawing.Size(75, 24);
            this.btnBrowseCode.Text = "Browse...";
            this.btnBrowseCode.Click += new System.EventHandler(this.btnBrowseCode_Click);
            // 
            // lblCodeFilePassword
            // 
            this.lblCodeFilePassword.AutoSize = true;
            this.lblCodeFilePassword.Location = new System.Drawing.Point(12, 45);
            this.lblCodeFilePassword.Name = "lblCodeFilePassword";
            this.lblCodeFilePassword.Text = "Code File Password:";
            // 
            // txtCodeFilePassword
            // 
            this.txtCodeFilePassword.Location = new System.Drawing.Point(150, 42);
            this.txtCodeFilePassword.Name = "txtCodeFilePassword";
            this.txtCodeFilePassword.PasswordChar = '*';
            this.txtCodeFilePassword.Size = new System.Drawing.Size(200, 20);
            // 
            // lblMfrDataFileName
            // 
            this.lblMfrDataFileName.AutoSize = true;
            this.lblMfrDataFileName.Location = new System.Drawing.Point(12, 75);
            this.lblMfrDataFileName.Name = "lblMfrDataFileName";
            this.lblMfrDataFileName.Text = "Mfr Data File:";
            // 
            // txtMfrDataFileName
            // 
            this.txtMfrDataFileName.Location = new System.Drawing.Point(150, 72);
            this.txtMfrDataFileName.Name = "txtMfrDataFileName";
            this.txtMfrDataFileName.Size = new System.Drawing.Size(360, 20);
            // 
            // btnBrowseMfrData
            // 
            this.btnBrowseMfrData.Location = new System.Drawing.Point(516, 70);
            this.btnBrowseMfrData.Name = "btnBrowseMfrData";
            this.btnBrowseMfrData.Size = new System.Drawing.Size(75, 24);
            this.btnBrowseMfrData.Text = "Browse...";
            this.btnBrowseMfrData.Click += new System.EventHandler(this.btnBrowseMfrData_Click);
            // 
            // lblMatrixDataFileName
            // 
            this.lblMatrixDataFileName.AutoSize = true;
            this.lblMatrixDataFileName.Location = new System.Drawing.Point(12, 105);
            this.lblMatrixDataFileName.Name = "lblMatrixDataFileName";
            this.lblMatrixDataFileName.Text = "Matrix Data File:";
            // 
            // txtMatrixDataFileName
            // 
            this.txtMatrixDataFileName.Location = new System.Drawing.Point(150, 102);
            this.txtMatrixDataFileName.Name = "txtMatrixDataFileName";
            this.txtMatrixDataFileName.Size = new System.Drawing.Size(360, 20);
            // 
            // btnBrowseMatrixData
            // 
            this.btnBrowseMatrixData.Location = new System.Drawing.Point(516, 100);
            this.btnBrowseMatrixData.Name = "btnBrowseMatrixData";
            this.btnBrowseMatrixData.Size = new System.Drawing.Size(75, 24);
            this.btnBrowseMatrixData.Text = "Browse...";
            this.btnBrowseMatrixData.Click += new System.EventHandler(this.btnBrowseMatrixData_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(435, 140);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(516, 140);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.Text = "Cancel";
            // 
            // frmUpgradeSetFiles
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(605, 178);
            this.Controls.Add(this.lblCodeFileName);
            this.Controls.Add(this.txtCodeFileName);
            this.Controls.Add(this.btnBrowseCode);
            this.Controls.Add(this.lblCodeFilePassword);
            this.Controls.Add(this.txtCodeFilePassword);
            this.Controls.Add(this.lblMfrDataFileName);
            this.Controls.Add(this.txtMfrDataFileName);
            this.Controls.Add(this.btnBrowseMfrData);
            this.Controls.Add(this.lblMatrixDataFileName);
            this.Controls.Add(this.txtMatrixDataFileName);
            this.Controls.Add(this.btnBrowseMatrixData);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUpgradeSetFiles";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "USB Updater - Load Files";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
