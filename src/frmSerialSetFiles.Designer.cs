namespace GenericHid
{
    partial class frmSerialSetFiles
    {
        private void InitializeSerialComponent()
        {
            this.Name = "frmSerialSetFiles";
            this.Text = "Serial Updater - Load Files";
        }
    }
}
