using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
namespace GenericHid
{
	partial class frmMain : System.Windows.Forms.Form
	{

		#region "Windows Form Designer generated code "

		public System.Windows.Forms.ToolTip ToolTip1;
		public System.Windows.Forms.CheckBox chkAutoincrement;
		public System.Windows.Forms.Timer tmrDelay;
		public System.Windows.Forms.ListBox lstResults;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem actionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem loadFileToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem programToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToFileToolStripMenuItem1;
		internal System.Windows.Forms.Button cmdProgram;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.Button cmdLoad;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ToolStripMenuItem verifyToolStripMenuItem;
		private System.Windows.Forms.Label lblLoadedBufferChecksum;
		private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblProgramCounter;
        private System.Windows.Forms.ToolStripMenuItem upgradeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem UpgradeSetFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem UpgradeProgramVerifyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem UpgradeVerifyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem UpgradeSaveToFilesToolStripMenuItem;
        private System.Windows.Forms.TabControl tabFunction;
        private System.Windows.Forms.TabPage tpgMatrixData;
        private System.Windows.Forms.TabPage tpgUpgrade;
        private System.Windows.Forms.Button btnUpgradeLoad;
        private System.Windows.Forms.Label lblUpgradeProgramCounter;
        internal System.Windows.Forms.Button btnUpgradeProgram;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblUpgradeCodeChecksum;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lblUpgradeMfrChecksum;
        private System.Windows.Forms.Label lblUpgradeMatrixChecksum;
        private System.Windows.Forms.TextBox txtUpgradeMfrFileName;
        private System.Windows.Forms.TextBox txtUpgradeMatrixFileName;
        private System.Windows.Forms.TextBox txtUpgradeCodeFileName;
        private System.Windows.Forms.TextBox txtMatrixFileName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolStripMenuItem serialUpdaterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SerialLoadFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SerialProgramVerifyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SerialVerifyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SerialSaveFromICToFilesToolStripMenuItem;
        private System.Windows.Forms.TabPage tpgSerialUpdater;
        private System.Windows.Forms.Label lblSerialMfrChecksum;
        private System.Windows.Forms.Label lblSerialMatrixChecksum;
        private System.Windows.Forms.TextBox txtSerialMfrFileName;
        private System.Windows.Forms.TextBox txtSerialMatrixFileName;
        private System.Windows.Forms.TextBox txtSerialCodeFileName;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button btnSerialLoadFiles;
        private System.Windows.Forms.Label lblSerialProgramCounter;
        internal System.Windows.Forms.Button btnSerialProgram;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label lblSerialCodeChecksum;
        private System.Windows.Forms.TextBox txtSerialPortName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripMenuItem SerialSettingsToolStripMenuItem;
        private System.Windows.Forms.TextBox txtSerialI2cSlaveAddress;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.chkAutoincrement = new System.Windows.Forms.CheckBox();
            this.tmrDelay = new System.Windows.Forms.Timer(this.components);
            this.lstResults = new System.Windows.Forms.ListBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadFileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.programToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.verifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToFileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.upgradeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpgradeSetFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpgradeProgramVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpgradeVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpgradeSaveToFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serialUpdaterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialLoadFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialProgramVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialVerifyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialSaveFromICToFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdProgram = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.cmdLoad = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblLoadedBufferChecksum = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblProgramCounter = new System.Windows.Forms.Label();
            this.tabFunction = new System.Windows.Forms.TabControl();
            this.tpgMatrixData = new System.Windows.Forms.TabPage();
            this.txtMatrixFileName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tpgUpgrade = new System.Windows.Forms.TabPage();
            this.lblUpgradeMfrChecksum = new System.Windows.Forms.Label();
            this.lblUpgradeMatrixChecksum = new System.Windows.Forms.Label();
            this.txtUpgradeMfrFileName = new System.Windows.Forms.TextBox();
            this.txtUpgradeMatrixFileName = new System.Windows.Forms.TextBox();
            this.txtUpgradeCodeFileName = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btnUpgradeLoad = new System.Windows.Forms.Button();
            this.lblUpgradeProgramCounter = new System.Windows.Forms.Label();
            this.btnUpgradeProgram = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblUpgradeCodeChecksum = new System.Windows.Forms.Label();
            this.tpgSerialUpdater = new System.Windows.Forms.TabPage();
            this.txtSerialI2cSlaveAddress = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtSerialPortName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblSerialMfrChecksum = new System.Windows.Forms.Label();
            this.lblSerialMatrixChecksum = new System.Windows.Forms.Label();
            this.txtSerialMfrFileName = new System.Windows.Forms.TextBox();
            this.txtSerialMatrixFileName = new System.Windows.Forms.TextBox();
            this.txtSerialCodeFileName = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.btnSerialLoadFiles = new System.Windows.Forms.Button();
            this.lblSerialProgramCounter = new System.Windows.Forms.Label();
            this.btnSerialProgram = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lblSerialCodeChecksum = new System.Windows.Forms.Label();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabFunction.SuspendLayout();
            this.tpgMatrixData.SuspendLayout();
            this.tpgUpgrade.SuspendLayout();
            this.tpgSerialUpdater.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkAutoincrement
            // 
            this.chkAutoincrement.BackColor = System.Drawing.SystemColors.Control;
            this.chkAutoincrement.Checked = true;
            this.chkAutoincrement.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoincrement.Cursor = System.Windows.Forms.Cursors.Default;
            this.chkAutoincrement.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkAutoincrement.Location = new System.Drawing.Point(444, 101);
            this.chkAutoincrement.Name = "chkAutoincrement";
            this.chkAutoincrement.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkAutoincrement.Size = new System.Drawing.Size(132, 28);
            this.chkAutoincrement.TabIndex = 6;
            this.chkAutoincrement.Text = "Automatic Program";
            this.chkAutoincrement.UseVisualStyleBackColor = false;
            this.chkAutoincrement.Visible = false;
            // 
            // tmrDelay
            // 
            this.tmrDelay.Interval = 1;
            // 
            // lstResults
            // 
            this.lstResults.BackColor = System.Drawing.SystemColors.Window;
            this.lstResults.Cursor = System.Windows.Forms.Cursors.Default;
            this.lstResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstResults.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lstResults.HorizontalScrollbar = true;
            this.lstResults.IntegralHeight = false;
            this.lstResults.ItemHeight = 16;
            this.lstResults.Location = new System.Drawing.Point(10, 207);
            this.lstResults.Name = "lstResults";
            this.lstResults.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lstResults.Size = new System.Drawing.Size(875, 292);
            this.lstResults.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.actionToolStripMenuItem,
            this.upgradeToolStripMenuItem,
            this.serialUpdaterToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(897, 24);
            this.menuStrip1.TabIndex = 12;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(93, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // actionToolStripMenuItem
            // 
            this.actionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadFileToolStripMenuItem1,
            this.programToolStripMenuItem,
            this.verifyToolStripMenuItem,
            this.saveToFileToolStripMenuItem1});
            this.actionToolStripMenuItem.Name = "actionToolStripMenuItem";
            this.actionToolStripMenuItem.Size = new System.Drawing.Size(80, 20);
            this.actionToolStripMenuItem.Text = "&Matrix Data";
            // 
            // loadFileToolStripMenuItem1
            // 
            this.loadFileToolStripMenuItem1.Name = "loadFileToolStripMenuItem1";
            this.loadFileToolStripMenuItem1.Size = new System.Drawing.Size(188, 22);
            this.loadFileToolStripMenuItem1.Text = "&Load File ...";
            this.loadFileToolStripMenuItem1.Click += new System.EventHandler(this.loadFileToolStripMenuItem1_Click);
            // 
            // programToolStripMenuItem
            // 
            this.programToolStripMenuItem.Name = "programToolStripMenuItem";
            this.programToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.programToolStripMenuItem.Text = "&Program && Verify";
            this.programToolStripMenuItem.Click += new System.EventHandler(this.programToolStripMenuItem_Click);
            // 
            // verifyToolStripMenuItem
            // 
            this.verifyToolStripMenuItem.Name = "verifyToolStripMenuItem";
            this.verifyToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.verifyToolStripMenuItem.Text = "&Verify";
            this.verifyToolStripMenuItem.Click += new System.EventHandler(this.verifyToolStripMenuItem_Click);
            // 
            // saveToFileToolStripMenuItem1
            // 
            this.saveToFileToolStripMenuItem1.Name = "saveToFileToolStripMenuItem1";
            this.saveToFileToolStripMenuItem1.Size = new System.Drawing.Size(188, 22);
            this.saveToFileToolStripMenuItem1.Text = "&Save from IC to File ...";
            this.saveToFileToolStripMenuItem1.Click += new System.EventHandler(this.saveToFileToolStripMenuItem1_Click);
            // 
            // upgradeToolStripMenuItem
            // 
            this.upgradeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.UpgradeSetFilesToolStripMenuItem,
            this.UpgradeProgramVerifyToolStripMenuItem,
            this.UpgradeVerifyToolStripMenuItem,
            this.UpgradeSaveToFilesToolStripMenuItem});
            this.upgradeToolStripMenuItem.Name = "upgradeToolStripMenuItem";
            this.upgradeToolStripMenuItem.Size = new System.Drawing.Size(85, 20);
            this.upgradeToolStripMenuItem.Text = "&USB Updater";
            // 
            // UpgradeSetFilesToolStripMenuItem
            // 
            this.UpgradeSetFilesToolStripMenuItem.Name = "UpgradeSetFilesToolStripMenuItem";
            this.UpgradeSetFilesToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.UpgradeSetFilesToolStripMenuItem.Text = "&Load Files ...";
            this.UpgradeSetFilesToolStripMenuItem.Click += new System.EventHandler(this.UpgradeSetFilesToolStripMenuItem_Click);
            // 
            // UpgradeProgramVerifyToolStripMenuItem
            // 
            this.UpgradeProgramVerifyToolStripMenuItem.Name = "UpgradeProgramVerifyToolStripMenuItem";
            this.UpgradeProgramVerifyToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.UpgradeProgramVerifyToolStripMenuItem.Text = "&Program && Verify";
            this.UpgradeProgramVerifyToolStripMenuItem.Click += new System.EventHandler(this.UpgradeProgramVerifyToolStripMenuItem_Click);
            // 
            // UpgradeVerifyToolStripMenuItem
            // 
            this.UpgradeVerifyToolStripMenuItem.Name = "UpgradeVerifyToolStripMenuItem";
            this.UpgradeVerifyToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.UpgradeVerifyToolStripMenuItem.Text = "&Verify";
            this.UpgradeVerifyToolStripMenuItem.Click += new System.EventHandler(this.UpgradeVerifyToolStripMenuItem_Click);
            // 
            // UpgradeSaveToFilesToolStripMenuItem
            // 
            this.UpgradeSaveToFilesToolStripMenuItem.Name = "UpgradeSaveToFilesToolStripMenuItem";
            this.UpgradeSaveToFilesToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.UpgradeSaveToFilesToolStripMenuItem.Text = "&Save from IC to Files ...";
            this.UpgradeSaveToFilesToolStripMenuItem.Click += new System.EventHandler(this.UpgradeSaveToFilesToolStripMenuItem_Click);
            // 
            // serialUpdaterToolStripMenuItem
            // 
            this.serialUpdaterToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SerialSettingsToolStripMenuItem,
            this.SerialLoadFilesToolStripMenuItem,
            this.SerialProgramVerifyToolStripMenuItem,
            this.SerialVerifyToolStripMenuItem,
            this.SerialSaveFromICToFilesToolStripMenuItem});
            this.serialUpdaterToolStripMenuItem.Name = "serialUpdaterToolStripMenuItem";
            this.serialUpdaterToolStripMenuItem.Size = new System.Drawing.Size(92, 20);
            this.serialUpdaterToolStripMenuItem.Text = "&Serial Updater";
            // 
            // SerialSettingsToolStripMenuItem
            // 
            this.SerialSettingsToolStripMenuItem.Name = "SerialSettingsToolStripMenuItem";
            this.SerialSettingsToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.SerialSettingsToolStripMenuItem.Text = "Settings ...";
            this.SerialSettingsToolStripMenuItem.Click += new System.EventHandler(this.SerialSettingsToolStripMenuItem_Click);
            // 
            // SerialLoadFilesToolStripMenuItem
            // 
            this.SerialLoadFilesToolStripMenuItem.Name = "SerialLoadFilesToolStripMenuItem";
            this.SerialLoadFilesToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.SerialLoadFilesToolStripMenuItem.Text = "&Load Files ...";
            this.SerialLoadFilesToolStripMenuItem.Click += new System.EventHandler(this.SerialLoadFilesToolStripMenuItem_Click);
            // 
            // SerialProgramVerifyToolStripMenuItem
            // 
            this.SerialProgramVerifyToolStripMenuItem.Name = "SerialProgramVerifyToolStripMenuItem";
            this.SerialProgramVerifyToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.SerialProgramVerifyToolStripMenuItem.Text = "&Program && Verify";
            this.SerialProgramVerifyToolStripMenuItem.Click += new System.EventHandler(this.SerialProgramVerifyToolStripMenuItem_Click);
            // 
            // SerialVerifyToolStripMenuItem
            // 
            this.SerialVerifyToolStripMenuItem.Name = "SerialVerifyToolStripMenuItem";
            this.SerialVerifyToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.SerialVerifyToolStripMenuItem.Text = "&Verify";
            this.SerialVerifyToolStripMenuItem.Click += new System.EventHandler(this.SerialVerifyToolStripMenuItem_Click);
            // 
            // SerialSaveFromICToFilesToolStripMenuItem
            // 
            this.SerialSaveFromICToFilesToolStripMenuItem.Name = "SerialSaveFromICToFilesToolStripMenuItem";
            this.SerialSaveFromICToFilesToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.SerialSaveFromICToFilesToolStripMenuItem.Text = "&Save from IC to Files ...";
            this.SerialSaveFromICToFilesToolStripMenuItem.Click += new System.EventHandler(this.SerialSaveFromICToFilesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(281, 22);
            this.aboutToolStripMenuItem.Text = "&About Rentarel FlexMatrix Programmer";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // cmdProgram
            // 
            this.cmdProgram.BackColor = System.Drawing.SystemColors.Control;
            this.cmdProgram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdProgram.Location = new System.Drawing.Point(135, 6);
            this.cmdProgram.Name = "cmdProgram";
            this.cmdProgram.Size = new System.Drawing.Size(188, 44);
            this.cmdProgram.TabIndex = 14;
            this.cmdProgram.Text = "Program && Verify";
            this.cmdProgram.UseVisualStyleBackColor = false;
            this.cmdProgram.Click += new System.EventHandler(this.btnProgram_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // cmdLoad
            // 
            this.cmdLoad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdLoad.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdLoad.Location = new System.Drawing.Point(5, 6);
            this.cmdLoad.Name = "cmdLoad";
            this.cmdLoad.Size = new System.Drawing.Size(123, 44);
            this.cmdLoad.TabIndex = 16;
            this.cmdLoad.Text = "Load";
            this.cmdLoad.UseVisualStyleBackColor = true;
            this.cmdLoad.Click += new System.EventHandler(this.cmdLoad_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(732, 60);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(153, 49);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // lblLoadedBufferChecksum
            // 
            this.lblLoadedBufferChecksum.AutoSize = true;
            this.lblLoadedBufferChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLoadedBufferChecksum.Location = new System.Drawing.Point(608, 83);
            this.lblLoadedBufferChecksum.Name = "lblLoadedBufferChecksum";
            this.lblLoadedBufferChecksum.Size = new System.Drawing.Size(63, 16);
            this.lblLoadedBufferChecksum.TabIndex = 17;
            this.lblLoadedBufferChecksum.Text = "0x00000";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(344, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(124, 16);
            this.label2.TabIndex = 19;
            this.label2.Text = "ProgramCounter:";
            // 
            // lblProgramCounter
            // 
            this.lblProgramCounter.AutoSize = true;
            this.lblProgramCounter.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProgramCounter.Location = new System.Drawing.Point(505, 22);
            this.lblProgramCounter.Name = "lblProgramCounter";
            this.lblProgramCounter.Size = new System.Drawing.Size(16, 16);
            this.lblProgramCounter.TabIndex = 20;
            this.lblProgramCounter.Text = "0";
            // 
            // tabFunction
            // 
            this.tabFunction.Appearance = System.Windows.Forms.TabAppearance.Buttons;
            this.tabFunction.Controls.Add(this.tpgMatrixData);
            this.tabFunction.Controls.Add(this.tpgUpgrade);
            this.tabFunction.Controls.Add(this.tpgSerialUpdater);
            this.tabFunction.ItemSize = new System.Drawing.Size(120, 24);
            this.tabFunction.Location = new System.Drawing.Point(10, 32);
            this.tabFunction.Name = "tabFunction";
            this.tabFunction.SelectedIndex = 0;
            this.tabFunction.Size = new System.Drawing.Size(716, 165);
            this.tabFunction.TabIndex = 21;
            // 
            // tpgMatrixData
            // 
            this.tpgMatrixData.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tpgMatrixData.Controls.Add(this.txtMatrixFileName);
            this.tpgMatrixData.Controls.Add(this.label3);
            this.tpgMatrixData.Controls.Add(this.cmdLoad);
            this.tpgMatrixData.Controls.Add(this.lblProgramCounter);
            this.tpgMatrixData.Controls.Add(this.cmdProgram);
            this.tpgMatrixData.Controls.Add(this.chkAutoincrement);
            this.tpgMatrixData.Controls.Add(this.label2);
            this.tpgMatrixData.Controls.Add(this.lblLoadedBufferChecksum);
            this.tpgMatrixData.Location = new System.Drawing.Point(4, 28);
            this.tpgMatrixData.Name = "tpgMatrixData";
            this.tpgMatrixData.Padding = new System.Windows.Forms.Padding(3);
            this.tpgMatrixData.Size = new System.Drawing.Size(708, 133);
            this.tpgMatrixData.TabIndex = 0;
            this.tpgMatrixData.Text = "Matrix Data";
            this.tpgMatrixData.UseVisualStyleBackColor = true;
            // 
            // txtMatrixFileName
            // 
            this.txtMatrixFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMatrixFileName.Location = new System.Drawing.Point(121, 80);
            this.txtMatrixFileName.Name = "txtMatrixFileName";
            this.txtMatrixFileName.ReadOnly = true;
            this.txtMatrixFileName.Size = new System.Drawing.Size(481, 21);
            this.txtMatrixFileName.TabIndex = 32;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(6, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(103, 16);
            this.label3.TabIndex = 31;
            this.label3.Text = "Matrix Data File:";
            // 
            // tpgUpgrade
            // 
            this.tpgUpgrade.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tpgUpgrade.Controls.Add(this.lblUpgradeMfrChecksum);
            this.tpgUpgrade.Controls.Add(this.lblUpgradeMatrixChecksum);
            this.tpgUpgrade.Controls.Add(this.txtUpgradeMfrFileName);
            this.tpgUpgrade.Controls.Add(this.txtUpgradeMatrixFileName);
            this.tpgUpgrade.Controls.Add(this.txtUpgradeCodeFileName);
            this.tpgUpgrade.Controls.Add(this.label8);
            this.tpgUpgrade.Controls.Add(this.label7);
            this.tpgUpgrade.Controls.Add(this.btnUpgradeLoad);
            this.tpgUpgrade.Controls.Add(this.lblUpgradeProgramCounter);
            this.tpgUpgrade.Controls.Add(this.btnUpgradeProgram);
            this.tpgUpgrade.Controls.Add(this.label4);
            this.tpgUpgrade.Controls.Add(this.label5);
            this.tpgUpgrade.Controls.Add(this.lblUpgradeCodeChecksum);
            this.tpgUpgrade.Location = new System.Drawing.Point(4, 28);
            this.tpgUpgrade.Name = "tpgUpgrade";
            this.tpgUpgrade.Padding = new System.Windows.Forms.Padding(3);
            this.tpgUpgrade.Size = new System.Drawing.Size(708, 133);
            this.tpgUpgrade.TabIndex = 1;
            this.tpgUpgrade.Text = "USB Updater";
            this.tpgUpgrade.UseVisualStyleBackColor = true;
            // 
            // lblUpgradeMfrChecksum
            // 
            this.lblUpgradeMfrChecksum.AutoSize = true;
            this.lblUpgradeMfrChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeMfrChecksum.Location = new System.Drawing.Point(608, 109);
            this.lblUpgradeMfrChecksum.Name = "lblUpgradeMfrChecksum";
            this.lblUpgradeMfrChecksum.Size = new System.Drawing.Size(63, 16);
            this.lblUpgradeMfrChecksum.TabIndex = 33;
            this.lblUpgradeMfrChecksum.Text = "0x00000";
            // 
            // lblUpgradeMatrixChecksum
            // 
            this.lblUpgradeMatrixChecksum.AutoSize = true;
            this.lblUpgradeMatrixChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeMatrixChecksum.Location = new System.Drawing.Point(608, 83);
            this.lblUpgradeMatrixChecksum.Name = "lblUpgradeMatrixChecksum";
            this.lblUpgradeMatrixChecksum.Size = new System.Drawing.Size(63, 16);
            this.lblUpgradeMatrixChecksum.TabIndex = 32;
            this.lblUpgradeMatrixChecksum.Text = "0x00000";
            // 
            // txtUpgradeMfrFileName
            // 
            this.txtUpgradeMfrFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUpgradeMfrFileName.Location = new System.Drawing.Point(121, 106);
            this.txtUpgradeMfrFileName.Name = "txtUpgradeMfrFileName";
            this.txtUpgradeMfrFileName.ReadOnly = true;
            this.txtUpgradeMfrFileName.Size = new System.Drawing.Size(481, 21);
            this.txtUpgradeMfrFileName.TabIndex = 31;
            // 
            // txtUpgradeMatrixFileName
            // 
            this.txtUpgradeMatrixFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUpgradeMatrixFileName.Location = new System.Drawing.Point(121, 80);
            this.txtUpgradeMatrixFileName.Name = "txtUpgradeMatrixFileName";
            this.txtUpgradeMatrixFileName.ReadOnly = true;
            this.txtUpgradeMatrixFileName.Size = new System.Drawing.Size(481, 21);
            this.txtUpgradeMatrixFileName.TabIndex = 30;
            // 
            // txtUpgradeCodeFileName
            // 
            this.txtUpgradeCodeFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUpgradeCodeFileName.Location = new System.Drawing.Point(121, 55);
            this.txtUpgradeCodeFileName.Name = "txtUpgradeCodeFileName";
            this.txtUpgradeCodeFileName.ReadOnly = true;
            this.txtUpgradeCodeFileName.Size = new System.Drawing.Size(481, 21);
            this.txtUpgradeCodeFileName.TabIndex = 29;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(6, 80);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(103, 16);
            this.label8.TabIndex = 28;
            this.label8.Text = "Matrix Data File:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(6, 58);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(69, 16);
            this.label7.TabIndex = 27;
            this.label7.Text = "Code File:";
            // 
            // btnUpgradeLoad
            // 
            this.btnUpgradeLoad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUpgradeLoad.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUpgradeLoad.Location = new System.Drawing.Point(5, 6);
            this.btnUpgradeLoad.Name = "btnUpgradeLoad";
            this.btnUpgradeLoad.Size = new System.Drawing.Size(123, 44);
            this.btnUpgradeLoad.TabIndex = 22;
            this.btnUpgradeLoad.Text = "Load Files";
            this.btnUpgradeLoad.UseVisualStyleBackColor = true;
            this.btnUpgradeLoad.Click += new System.EventHandler(this.btnUpgradeLoad_Click);
            // 
            // lblUpgradeProgramCounter
            // 
            this.lblUpgradeProgramCounter.AutoSize = true;
            this.lblUpgradeProgramCounter.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeProgramCounter.Location = new System.Drawing.Point(505, 22);
            this.lblUpgradeProgramCounter.Name = "lblUpgradeProgramCounter";
            this.lblUpgradeProgramCounter.Size = new System.Drawing.Size(16, 16);
            this.lblUpgradeProgramCounter.TabIndex = 26;
            this.lblUpgradeProgramCounter.Text = "0";
            // 
            // btnUpgradeProgram
            // 
            this.btnUpgradeProgram.BackColor = System.Drawing.SystemColors.Control;
            this.btnUpgradeProgram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUpgradeProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUpgradeProgram.Location = new System.Drawing.Point(135, 6);
            this.btnUpgradeProgram.Name = "btnUpgradeProgram";
            this.btnUpgradeProgram.Size = new System.Drawing.Size(188, 44);
            this.btnUpgradeProgram.TabIndex = 21;
            this.btnUpgradeProgram.Text = "Program && Verify";
            this.btnUpgradeProgram.UseVisualStyleBackColor = false;
            this.btnUpgradeProgram.Click += new System.EventHandler(this.btnUpgradeProgram_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(344, 22);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(124, 16);
            this.label4.TabIndex = 25;
            this.label4.Text = "ProgramCounter:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(6, 102);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(86, 16);
            this.label5.TabIndex = 24;
            this.label5.Text = "Mfr Data File:";
            // 
            // lblUpgradeCodeChecksum
            // 
            this.lblUpgradeCodeChecksum.AutoSize = true;
            this.lblUpgradeCodeChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeCodeChecksum.Location = new System.Drawing.Point(608, 59);
            this.lblUpgradeCodeChecksum.Name = "lblUpgradeCodeChecksum";
            this.lblUpgradeCodeChecksum.Size = new System.Drawing.Size(63, 16);
            this.lblUpgradeCodeChecksum.TabIndex = 23;
            this.lblUpgradeCodeChecksum.Text = "0x00000";
            // 
            // tpgSerialUpdater
            // 
            this.tpgSerialUpdater.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tpgSerialUpdater.Controls.Add(this.txtSerialI2cSlaveAddress);
            this.tpgSerialUpdater.Controls.Add(this.label6);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialPortName);
            this.tpgSerialUpdater.Controls.Add(this.label1);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialMfrChecksum);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialMatrixChecksum);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialMfrFileName);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialMatrixFileName);
            this.tpgSerialUpdater.Controls.Add(this.txtSerialCodeFileName);
            this.tpgSerialUpdater.Controls.Add(this.label9);
            this.tpgSerialUpdater.Controls.Add(this.label10);
            this.tpgSerialUpdater.Controls.Add(this.btnSerialLoadFiles);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialProgramCounter);
            this.tpgSerialUpdater.Controls.Add(this.btnSerialProgram);
            this.tpgSerialUpdater.Controls.Add(this.label12);
            this.tpgSerialUpdater.Controls.Add(this.label13);
            this.tpgSerialUpdater.Controls.Add(this.lblSerialCodeChecksum);
            this.tpgSerialUpdater.Location = new System.Drawing.Point(4, 28);
            this.tpgSerialUpdater.Name = "tpgSerialUpdater";
            this.tpgSerialUpdater.Padding = new System.Windows.Forms.Padding(3);
            this.tpgSerialUpdater.Size = new System.Drawing.Size(708, 133);
            this.tpgSerialUpdater.TabIndex = 2;
            this.tpgSerialUpdater.Text = "Serial Updater";
            this.tpgSerialUpdater.UseVisualStyleBackColor = true;
            // 
            // txtSerialI2cSlaveAddress
            // 
            this.txtSerialI2cSlaveAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialI2cSlaveAddress.Location = new System.Drawing.Point(623, 29);
            this.txtSerialI2cSlaveAddress.Name = "txtSerialI2cSlaveAddress";
            this.txtSerialI2cSlaveAddress.ReadOnly = true;
            this.txtSerialI2cSlaveAddress.Size = new System.Drawing.Size(48, 21);
            this.txtSerialI2cSlaveAddress.TabIndex = 50;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(502, 32);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(122, 16);
            this.label6.TabIndex = 49;
            this.label6.Text = "I2C Slave Address:";
            // 
            // txtSerialPortName
            // 
            this.txtSerialPortName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialPortName.Location = new System.Drawing.Point(390, 29);
            this.txtSerialPortName.Name = "txtSerialPortName";
            this.txtSerialPortName.ReadOnly = true;
            this.txtSerialPortName.Size = new System.Drawing.Size(106, 21);
            this.txtSerialPortName.TabIndex = 48;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(344, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 16);
            this.label1.TabIndex = 47;
            this.label1.Text = "Port:";
            // 
            // lblSerialMfrChecksum
            // 
            this.lblSerialMfrChecksum.AutoSize = true;
            this.lblSerialMfrChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialMfrChecksum.Location = new System.Drawing.Point(608, 109);
            this.lblSerialMfrChecksum.Name = "lblSerialMfrChecksum";
            this.lblSerialMfrChecksum.Size = new System.Drawing.Size(63, 16);
            this.lblSerialMfrChecksum.TabIndex = 46;
            this.lblSerialMfrChecksum.Text = "0x00000";
            // 
            // lblSerialMatrixChecksum
            // 
            this.lblSerialMatrixChecksum.AutoSize = true;
            this.lblSerialMatrixChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialMatrixChecksum.Location = new System.Drawing.Point(608, 83);
            this.lblSerialMatrixChecksum.Name = "lblSerialMatrixChecksum";
            this.lblSerialMatrixChecksum.Size = new System.Drawing.Size(63, 16);
            this.lblSerialMatrixChecksum.TabIndex = 45;
            this.lblSerialMatrixChecksum.Text = "0x00000";
            // 
            // txtSerialMfrFileName
            // 
            this.txtSerialMfrFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialMfrFileName.Location = new System.Drawing.Point(121, 106);
            this.txtSerialMfrFileName.Name = "txtSerialMfrFileName";
            this.txtSerialMfrFileName.ReadOnly = true;
            this.txtSerialMfrFileName.Size = new System.Drawing.Size(481, 21);
            this.txtSerialMfrFileName.TabIndex = 44;
            // 
            // txtSerialMatrixFileName
            // 
            this.txtSerialMatrixFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialMatrixFileName.Location = new System.Drawing.Point(121, 80);
            this.txtSerialMatrixFileName.Name = "txtSerialMatrixFileName";
            this.txtSerialMatrixFileName.ReadOnly = true;
            this.txtSerialMatrixFileName.Size = new System.Drawing.Size(481, 21);
            this.txtSerialMatrixFileName.TabIndex = 43;
            // 
            // txtSerialCodeFileName
            // 
            this.txtSerialCodeFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSerialCodeFileName.Location = new System.Drawing.Point(121, 55);
            this.txtSerialCodeFileName.Name = "txtSerialCodeFileName";
            this.txtSerialCodeFileName.ReadOnly = true;
            this.txtSerialCodeFileName.Size = new System.Drawing.Size(481, 21);
            this.txtSerialCodeFileName.TabIndex = 42;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(6, 80);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(103, 16);
            this.label9.TabIndex = 41;
            this.label9.Text = "Matrix Data File:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(6, 58);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(69, 16);
            this.label10.TabIndex = 40;
            this.label10.Text = "Code File:";
            // 
            // btnSerialLoadFiles
            // 
            this.btnSerialLoadFiles.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSerialLoadFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSerialLoadFiles.Location = new System.Drawing.Point(5, 6);
            this.btnSerialLoadFiles.Name = "btnSerialLoadFiles";
            this.btnSerialLoadFiles.Size = new System.Drawing.Size(123, 44);
            this.btnSerialLoadFiles.TabIndex = 35;
            this.btnSerialLoadFiles.Text = "Load Files";
            this.btnSerialLoadFiles.UseVisualStyleBackColor = true;
            this.btnSerialLoadFiles.Click += new System.EventHandler(this.btnSerialLoadFiles_Click);
            // 
            // lblSerialProgramCounter
            // 
            this.lblSerialProgramCounter.AutoSize = true;
            this.lblSerialProgramCounter.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialProgramCounter.Location = new System.Drawing.Point(525, 6);
            this.lblSerialProgramCounter.Name = "lblSerialProgramCounter";
            this.lblSerialProgramCounter.Size = new System.Drawing.Size(16, 16);
            this.lblSerialProgramCounter.TabIndex = 39;
            this.lblSerialProgramCounter.Text = "0";
            // 
            // btnSerialProgram
            // 
            this.btnSerialProgram.BackColor = System.Drawing.SystemColors.Control;
            this.btnSerialProgram.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSerialProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSerialProgram.Location = new System.Drawing.Point(135, 6);
            this.btnSerialProgram.Name = "btnSerialProgram";
            this.btnSerialProgram.Size = new System.Drawing.Size(188, 44);
            this.btnSerialProgram.TabIndex = 34;
            this.btnSerialProgram.Text = "Program && Verify";
            this.btnSerialProgram.UseVisualStyleBackColor = false;
            this.btnSerialProgram.Click += new System.EventHandler(this.btnSerialProgram_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(344, 6);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(124, 16);
            this.label12.TabIndex = 38;
            this.label12.Text = "ProgramCounter:";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(6, 102);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(86, 16);
            this.label13.TabIndex = 37;
            this.label13.Text = "Mfr Data File:";
            // 
            // lblSerialCodeChecksum
            // 
            this.lblSerialCodeChecksum.AutoSize = true;
            this.lblSerialCodeChecksum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialCodeChecksum.Location = new System.Drawing.Point(608, 59);
            this.lblSerialCodeChecksum.Name = "lblSerialCodeChecksum";
            this.lblSerialCodeChecksum.Size = new System.Drawing.Size(63, 16);
            this.lblSerialCodeChecksum.TabIndex = 36;
            this.lblSerialCodeChecksum.Text = "0x00000";
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 15);
            this.ClientSize = new System.Drawing.Size(897, 511);
            this.Controls.Add(this.tabFunction);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lstResults);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(21, 28);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Rentarel FlexMatrix Programmer V1.0";
            this.Closed += new System.EventHandler(this.frmMain_Closed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabFunction.ResumeLayout(false);
            this.tpgMatrixData.ResumeLayout(false);
            this.tpgMatrixData.PerformLayout();
            this.tpgUpgrade.ResumeLayout(false);
            this.tpgUpgrade.PerformLayout();
            this.tpgSerialUpdater.ResumeLayout(false);
            this.tpgSerialUpdater.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
