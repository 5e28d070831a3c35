using System;
using System.Windows.Forms;

namespace GenericHid
{
    internal partial class AboutBox : Form
    {
        public AboutBox()
        {
            InitializeComponent();
            // Name and version come from the assembly's attributes, not from the designer.
            this.Text = "About " + Application.ProductName;
            this.lblProductName.Text = Application.ProductName;
            this.lblVersion.Text = "Version " + Application.ProductVersion;
        }
    }
}
