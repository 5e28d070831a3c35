using System;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Asks for the password that encrypts the code file saved from the chip.
    /// </summary>
    internal partial class frmInputPassword : Form
    {
        public frmInputPassword()
        {
            InitializeComponent();
        }

        public string Password
        {
            get { return txtPassword.Text; }
        }
    }
}
