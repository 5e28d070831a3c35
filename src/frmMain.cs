/*
 * Runs the main programmer window. Menu items and buttons lead into handlers that switch to the
 * matching tab, look for the device and call one of three engines: MyProgrammer for matrix data,
 * MyBootloader for the USB updater and MySerialUpdater for the serial updater. Each handler then
 * reports the result through Common.DisplayResultNextLine and updates the file name, checksum and
 * counter controls. The buttons only forward to the menu handlers, so each action has a single
 * code path. Windows device-change messages arrive through WndProc and are matched against the
 * programmer's device path. frmMain_Load hands the window handle to the programmer before Startup
 * runs, and frmMain_Closed releases communications and notifications through Shutdown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace GenericHid
{
	internal partial class frmMain : System.Windows.Forms.Form
	{
	    
		#region "Constants"

		/// <summary>
		/// Windows message number for device changes. WndProc compares m.Msg with it, and
		/// OnDeviceChange then reads the event code from WParam.
		/// </summary>
		private const int WM_DEVICECHANGE = 0x219;
		/// <summary>
		/// WParam code for a newly attached device. OnDeviceChange only logs a line, and only when
		/// the path matches the programmer's stored device path.
		/// </summary>
		private const int DBT_DEVICEARRIVAL = 0x8000;
		/// <summary>
		/// WParam code for a completed removal. A matching path also clears
		/// Commander.myDeviceDetected.
		/// </summary>
		private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		/// <summary>
		/// WParam code sent when device nodes change in general, with no path to compare. It is the
		/// only code that can start automatic programming.
		/// </summary>
		private const int DBT_DEVNODES_CHANGED = 0x0007;

		#endregion

		#region "Variables"

		/// <summary>
		/// Backing field for TransDefaultFormFrmMain. It stays null until the property is first
		/// read.
		/// </summary>
		private static frmMain transDefaultFormFrmMain = null;
		/// <summary>
		/// Assigned this in frmMain_Load; its Handle is the value Commander.Init receives.
		/// </summary>
		internal System.Windows.Forms.Form frmMy;

		#endregion

		#region "Delegates"

		/// <summary>
		/// Has the same signature as AccessForm, so Invoke can run AccessForm on the thread that
		/// owns the form.
		/// </summary>
		private delegate void MarshalDataToForm(FormActions action, string textToAdd);

		#endregion

		#region "Enumerations"

		/// <summary>
		/// The operations AccessForm can perform on lstResults.
		/// </summary>
		public enum FormActions
		{
			AddItemToListBoxNextLine,
			AddItemToListBoxSameLine,
			ScrollToBottomOfListBox
		}

		#endregion

        /// <summary>
        /// Splash form shown modally during load. Loading waits until it closes.
        /// </summary>
        private frmLogo fLogo;
        /// <summary>
        /// Last chosen path, shared by the matrix load and save handlers. UpgradeSave and
        /// SerialSave overwrite it with a base name that has no extension, so the matrix save
        /// dialog can then open with that base name.
        /// </summary>
        private string file_name;

        /// <summary>
        /// Matrix data engine. Its Commander also supplies the device path used by OnDeviceChange
        /// and the notification handle used by Shutdown.
        /// </summary>
        private Programmer MyProgrammer = new Programmer();
        /// <summary>
        /// USB updater engine. It keeps the three file names, the password and the checksums
        /// between Load Files and Program or Verify.
        /// </summary>
        private Bootloader MyBootloader = new Bootloader();
        /// <summary>
        /// Serial updater engine. It also holds the COM port, I2C slave address and protocol set
        /// through the settings dialog.
        /// </summary>
        private SerialUpdater MySerialUpdater = new SerialUpdater();

        /// <summary>
        /// The dialog forms are created once and reused. Each handler copies the engine's current
        /// values into a dialog before ShowDialog and copies them back only on OK, so a cancelled
        /// dialog leaves the engine unchanged.
        /// </summary>
        private frmUpgradeSetFiles MyUpgradeSetFilesForm = new frmUpgradeSetFiles();
        private frmSerialSetFiles MySerialSetFilesForm = new frmSerialSetFiles();
        private frmSerialSettings MySerialSettingsForm = new frmSerialSettings();

        /// <summary>
        /// Only builds the controls; device setup waits until frmMain_Load.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
        }

        #region Default Instance

        /// <summary>
        /// Lazily created shared instance: the first get constructs a frmMain and later gets return
        /// that same object. Main does not use it and passes its own new frmMain to
        /// Application.Run.
        /// </summary>
        internal static frmMain TransDefaultFormFrmMain
        {
            get
            {
                if (transDefaultFormFrmMain == null)
                {
                    transDefaultFormFrmMain = new frmMain();
                }
                return transDefaultFormFrmMain;
            }
        }

        #endregion

        #region Other Events

        /// <summary>
        /// Applies one list box change on the calling thread, so it must run on the thread that
        /// owns the form. MyMarshalDataToForm arranges that for callers on other threads.
        /// </summary>
        public void AccessForm(FormActions action, string formText)
		{
			try
			{
				switch (action)
				{
					case FormActions.AddItemToListBoxNextLine:
						lstResults.Items.Add(formText);
						// Selecting the newly added last index keeps the newest line in view.
						lstResults.SelectedIndex = lstResults.Items.Count - 1;
						break;
					case FormActions.AddItemToListBoxSameLine:
						// Appends to the last entry. Items holds objects, so += concatenates the
						// entry's string form with formText, for example "Program" plus " OK"
						// gives "Program OK". On an empty list the text becomes the first entry
						// instead.
						if (lstResults.Items.Count > 0)
							lstResults.Items[lstResults.Items.Count - 1] += formText;
						else
							lstResults.Items.Add(formText);
						break;
					case FormActions.ScrollToBottomOfListBox:
						// The guard keeps SelectedIndex from being set to -1 on an empty list.
						if (lstResults.Items.Count >= 1)
							lstResults.SelectedIndex = lstResults.Items.Count - 1;
						break;
				}
			}
			catch (Exception ex)
			{
				DisplayException(Name, ex);
				// Rethrows after showing the message box, so the caller's handler also sees the
				// error.
				throw;
			}
		}

		/// <summary>
		/// Control.Invoke runs AccessForm on the form's thread and blocks the caller until it
		/// finishes. The args array supplies action and text in the delegate's parameter order.
		/// </summary>
		public void MyMarshalDataToForm(FormActions action, string textToDisplay)
		{
			try
			{
				//display the text
				MarshalDataToForm MarshalTask = new MarshalDataToForm(AccessForm);

				object[] args = { action, textToDisplay };
				Invoke(MarshalTask, args);
			}
			catch (Exception ex)
			{
				DisplayException(Name, ex);
				throw;
			}
		}

		/// <summary>
		/// Handles one WM_DEVICECHANGE message. The WParam value picks one of three branches; any
		/// other code only scrolls the list.
		/// </summary>
		internal void OnDeviceChange(Message m)
		{
			Debug.WriteLine("WM_DEVICECHANGE");

			try
			{
				if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL)
				{
					//If WParam contains DBT_DEVICEARRIVAL, a device has been attached.
					Debug.WriteLine("A device has been attached.");

                    // Find out if it is your device that has been attached. 
                    // Compare the device name obtained from the message to the device path name returned by SetupDiGetDeviceInterfaceDetail.
					if (MyProgrammer.Commander.MyDeviceManagement.DeviceNameMatch(m, MyProgrammer.Commander.myDevicePathName))
					{
                        // Only logs; myDeviceDetected is not set here.
                        lstResults.Items.Add("My device attached.");
					}
				}
				else if (m.WParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
				{
					//If WParam contains DBT_DEVICEREMOVECOMPLETE, a device has been removed.
					Debug.WriteLine("A device has been removed.");

                    // Find out if it is your device that has been removed.
                    // Compare the device name obtained from the message to the device path name returned by SetupDiGetDeviceInterfaceDetail.
                    if (MyProgrammer.Commander.MyDeviceManagement.DeviceNameMatch(m, MyProgrammer.Commander.myDevicePathName))
                    {
                        lstResults.Items.Add("FlexMatrix device is removed.");
                        // Clearing the flag lets the next DBT_DEVNODES_CHANGED message start
                        // automatic programming.
                        MyProgrammer.Commander.myDeviceDetected = false;
                    }
				}
				else if (m.WParam.ToInt32() == DBT_DEVNODES_CHANGED)
				{
					//If WParam contains DBT_DEVNODES_CHANGED, a device has been added or removed.
					Debug.WriteLine("A device node has been added or removed.");

					// The designer sets chkAutoincrement to Checked but not Visible, so the user
					// cannot untick it. While no device is flagged as detected, every node change
					// runs btnProgram_Click.
					if (chkAutoincrement.Checked && !MyProgrammer.Commander.myDeviceDetected)
					{
						btnProgram_Click(this, EventArgs.Empty);
					}
				}

				// Runs for every device-change message, so it also trims the list once it passes
				// 1000 entries.
				ScrollToBottomOfListBox();
			}
			catch (Exception ex)
			{
			    // Unlike most handlers here, this catch does not rethrow, so WndProc and the
			    // message loop carry on.
			    DisplayException(Name + ":" + MethodBase.GetCurrentMethod(), ex);
			}
		}

		/// <summary>
		/// Runs once the form has closed, reached through exitToolStripMenuItem or the window
		/// frame.
		/// </summary>
		private void frmMain_Closed(System.Object eventSender, System.EventArgs eventArgs)
		{
			try
			{
				//  perform necessary shut-down operations.

				Shutdown();
			}
			catch (Exception ex)
			{
				DisplayException(Name, ex);
				throw;
			}
		}

		private void frmMain_Load(System.Object eventSender, System.EventArgs eventArgs)
		{
			try
			{
                int start = Application.ProductVersion.IndexOf(".");
                start = Application.ProductVersion.IndexOf(".", start + 1);
                this.Text = Application.ProductName + ' ' + String.Format("{0}", Application.ProductVersion.Substring(0, start));

                fLogo = new frmLogo();
                // ShowDialog blocks here until the logo form closes, before any device setup.
                fLogo.ShowDialog();
                
                frmMy = this;
                // Commander receives the window handle. Shutdown later passes
                // Commander.deviceNotificationHandle to StopReceivingDeviceNotifications.
                MyProgrammer.Commander.Init(this.frmMy.Handle);
                // Show makes the window visible during Load, before Startup writes to the list.
                Show();
				
                // perform necessary initialization operations

				Startup();
			}
			catch (Exception ex)
			{
			    DisplayException(Name + ":" + MethodBase.GetCurrentMethod(), ex);
			}
		}

		/// <summary>
		/// Prints the welcome line, then calls frmMain_Resize with null arguments to apply the size
		/// rules at once; the resize handler does not read either argument.
		/// </summary>
		private void InitializeDisplay()
		{
			try
			{
                Common.DisplayResultNextLine("Welcome to use FlexMatrix products. One chip for everything!");
                frmMain_Resize(null,null);
			}
			catch (Exception ex)
			{
                DisplayException(Name + ":" + MethodBase.GetCurrentMethod(), ex);
			}
		}


        /// <summary>
        /// Selects the last entry, then trims. Past 1000 items it removes index 4 five hundred
        /// times, so the first four lines stay and the oldest of the rest go. With 1001 items, 501
        /// remain: the first four and the last 497.
        /// </summary>
        private void ScrollToBottomOfListBox()
        {
            try
            {
                int i;

                // On an empty list this sets -1, which clears the selection.
                lstResults.SelectedIndex = lstResults.Items.Count - 1;
                if (lstResults.Items.Count > 1000)
                {
                    for (i = 1; i <= 500; i++)
                    {
                        lstResults.Items.RemoveAt(4);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(Name, ex);
                throw;
            }
        }

		private void Shutdown()
		{
			try
			{
                // Communications close first, then notifications for
                // Commander.deviceNotificationHandle stop.
                MyProgrammer.Commander.CloseCommunications();
                MyProgrammer.Commander.MyDeviceManagement.StopReceivingDeviceNotifications(MyProgrammer.Commander.deviceNotificationHandle);
			}
			catch (Exception ex)
			{
				DisplayException(Name, ex);
				throw;
			}
		}

		private void Startup()
		{
			try
			{
                // Common.frm is assigned before InitializeDisplay makes the first
                // Common.DisplayResultNextLine call.
                Common.frm = this;
                // The product is fixed to SK5100 at startup; no handler in this form changes it.
                MyProgrammer.SelectProduct(Programmer.SkProduct.SK5100);                
                InitializeDisplay();
			}
			catch (Exception ex)
			{
				DisplayException(Name, ex);
				throw;
			}
		}

		#endregion

		#region Destructors

		~frmMain()
		{
		}

		#endregion

		#region Overriden Events

		/// <summary>
		/// Sees every message before normal processing; only WM_DEVICECHANGE gets extra handling.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			//catches all Windows messages before they are sent to the application's form.
            try
            {
                if (m.Msg == WM_DEVICECHANGE)
                {
                    //A change has occurred.
                    OnDeviceChange(m);
                }

                // Every message, device changes included, still reaches the base handler.
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                DisplayException(Name + ":" + MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }

        #endregion

		#region Utility Procedures

		/// <summary>
		/// Static so other classes can report errors too. It builds three lines: the exception
		/// message, the module name and the throwing method's name from e.TargetSite. The text is
		/// shown in a modal box and written to the debug output; the caller decides whether to
		/// rethrow.
		/// </summary>
		internal static void DisplayException(string moduleName, Exception e)
		{
		    
            string message = null;
			string caption = null;

			message = "Exception: " + e.Message + "\r\n" + "Module: " + moduleName + "\r\n" + "Method: " + e.TargetSite.Name;

			caption = "Unexpected Exception";

			MessageBox.Show(message, caption, MessageBoxButtons.OK);

			Debug.Write(message);
		}

		#endregion

        /// <summary>
        /// The button and the menu item share programToolStripMenuItem_Click, which OnDeviceChange
        /// also reaches for automatic programming.
        /// </summary>
        private void btnProgram_Click(object sender, EventArgs e)
        {
            programToolStripMenuItem_Click(sender, e);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises the Closed event, which runs Shutdown through frmMain_Closed.
            Close();
        }

        private void loadFileToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                // Each matrix action switches to the Matrix Data tab first.
                tabFunction.SelectedTab = tpgMatrixData;
                // Clearing FileName keeps the dialog from offering the previous path.
                openFileDialog1.FileName = "";
                openFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    file_name = openFileDialog1.FileName;
                    MyProgrammer.Load(file_name);
                    // A LoadedDataSize of zero after Load shows an empty name and checksum 0x0.
                    // Otherwise the checksum appears in uppercase hex, for example 48879 as
                    // 0xBEEF.
                    if (MyProgrammer.LoadedDataSize == 0)
                    {
                        txtMatrixFileName.Text = "";
                        lblLoadedBufferChecksum.Text = "0x0";
                    }
                    else
                    {
                        txtMatrixFileName.Text = file_name;
                        lblLoadedBufferChecksum.Text = "0x" + MyProgrammer.LoadedChecksum.ToString("X");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed load clears both the field and the box, so a later save dialog opens
                // with no name.
                txtMatrixFileName.Text = file_name = "";
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void saveToFileToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgMatrixData;
                // The handler reads Commander.myDeviceDetected after FindDevice. When it is false,
                // the handler ends with no dialog and no message.
                MyProgrammer.FindDevice();
                if (MyProgrammer.Commander.myDeviceDetected)
                {
                    // Offers the last loaded or saved name as the default.
                    saveFileDialog1.FileName = file_name;
                    saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        file_name = saveFileDialog1.FileName;
                        // Save runs only when Read returns true, so a failed read writes no file.
                        if (MyProgrammer.Read())
                        {
                            MyProgrammer.Save(file_name);
                            Common.DisplayResultNextLine("Save --- OK");
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Save --- FAILED");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void programToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The button is disabled for the run and enabled again after the try/catch,
                // whether the run succeeded, failed or threw.
                cmdProgram.Enabled = false;
                tabFunction.SelectedTab = tpgMatrixData;
                MyProgrammer.FindDevice();
                if (MyProgrammer.Commander.myDeviceDetected)
                {
                    // With nothing loaded it opens the load dialog. A cancel or an empty file
                    // leaves LoadedDataSize at 0, and programming is skipped.
                    if (MyProgrammer.LoadedDataSize == 0)
                    {
                        loadFileToolStripMenuItem1_Click(sender, e);
                    }
                    if (MyProgrammer.LoadedDataSize != 0)
                    {
                        // ProgramCounter is reported for both pass and fail and copied into
                        // lblProgramCounter.
                        if (MyProgrammer.Program()) Common.DisplayResultNextLine("Program --- OK (" + MyProgrammer.ProgramCounter + ")"); else Common.DisplayResultNextLine("Program --- FAILED (" + MyProgrammer.ProgramCounter + ")");
                        lblProgramCounter.Text = MyProgrammer.ProgramCounter.ToString();
                    }
                    // Called after the operation, inside the detected branch only.
                    Common.FlushMouseMessages();
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
            cmdProgram.Enabled = true;
        }
 
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form fAbout = new AboutBox();
            fAbout.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so the about box is
            // released here.
            fAbout.Dispose();
        }

        private void cmdLoad_Click(object sender, EventArgs e)
        {
            loadFileToolStripMenuItem1_Click(sender, e);
        }

        private void verifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgMatrixData;
                MyProgrammer.FindDevice();
                if (MyProgrammer.Commander.myDeviceDetected)
                {
                    // Same rule as programming: with nothing loaded it opens the load dialog
                    // first, and it verifies only if data was then loaded.
                    if (MyProgrammer.LoadedDataSize == 0)
                    {
                        loadFileToolStripMenuItem1_Click(sender, e);
                    }
                    if (MyProgrammer.LoadedDataSize != 0)
                    {
                        // Verify is called with true here.
                        if (MyProgrammer.Verify(true)) Common.DisplayResultNextLine("Verification --- OK"); else Common.DisplayResultNextLine("Verification --- FAILED");
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// The Windows Forms UI thread and its common dialogs need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static internal void Main()
        {
            // Runs the message loop until this new form closes.
            Application.Run(new frmMain());
        }

        /// <summary>
        /// Enforces a minimum size and lays out the controls, using lstResults.Location.X as the
        /// margin. With X = 10, a 153-wide picture and a 716-wide tab control, the minimum width is
        /// 153 + 716 + 40 = 909 and the minimum height is 207 + 80 = 287.
        /// </summary>
        private void frmMain_Resize(object sender, EventArgs e)
        {
            int EdgeSpace = lstResults.Location.X;

            int pw = pictureBox1.Width + tabFunction.Width + EdgeSpace * 4;
            if (this.Width < pw) this.Width = pw;

            int ph = lstResults.Top + EdgeSpace * 8;
            if (this.Height < ph) this.Height = ph;

            // At width 909 the picture sits at 909 - 25 - 153 = 731. The cast truncates, so a
            // margin of 11 gives 27, not 27.5.
            pictureBox1.Left = this.Width - (int)(EdgeSpace * 2.5) - pictureBox1.Width;
            // At 909 by 287 the list becomes 874 wide and 287 - 207 - 50 = 30 high.
            lstResults.Size = new Size(this.Width - (int)(EdgeSpace * 3.5), this.Height - lstResults.Top - EdgeSpace * 5);
        }

        /// <summary>
        /// Prefills the shared dialog from MyBootloader. On OK, SetFiles stores the choices, Load
        /// reads the files, and the names and three checksums are shown in hex; Cancel changes
        /// nothing.
        /// </summary>
        private void UpgradeSetFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgUpgrade;
                MyUpgradeSetFilesForm.CodeFileName = MyBootloader.CodeFileName;
                MyUpgradeSetFilesForm.MfrDataFileName = MyBootloader.MfrDataFileName;
                MyUpgradeSetFilesForm.MatrixDataFileName = MyBootloader.MatrixDataFileName;
                MyUpgradeSetFilesForm.CodeFilePassword = MyBootloader.CodeFilePassword;
                if (MyUpgradeSetFilesForm.ShowDialog() == DialogResult.OK)
                {
                    MyBootloader.SetFiles(MyUpgradeSetFilesForm.CodeFileName, MyUpgradeSetFilesForm.CodeFilePassword, MyUpgradeSetFilesForm.MfrDataFileName, MyUpgradeSetFilesForm.MatrixDataFileName);
                    MyBootloader.Load();
                    txtUpgradeCodeFileName.Text = MyBootloader.CodeFileName;
                    txtUpgradeMatrixFileName.Text = MyBootloader.MatrixDataFileName;
                    txtUpgradeMfrFileName.Text = MyBootloader.MfrDataFileName;
                    lblUpgradeCodeChecksum.Text = "0x" + MyBootloader.LoadedCodeChecksum.ToString("X");
                    lblUpgradeMatrixChecksum.Text = "0x" + MyBootloader.LoadedMatrixDataChecksum.ToString("X");
                    lblUpgradeMfrChecksum.Text = "0x" + MyBootloader.LoadedMfrDataChecksum.ToString("X");
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void UpgradeProgramVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                btnUpgradeProgram.Enabled = false;
                tabFunction.SelectedTab = tpgUpgrade;
                // File selection happens before any device search. If the dialog is cancelled, the
                // second check fails and nothing is programmed.
                if (!MyBootloader.AreFilesSelected())
                {
                    UpgradeSetFilesToolStripMenuItem_Click(sender, e);
                }
                if (MyBootloader.AreFilesSelected())
                {
                    MyBootloader.FindDevice();
                    if (MyBootloader.Commander.myDeviceDetected)
                    {
                        // Program is called with false here, and the counter is shown for both
                        // outcomes.
                        if (MyBootloader.Program(false)) Common.DisplayResultNextLine("Program --- OK (" + MyBootloader.ProgramCounter + ")"); else Common.DisplayResultNextLine("Program --- FAILED (" + MyBootloader.ProgramCounter + ")");
                        lblUpgradeProgramCounter.Text = MyBootloader.ProgramCounter.ToString();
                    }
                }
                Common.FlushMouseMessages();
                // Re-enabled on the normal path here and on the exception path in the catch.
                btnUpgradeProgram.Enabled = true;
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                btnUpgradeProgram.Enabled = true;
            }
        }

        private void UpgradeSaveToFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu path never reads code; only the Ctrl+F12 shortcut passes saveCode as true
            // with a password.
            UpgradeSave(false, "");
        }

        /// <summary>
        /// Reads the device and writes files named after one base path. The chosen name loses its
        /// extension and everything from "_Code", "_MfrData" or "_MatrixData" on. Picking
        /// Board_MfrData.bin gives base Board and writes Board_MfrData.bin and
        /// Board_MatrixData.bin, plus Board_Code.bin when saveCode is true.
        /// </summary>
        private void UpgradeSave(bool saveCode, string password)
        {
            try
            {
                tabFunction.SelectedTab = tpgUpgrade;
                MyBootloader.FindDevice();
                if (MyBootloader.Commander.myDeviceDetected)
                {
                    saveFileDialog1.Title = "Save Files";
                    saveFileDialog1.FileName = "";
                    saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        file_name = saveFileDialog1.FileName;
                        int separator = file_name.LastIndexOf(".");
                        // Requiring separator > 0 leaves intact a name whose only dot is its first
                        // character.
                        if (separator > 0) file_name = file_name.Substring(0, separator);
                        // IndexOf searches the full path, so the first match anywhere in it,
                        // directories included, sets the cut. "_Code" is tried before the other
                        // two suffixes.
                        separator = file_name.IndexOf("_Code");
                        if (separator < 0) separator = file_name.IndexOf("_MfrData");
                        if (separator < 0) separator = file_name.IndexOf("_MatrixData");
                        if (separator >= 0) file_name = file_name.Substring(0, separator);
                        // Read is given true and saveCode. A false result writes nothing.
                        if (MyBootloader.Read(true, saveCode))
                        {
                            // Without code, Save gets empty strings for the code file name and the
                            // password.
                            if (saveCode) MyBootloader.Save(file_name + "_Code.bin", password, file_name + "_MfrData.bin", file_name + "_MatrixData.bin"); else MyBootloader.Save("", "", file_name + "_MfrData.bin", file_name + "_MatrixData.bin");
                            Common.DisplayResultNextLine("Save --- OK");
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Save --- FAILED");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void UpgradeVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgUpgrade;
                // Unlike programming, the device search here comes before file selection, so no
                // file dialog opens without a device.
                MyBootloader.FindDevice();
                if (MyBootloader.Commander.myDeviceDetected)
                {
                    if (!MyBootloader.AreFilesSelected())
                    {
                        UpgradeSetFilesToolStripMenuItem_Click(sender, e);
                    }
                    if (MyBootloader.AreFilesSelected())
                    {
                        // Verify is called with true and false.
                        if (MyBootloader.Verify(true, false)) Common.DisplayResultNextLine("Verification --- OK"); else Common.DisplayResultNextLine("Verification --- FAILED");
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void btnUpgradeLoad_Click(object sender, EventArgs e)
        {
            UpgradeSetFilesToolStripMenuItem_Click(sender, e);
        }

        private void btnUpgradeProgram_Click(object sender, EventArgs e)
        {
            UpgradeProgramVerifyToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Ctrl+F12 and Ctrl+F11 are shortcuts with no menu entry. Each asks for a password and, on
        /// OK, saves including code: Ctrl+F12 for the USB updater, Ctrl+F11 for the serial updater.
        /// Returning true marks the key handled even when the password dialog is cancelled; other
        /// keys go to the base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Get Code and save
            if (keyData == (Keys.F12 | Keys.Control))
            {
                frmInputPassword f = new frmInputPassword();
                if (f.ShowDialog() == DialogResult.OK)
                {
                    UpgradeSave(true, f.Password);
                }
                return true;
            }
            else if (keyData == (Keys.F11 | Keys.Control))
            {
                frmInputPassword f = new frmInputPassword();
                if (f.ShowDialog() == DialogResult.OK)
                {
                    SerialSave(true, f.Password);
                }
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void SerialLoadFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgSerialUpdater;
                // An empty port opens the settings dialog first. If the port is still empty
                // afterwards, the handler stops without showing the file dialog.
                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName)) SerialSettingsToolStripMenuItem_Click(null, null);
                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName)) return;
                MySerialSetFilesForm.CodeFileName = MySerialUpdater.CodeFileName;
                MySerialSetFilesForm.MfrDataFileName = MySerialUpdater.MfrDataFileName;
                MySerialSetFilesForm.MatrixDataFileName = MySerialUpdater.MatrixDataFileName;
                MySerialSetFilesForm.CodeFilePassword = MySerialUpdater.CodeFilePassword;
                if (MySerialSetFilesForm.ShowDialog() == DialogResult.OK)
                {
                    // Same sequence as the USB updater: store the choices, load the files, then
                    // show the names and hex checksums.
                    MySerialUpdater.SetFiles(MySerialSetFilesForm.CodeFileName, MySerialSetFilesForm.CodeFilePassword, MySerialSetFilesForm.MfrDataFileName, MySerialSetFilesForm.MatrixDataFileName);
                    MySerialUpdater.Load();
                    txtSerialCodeFileName.Text = MySerialUpdater.CodeFileName;
                    txtSerialMatrixFileName.Text = MySerialUpdater.MatrixDataFileName;
                    txtSerialMfrFileName.Text = MySerialUpdater.MfrDataFileName;
                    lblSerialCodeChecksum.Text = "0x" + MySerialUpdater.LoadedCodeChecksum.ToString("X");
                    lblSerialMatrixChecksum.Text = "0x" + MySerialUpdater.LoadedMatrixDataChecksum.ToString("X");
                    lblSerialMfrChecksum.Text = "0x" + MySerialUpdater.LoadedMfrDataChecksum.ToString("X");
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void btnSerialLoadFiles_Click(object sender, EventArgs e)
        {
            SerialLoadFilesToolStripMenuItem_Click(sender, e);
        }

        private void SerialProgramVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                btnSerialProgram.Enabled = false;
                tabFunction.SelectedTab = tpgSerialUpdater;
                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName)) SerialSettingsToolStripMenuItem_Click(null, null);
                // The button is re-enabled on this early return too.
                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName)) { btnSerialProgram.Enabled = true; return; }
                if (!MySerialUpdater.AreFilesSelected())
                {
                    SerialLoadFilesToolStripMenuItem_Click(sender, e);
                }
                if (MySerialUpdater.AreFilesSelected())
                {
                    // The port is opened for each operation and closed right after it, and also in
                    // the catch, so it is not held between actions.
                    MySerialUpdater.Commander.OpenComPort(MySerialUpdater.ComPortName);
                    MySerialUpdater.FindDevice();
                    if (MySerialUpdater.Commander.myDeviceDetected)
                    {
                        // ProgramCounter is read from the SerialUpdater type, not the instance,
                        // for both the message and lblSerialProgramCounter.
                        if (MySerialUpdater.Program(false)) Common.DisplayResultNextLine("Program --- OK (" + SerialUpdater.ProgramCounter + ")"); else Common.DisplayResultNextLine("Program --- FAILED (" + SerialUpdater.ProgramCounter + ")");
                        lblSerialProgramCounter.Text = SerialUpdater.ProgramCounter.ToString();
                    }
                    MySerialUpdater.Commander.CloseComPort();
                }
                Common.FlushMouseMessages();
                btnSerialProgram.Enabled = true;
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                btnSerialProgram.Enabled = true;
                // Closed here too, so an exception does not leave the port open.
                MySerialUpdater.Commander.CloseComPort();
            }
        }

        private void btnSerialProgram_Click(object sender, EventArgs e)
        {
            SerialProgramVerifyToolStripMenuItem_Click(sender, e);
        }

        private void SerialVerifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgSerialUpdater;
                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName)) SerialSettingsToolStripMenuItem_Click(null, null);
                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName)) return;
                if (!MySerialUpdater.AreFilesSelected())
                {
                    SerialLoadFilesToolStripMenuItem_Click(sender, e);
                }
                if (MySerialUpdater.AreFilesSelected())
                {
                    // The port is opened only after the files are confirmed and closed whether or
                    // not a device answered.
                    MySerialUpdater.Commander.OpenComPort(MySerialUpdater.ComPortName);
                    MySerialUpdater.FindDevice();
                    if (MySerialUpdater.Commander.myDeviceDetected)
                    {
                        // Verify is called with true and false, as on the USB side.
                        if (MySerialUpdater.Verify(true, false)) Common.DisplayResultNextLine("Verification --- OK"); else Common.DisplayResultNextLine("Verification --- FAILED");
                    }
                    MySerialUpdater.Commander.CloseComPort();
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                // Closed in the catch as well, matching the normal path.
                MySerialUpdater.Commander.CloseComPort();
            }
        }

        private void SerialSaveFromICToFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SerialSave(false, "");
        }

        /// <summary>
        /// Same naming and Read-then-Save steps as UpgradeSave, but the COM port is opened before
        /// FindDevice and closed at the end.
        /// </summary>
        private void SerialSave(bool saveCode, string password)
        {
            try
            {
                tabFunction.SelectedTab = tpgSerialUpdater;
                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName)) SerialSettingsToolStripMenuItem_Click(null, null);
                if (string.IsNullOrEmpty(MySerialUpdater.ComPortName)) return;

                // The port stays open while the save dialog waits for the user.
                MySerialUpdater.Commander.OpenComPort(MySerialUpdater.ComPortName);
                MySerialUpdater.FindDevice();
                if (MySerialUpdater.Commander.myDeviceDetected)
                {
                    saveFileDialog1.Title = "Save Files";
                    saveFileDialog1.FileName = "";
                    saveFileDialog1.Filter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        file_name = saveFileDialog1.FileName;
                        int separator = file_name.LastIndexOf(".");
                        if (separator > 0) file_name = file_name.Substring(0, separator);
                        separator = file_name.IndexOf("_Code");
                        if (separator < 0) separator = file_name.IndexOf("_MfrData");
                        if (separator < 0) separator = file_name.IndexOf("_MatrixData");
                        if (separator >= 0) file_name = file_name.Substring(0, separator);
                        if (MySerialUpdater.Read(true, saveCode))
                        {
                            if (saveCode) MySerialUpdater.Save(file_name + "_Code.bin", password, file_name + "_MfrData.bin", file_name + "_MatrixData.bin"); else MySerialUpdater.Save("", "", file_name + "_MfrData.bin", file_name + "_MatrixData.bin");
                            Common.DisplayResultNextLine("Save --- OK");
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Save --- FAILED");
                        }
                    }
                }
                // Reached whether or not a device answered and whether or not the dialog was
                // confirmed.
                MySerialUpdater.Commander.CloseComPort();
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                MySerialUpdater.Commander.CloseComPort();
            }
        }

        private void SerialSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                tabFunction.SelectedTab = tpgSerialUpdater;
                // Prefills port, I2C address and protocol from the engine. On OK, SetSettings
                // stores all three at once.
                MySerialSettingsForm.ComPortName = MySerialUpdater.ComPortName;
                MySerialSettingsForm.I2cSlaveAddress = MySerialUpdater.I2cSlaveAddress;
                MySerialSettingsForm.Protocol = MySerialUpdater.Protocol;
                if (MySerialSettingsForm.ShowDialog() == DialogResult.OK)
                {
                    MySerialUpdater.SetSettings(MySerialSettingsForm.ComPortName, MySerialSettingsForm.I2cSlaveAddress, MySerialSettingsForm.Protocol);
                    txtSerialPortName.Text = MySerialUpdater.ComPortName;
                    // The address is shown in hex without a prefix, for example 80 as 50.
                    txtSerialI2cSlaveAddress.Text = MySerialUpdater.I2cSlaveAddress.ToString("X");
                }
            }
            catch (Exception ex)
            {
                DisplayException(this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }
    }
}
