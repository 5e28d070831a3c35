namespace GenericHid
{
    /// <summary>
    /// The Serial Updater's Load Files dialog: the same files as the USB Updater's.
    /// </summary>
    internal partial class frmSerialSetFiles : frmUpgradeSetFiles
    {
        public frmSerialSetFiles()
        {
            InitializeSerialComponent();
        }
    }
}
