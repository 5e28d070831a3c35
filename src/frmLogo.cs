using System;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Splash shown modally while the main window loads; it closes itself when tmrClose fires.
    /// </summary>
    internal partial class frmLogo : Form
    {
        public frmLogo()
        {
            InitializeComponent();
        }

        private void tmrClose_Tick(object sender, EventArgs e)
        {
            tmrClose.Stop();
            Close();
        }
    }
}
