using System;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Picks the code (with its password), manufacturer and matrix data files. The caller sets the
    /// names before ShowDialog and reads them back after OK; an empty name means that part is
    /// skipped.
    /// </summary>
    internal partial class frmUpgradeSetFiles : Form
    {
        public frmUpgradeSetFiles()
        {
            InitializeComponent();
        }

        public string CodeFileName
        {
            get { return txtCodeFileName.Text; }
            set { txtCodeFileName.Text = value ?? ""; }
        }

        public string CodeFilePassword
        {
            get { return txtCodeFilePassword.Text; }
            set { txtCodeFilePassword.Text = value ?? ""; }
        }

        public string MfrDataFileName
        {
            get { return txtMfrDataFileName.Text; }
            set { txtMfrDataFileName.Text = value ?? ""; }
        }

        public string MatrixDataFileName
        {
            get { return txtMatrixDataFileName.Text; }
            set { txtMatrixDataFileName.Text = value ?? ""; }
        }

        private void Browse(TextBox fileNameBox)
        {
            dlgOpenFile.FileName = fileNameBox.Text;
            dlgOpenFile.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
            if (dlgOpenFile.ShowDialog(this) == DialogResult.OK)
            {
                fileNameBox.Text = dlgOpenFile.FileName;
            }
        }

        private void btnBrowseCode_Click(object sender, EventArgs e)
        {
            Browse(txtCodeFileName);
        }

        private void btnBrowseMfrData_Click(object sender, EventArgs e)
        {
            Browse(txtMfrDataFileName);
        }

        private void btnBrowseMatrixData_Click(object sender, EventArgs e)
        {
            Browse(txtMatrixDataFileName);
        }
    }
}
