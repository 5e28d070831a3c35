using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Port, I2C slave address (hex) and protocol of the serial I2C/SMBus adapter.
    /// </summary>
    internal partial class frmSerialSettings : Form
    {
        public frmSerialSettings()
        {
            InitializeComponent();
            cboProtocol.Items.Add(CommunicationProtocol.SMBUS_KEYBOARD);
            cboProtocol.Items.Add(CommunicationProtocol.HID_OVER_I2C_KEYBOARD);
            // With an item always selected and DropDownList style, Protocol never reads a null
            // item.
            cboProtocol.SelectedIndex = 0;
        }

        public string ComPortName
        {
            get { return cboComPortName.Text.Trim(); }
            set { cboComPortName.Text = value ?? ""; }
        }

        /// <summary>
        /// Set only when OK parses the text; Cancel leaves the value given before ShowDialog.
        /// </summary>
        public byte I2cSlaveAddress { get; set; }

        public CommunicationProtocol Protocol
        {
            get { return (CommunicationProtocol)cboProtocol.SelectedItem; }
            // A value not in the list is ignored and the previous selection stays.
            set { if (cboProtocol.Items.Contains(value)) cboProtocol.SelectedItem = value; }
        }

        private void frmSerialSettings_Load(object sender, EventArgs e)
        {
            // A typed port name is kept across the refill, even if that port is not present now.
            string portName = cboComPortName.Text;
            cboComPortName.Items.Clear();
            cboComPortName.Items.AddRange(SerialPort.GetPortNames());
            cboComPortName.Text = portName;
            // Shown without a leading zero: 0x0A becomes "A", which btnOK_Click parses back to
            // 0x0A.
            txtI2cSlaveAddress.Text = I2cSlaveAddress.ToString("X");
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            byte address;
            if (!byte.TryParse(txtI2cSlaveAddress.Text.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address))
            {
                MessageBox.Show(this, "The I2C slave address must be a hex byte (00 to FF).", Text);
                txtI2cSlaveAddress.Focus();
                return;
            }
            I2cSlaveAddress = address;
            // Set here rather than on the button, so a bad address keeps the dialog open.
            DialogResult = DialogResult.OK;
        }
    }
}
