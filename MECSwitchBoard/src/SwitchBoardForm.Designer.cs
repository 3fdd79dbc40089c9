namespace MECSwitchBoard
{
    partial class SwitchBoardForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SwitchBoardForm));
            this.btnApply = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.tabPageOther = new System.Windows.Forms.TabPage();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.groupBxRemPorts = new System.Windows.Forms.GroupBox();
            this.txtBxPortAVUpdater = new System.Windows.Forms.TextBox();
            this.picBoxAVUpdater = new System.Windows.Forms.PictureBox();
            this.lblPortAVUpdater = new System.Windows.Forms.Label();
            this.picBoxAttendant = new System.Windows.Forms.PictureBox();
            this.picBoxBackend = new System.Windows.Forms.PictureBox();
            this.lblPortAttendant = new System.Windows.Forms.Label();
            this.lblPortBackend = new System.Windows.Forms.Label();
            this.txtBxPortAttend = new System.Windows.Forms.TextBox();
            this.txtBxPortBackend = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.groupBxFMNotify = new System.Windows.Forms.GroupBox();
            this.chkFMNotify = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tabPageTracing = new System.Windows.Forms.TabPage();
            this.pbTracing = new System.Windows.Forms.PictureBox();
            this.groupBxClearTracing = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.btnClearLogs = new System.Windows.Forms.Button();
            this.groupBxTracing = new System.Windows.Forms.GroupBox();
            this.chkEnableDebug = new System.Windows.Forms.CheckBox();
            this.txtBxTracing = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tabPageTS = new System.Windows.Forms.TabPage();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.groupBxEmailBackup = new System.Windows.Forms.GroupBox();
            this.chkKeepCopy = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtBxBackupCopies = new System.Windows.Forms.TextBox();
            this.lblBackupCopies = new System.Windows.Forms.Label();
            this.groupBxEmailProc = new System.Windows.Forms.GroupBox();
            this.picBoxProductProc = new System.Windows.Forms.PictureBox();
            this.btnEnableProductProc = new System.Windows.Forms.Button();
            this.btnDisableProductProc = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabcontrol = new System.Windows.Forms.TabControl();
            this.tabPageUI = new System.Windows.Forms.TabPage();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.label15 = new System.Windows.Forms.Label();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.groupBxUIMode = new System.Windows.Forms.GroupBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.LBL_NewModeDescription = new System.Windows.Forms.Label();
            this.radioBtnIIS = new System.Windows.Forms.RadioButton();
            this.radioBtnCassini = new System.Windows.Forms.RadioButton();
            this.groupBxIISConfig = new System.Windows.Forms.GroupBox();
            this.btnACL = new System.Windows.Forms.Button();
            this.txtBxRssVirtualDir = new System.Windows.Forms.TextBox();
            this.LBL_RssVirtualDirTitle = new System.Windows.Forms.Label();
            this.cmbWebsites = new System.Windows.Forms.ComboBox();
            this.txtBxVirtualDir = new System.Windows.Forms.TextBox();
            this.LBL_WebsiteNameTitle = new System.Windows.Forms.Label();
            this.LBL_VirtualDirTitle = new System.Windows.Forms.Label();
            this.txtBxIISAddress = new System.Windows.Forms.TextBox();
            this.LBL_IisAddressDescription = new System.Windows.Forms.Label();
            this.tabPageQuarantine = new System.Windows.Forms.TabPage();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.groupBxQuarUrl = new System.Windows.Forms.GroupBox();
            this.label21 = new System.Windows.Forms.Label();
            this.txtBxQuarPublicURL = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBxQuar = new System.Windows.Forms.GroupBox();
            this.label19 = new System.Windows.Forms.Label();
            this.lblFreeDiskSpaceVal = new System.Windows.Forms.Label();
            this.lblQuarStoreSize = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtBxQuarStoreLocation = new System.Windows.Forms.TextBox();
            this.lblFreeDiskSpace = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.tabPageQuarantineUpgrade = new System.Windows.Forms.TabPage();
            this.groupBxQuarUrlUpg = new System.Windows.Forms.GroupBox();
            this.label23 = new System.Windows.Forms.Label();
            this.txtBxQuarPublicURLUpgrade = new System.Windows.Forms.TextBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.groupBxQuarUpg = new System.Windows.Forms.GroupBox();
            this.label22 = new System.Windows.Forms.Label();
            this.chkUpgradeFromMe_Msec = new System.Windows.Forms.CheckBox();
            this.lblMEQuarStoreSizeUpgrade = new System.Windows.Forms.Label();
            this.lblMEQuarStoreSizeTitle = new System.Windows.Forms.Label();
            this.lblProductASLocation = new System.Windows.Forms.Label();
            this.lblProductESECLocation = new System.Windows.Forms.Label();
            this.lblProductAS = new System.Windows.Forms.Label();
            this.lblProductESEC = new System.Windows.Forms.Label();
            this.lblMainUpgradeLabel = new System.Windows.Forms.Label();
            this.lblFreeDiskSpaceUpgrade = new System.Windows.Forms.Label();
            this.lblQuarStoreSizeUpgrade = new System.Windows.Forms.Label();
            this.btnBrowseUpgrade = new System.Windows.Forms.Button();
            this.txtBxQuarStoreLocationUpgrade = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.lblQuarStoreSizeTitle = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.tabPageMoveToExchange = new System.Windows.Forms.TabPage();
            this.groupBxMTEF = new System.Windows.Forms.GroupBox();
            this.btnMteSpecifyUserAccount = new System.Windows.Forms.Button();
            this.lbMtEUsername = new System.Windows.Forms.Label();
            this.lbMteCsu = new System.Windows.Forms.Label();
            this.lbMteDesc = new System.Windows.Forms.Label();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            this.lbMteTitle = new System.Windows.Forms.Label();
            this.groupBox16 = new System.Windows.Forms.GroupBox();
            this.tabPageAD = new System.Windows.Forms.TabPage();
            this.groupBxRDir = new System.Windows.Forms.GroupBox();
            this.btnRDirTest = new System.Windows.Forms.Button();
            this.chkRDirSSL = new System.Windows.Forms.CheckBox();
            this.txtBxRDirPassword = new System.Windows.Forms.TextBox();
            this.label26 = new System.Windows.Forms.Label();
            this.txtBxRDirHost = new System.Windows.Forms.TextBox();
            this.txtBxRDirUser = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.txtBxRDirPort = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.pictureBox8 = new System.Windows.Forms.PictureBox();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tabPageLandetroDs = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.txtBxLandetroDirWCFPort = new System.Windows.Forms.TextBox();
            this.label29 = new System.Windows.Forms.Label();
            this.btnLandetroDirTest = new System.Windows.Forms.Button();
            this.chkLandetroDirSSL = new System.Windows.Forms.CheckBox();
            this.txtBxLandetroDirPassword = new System.Windows.Forms.TextBox();
            this.label30 = new System.Windows.Forms.Label();
            this.txtBxLandetroDirHost = new System.Windows.Forms.TextBox();
            this.txtBxLandetroDirUser = new System.Windows.Forms.TextBox();
            this.label31 = new System.Windows.Forms.Label();
            this.txtBxLandetroDirPort = new System.Windows.Forms.TextBox();
            this.label32 = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.pictureBox7 = new System.Windows.Forms.PictureBox();
            this.label28 = new System.Windows.Forms.Label();
            this.worker = new System.ComponentModel.BackgroundWorker();
            this.workerRemotingPortsChk = new System.ComponentModel.BackgroundWorker();
            this.workerWebHostChk = new System.ComponentModel.BackgroundWorker();
            this.tabPageOther.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            this.groupBxRemPorts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxAVUpdater)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxAttendant)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxBackend)).BeginInit();
            this.groupBxFMNotify.SuspendLayout();
            this.tabPageTracing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbTracing)).BeginInit();
            this.groupBxClearTracing.SuspendLayout();
            this.groupBxTracing.SuspendLayout();
            this.tabPageTS.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.groupBxEmailBackup.SuspendLayout();
            this.groupBxEmailProc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxProductProc)).BeginInit();
            this.tabcontrol.SuspendLayout();
            this.tabPageUI.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
            this.groupBxUIMode.SuspendLayout();
            this.groupBxIISConfig.SuspendLayout();
            this.tabPageQuarantine.SuspendLayout();
            this.groupBxQuarUrl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBxQuar.SuspendLayout();
            this.tabPageQuarantineUpgrade.SuspendLayout();
            this.groupBxQuarUrlUpg.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.groupBxQuarUpg.SuspendLayout();
            this.tabPageMoveToExchange.SuspendLayout();
            this.groupBxMTEF.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
            this.tabPageAD.SuspendLayout();
            this.groupBxRDir.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox8)).BeginInit();
            this.tabPageLandetroDs.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).BeginInit();
            this.SuspendLayout();
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.Apply);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.Apply);
            // 
            // tabPageOther
            // 
            this.tabPageOther.Controls.Add(this.groupBox9);
            this.tabPageOther.Controls.Add(this.pictureBox4);
            this.tabPageOther.Controls.Add(this.groupBxRemPorts);
            this.tabPageOther.Controls.Add(this.label11);
            this.tabPageOther.Controls.Add(this.groupBxFMNotify);
            resources.ApplyResources(this.tabPageOther, "tabPageOther");
            this.tabPageOther.Name = "tabPageOther";
            this.tabPageOther.UseVisualStyleBackColor = true;
            // 
            // groupBox9
            // 
            resources.ApplyResources(this.groupBox9, "groupBox9");
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.TabStop = false;
            // 
            // pictureBox4
            // 
            this.pictureBox4.Image = global::MECSwitchBoard.Properties.Resources.Other;
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.TabStop = false;
            // 
            // groupBxRemPorts
            // 
            this.groupBxRemPorts.Controls.Add(this.txtBxPortAVUpdater);
            this.groupBxRemPorts.Controls.Add(this.picBoxAVUpdater);
            this.groupBxRemPorts.Controls.Add(this.lblPortAVUpdater);
            this.groupBxRemPorts.Controls.Add(this.picBoxAttendant);
            this.groupBxRemPorts.Controls.Add(this.picBoxBackend);
            this.groupBxRemPorts.Controls.Add(this.lblPortAttendant);
            this.groupBxRemPorts.Controls.Add(this.lblPortBackend);
            this.groupBxRemPorts.Controls.Add(this.txtBxPortAttend);
            this.groupBxRemPorts.Controls.Add(this.txtBxPortBackend);
            this.groupBxRemPorts.Controls.Add(this.label12);
            this.groupBxRemPorts.Controls.Add(this.label10);
            resources.ApplyResources(this.groupBxRemPorts, "groupBxRemPorts");
            this.groupBxRemPorts.Name = "groupBxRemPorts";
            this.groupBxRemPorts.TabStop = false;
            // 
            // txtBxPortAVUpdater
            // 
            resources.ApplyResources(this.txtBxPortAVUpdater, "txtBxPortAVUpdater");
            this.txtBxPortAVUpdater.Name = "txtBxPortAVUpdater";
            // 
            // picBoxAVUpdater
            // 
            resources.ApplyResources(this.picBoxAVUpdater, "picBoxAVUpdater");
            this.picBoxAVUpdater.Name = "picBoxAVUpdater";
            this.picBoxAVUpdater.TabStop = false;
            // 
            // lblPortAVUpdater
            // 
            resources.ApplyResources(this.lblPortAVUpdater, "lblPortAVUpdater");
            this.lblPortAVUpdater.Name = "lblPortAVUpdater";
            // 
            // picBoxAttendant
            // 
            resources.ApplyResources(this.picBoxAttendant, "picBoxAttendant");
            this.picBoxAttendant.Name = "picBoxAttendant";
            this.picBoxAttendant.TabStop = false;
            // 
            // picBoxBackend
            // 
            resources.ApplyResources(this.picBoxBackend, "picBoxBackend");
            this.picBoxBackend.Name = "picBoxBackend";
            this.picBoxBackend.TabStop = false;
            // 
            // lblPortAttendant
            // 
            resources.ApplyResources(this.lblPortAttendant, "lblPortAttendant");
            this.lblPortAttendant.Name = "lblPortAttendant";
            // 
            // lblPortBackend
            // 
            resources.ApplyResources(this.lblPortBackend, "lblPortBackend");
            this.lblPortBackend.Name = "lblPortBackend";
            // 
            // txtBxPortAttend
            // 
            resources.ApplyResources(this.txtBxPortAttend, "txtBxPortAttend");
            this.txtBxPortAttend.Name = "txtBxPortAttend";
            // 
            // txtBxPortBackend
            // 
            resources.ApplyResources(this.txtBxPortBackend, "txtBxPortBackend");
            this.txtBxPortBackend.Name = "txtBxPortBackend";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // groupBxFMNotify
            // 
            this.groupBxFMNotify.Controls.Add(this.chkFMNotify);
            this.groupBxFMNotify.Controls.Add(this.label9);
            resources.ApplyResources(this.groupBxFMNotify, "groupBxFMNotify");
            this.groupBxFMNotify.Name = "groupBxFMNotify";
            this.groupBxFMNotify.TabStop = false;
            // 
            // chkFMNotify
            // 
            resources.ApplyResources(this.chkFMNotify, "chkFMNotify");
            this.chkFMNotify.Name = "chkFMNotify";
            this.chkFMNotify.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // tabPageTracing
            // 
            this.tabPageTracing.Controls.Add(this.pbTracing);
            this.tabPageTracing.Controls.Add(this.groupBxClearTracing);
            this.tabPageTracing.Controls.Add(this.groupBxTracing);
            this.tabPageTracing.Controls.Add(this.label3);
            this.tabPageTracing.Controls.Add(this.groupBox2);
            resources.ApplyResources(this.tabPageTracing, "tabPageTracing");
            this.tabPageTracing.Name = "tabPageTracing";
            this.tabPageTracing.UseVisualStyleBackColor = true;
            // 
            // pbTracing
            // 
            this.pbTracing.Image = global::MECSwitchBoard.Properties.Resources.Tracing;
            resources.ApplyResources(this.pbTracing, "pbTracing");
            this.pbTracing.Name = "pbTracing";
            this.pbTracing.TabStop = false;
            // 
            // groupBxClearTracing
            // 
            this.groupBxClearTracing.Controls.Add(this.label7);
            this.groupBxClearTracing.Controls.Add(this.btnClearLogs);
            resources.ApplyResources(this.groupBxClearTracing, "groupBxClearTracing");
            this.groupBxClearTracing.Name = "groupBxClearTracing";
            this.groupBxClearTracing.TabStop = false;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // btnClearLogs
            // 
            resources.ApplyResources(this.btnClearLogs, "btnClearLogs");
            this.btnClearLogs.Name = "btnClearLogs";
            this.btnClearLogs.UseVisualStyleBackColor = true;
            this.btnClearLogs.Click += new System.EventHandler(this.BtnClearLogs_Click);
            // 
            // groupBxTracing
            // 
            this.groupBxTracing.Controls.Add(this.chkEnableDebug);
            this.groupBxTracing.Controls.Add(this.txtBxTracing);
            this.groupBxTracing.Controls.Add(this.label6);
            this.groupBxTracing.Controls.Add(this.label4);
            resources.ApplyResources(this.groupBxTracing, "groupBxTracing");
            this.groupBxTracing.Name = "groupBxTracing";
            this.groupBxTracing.TabStop = false;
            // 
            // chkEnableDebug
            // 
            resources.ApplyResources(this.chkEnableDebug, "chkEnableDebug");
            this.chkEnableDebug.Name = "chkEnableDebug";
            this.chkEnableDebug.UseVisualStyleBackColor = true;
            // 
            // txtBxTracing
            // 
            this.txtBxTracing.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtBxTracing, "txtBxTracing");
            this.txtBxTracing.Name = "txtBxTracing";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // tabPageTS
            // 
            this.tabPageTS.Controls.Add(this.pictureBox3);
            this.tabPageTS.Controls.Add(this.groupBxEmailBackup);
            this.tabPageTS.Controls.Add(this.groupBxEmailProc);
            this.tabPageTS.Controls.Add(this.groupBox1);
            this.tabPageTS.Controls.Add(this.label1);
            resources.ApplyResources(this.tabPageTS, "tabPageTS");
            this.tabPageTS.Name = "tabPageTS";
            this.tabPageTS.UseVisualStyleBackColor = true;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::MECSwitchBoard.Properties.Resources.Troubleshooting;
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // groupBxEmailBackup
            // 
            this.groupBxEmailBackup.Controls.Add(this.chkKeepCopy);
            this.groupBxEmailBackup.Controls.Add(this.label5);
            this.groupBxEmailBackup.Controls.Add(this.txtBxBackupCopies);
            this.groupBxEmailBackup.Controls.Add(this.lblBackupCopies);
            resources.ApplyResources(this.groupBxEmailBackup, "groupBxEmailBackup");
            this.groupBxEmailBackup.Name = "groupBxEmailBackup";
            this.groupBxEmailBackup.TabStop = false;
            // 
            // chkKeepCopy
            // 
            resources.ApplyResources(this.chkKeepCopy, "chkKeepCopy");
            this.chkKeepCopy.Name = "chkKeepCopy";
            this.chkKeepCopy.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // txtBxBackupCopies
            // 
            this.txtBxBackupCopies.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtBxBackupCopies, "txtBxBackupCopies");
            this.txtBxBackupCopies.Name = "txtBxBackupCopies";
            // 
            // lblBackupCopies
            // 
            resources.ApplyResources(this.lblBackupCopies, "lblBackupCopies");
            this.lblBackupCopies.Name = "lblBackupCopies";
            // 
            // groupBxEmailProc
            // 
            this.groupBxEmailProc.Controls.Add(this.picBoxProductProc);
            this.groupBxEmailProc.Controls.Add(this.btnEnableProductProc);
            this.groupBxEmailProc.Controls.Add(this.btnDisableProductProc);
            this.groupBxEmailProc.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBxEmailProc, "groupBxEmailProc");
            this.groupBxEmailProc.Name = "groupBxEmailProc";
            this.groupBxEmailProc.TabStop = false;
            // 
            // picBoxProductProc
            // 
            resources.ApplyResources(this.picBoxProductProc, "picBoxProductProc");
            this.picBoxProductProc.Name = "picBoxProductProc";
            this.picBoxProductProc.TabStop = false;
            // 
            // btnEnableProductProc
            // 
            resources.ApplyResources(this.btnEnableProductProc, "btnEnableProductProc");
            this.btnEnableProductProc.Name = "btnEnableProductProc";
            this.btnEnableProductProc.UseVisualStyleBackColor = true;
            this.btnEnableProductProc.Click += new System.EventHandler(this.EnableProductProc);
            // 
            // btnDisableProductProc
            // 
            resources.ApplyResources(this.btnDisableProductProc, "btnDisableProductProc");
            this.btnDisableProductProc.Name = "btnDisableProductProc";
            this.btnDisableProductProc.UseVisualStyleBackColor = true;
            this.btnDisableProductProc.Click += new System.EventHandler(this.EnableProductProc);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tabcontrol
            // 
            this.tabcontrol.Controls.Add(this.tabPageUI);
            this.tabcontrol.Controls.Add(this.tabPageTS);
            this.tabcontrol.Controls.Add(this.tabPageTracing);
            this.tabcontrol.Controls.Add(this.tabPageQuarantine);
            this.tabcontrol.Controls.Add(this.tabPageQuarantineUpgrade);
            this.tabcontrol.Controls.Add(this.tabPageMoveToExchange);
            this.tabcontrol.Controls.Add(this.tabPageAD);
            this.tabcontrol.Controls.Add(this.tabPageLandetroDs);
            this.tabcontrol.Controls.Add(this.tabPageOther);
            resources.ApplyResources(this.tabcontrol, "tabcontrol");
            this.tabcontrol.Name = "tabcontrol";
            this.tabcontrol.SelectedIndex = 0;
            // 
            // tabPageUI
            // 
            this.tabPageUI.Controls.Add(this.pictureBox5);
            this.tabPageUI.Controls.Add(this.label15);
            this.tabPageUI.Controls.Add(this.groupBox10);
            this.tabPageUI.Controls.Add(this.groupBxUIMode);
            this.tabPageUI.Controls.Add(this.groupBxIISConfig);
            resources.ApplyResources(this.tabPageUI, "tabPageUI");
            this.tabPageUI.Name = "tabPageUI";
            this.tabPageUI.UseVisualStyleBackColor = true;
            // 
            // pictureBox5
            // 
            this.pictureBox5.Image = global::MECSwitchBoard.Properties.Resources.UIMode;
            resources.ApplyResources(this.pictureBox5, "pictureBox5");
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.TabStop = false;
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // groupBox10
            // 
            resources.ApplyResources(this.groupBox10, "groupBox10");
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.TabStop = false;
            // 
            // groupBxUIMode
            // 
            this.groupBxUIMode.Controls.Add(this.label13);
            this.groupBxUIMode.Controls.Add(this.label14);
            this.groupBxUIMode.Controls.Add(this.LBL_NewModeDescription);
            this.groupBxUIMode.Controls.Add(this.radioBtnIIS);
            this.groupBxUIMode.Controls.Add(this.radioBtnCassini);
            resources.ApplyResources(this.groupBxUIMode, "groupBxUIMode");
            this.groupBxUIMode.Name = "groupBxUIMode";
            this.groupBxUIMode.TabStop = false;
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // LBL_NewModeDescription
            // 
            resources.ApplyResources(this.LBL_NewModeDescription, "LBL_NewModeDescription");
            this.LBL_NewModeDescription.Name = "LBL_NewModeDescription";
            // 
            // radioBtnIIS
            // 
            resources.ApplyResources(this.radioBtnIIS, "radioBtnIIS");
            this.radioBtnIIS.Name = "radioBtnIIS";
            // 
            // radioBtnCassini
            // 
            resources.ApplyResources(this.radioBtnCassini, "radioBtnCassini");
            this.radioBtnCassini.Name = "radioBtnCassini";
            this.radioBtnCassini.TabStop = true;
            // 
            // groupBxIISConfig
            // 
            this.groupBxIISConfig.Controls.Add(this.btnACL);
            this.groupBxIISConfig.Controls.Add(this.txtBxRssVirtualDir);
            this.groupBxIISConfig.Controls.Add(this.LBL_RssVirtualDirTitle);
            this.groupBxIISConfig.Controls.Add(this.cmbWebsites);
            this.groupBxIISConfig.Controls.Add(this.txtBxVirtualDir);
            this.groupBxIISConfig.Controls.Add(this.LBL_WebsiteNameTitle);
            this.groupBxIISConfig.Controls.Add(this.LBL_VirtualDirTitle);
            this.groupBxIISConfig.Controls.Add(this.txtBxIISAddress);
            this.groupBxIISConfig.Controls.Add(this.LBL_IisAddressDescription);
            resources.ApplyResources(this.groupBxIISConfig, "groupBxIISConfig");
            this.groupBxIISConfig.Name = "groupBxIISConfig";
            this.groupBxIISConfig.TabStop = false;
            // 
            // btnACL
            // 
            resources.ApplyResources(this.btnACL, "btnACL");
            this.btnACL.Name = "btnACL";
            this.btnACL.UseVisualStyleBackColor = true;
            this.btnACL.Click += new System.EventHandler(this.BtnACL_Click);
            // 
            // txtBxRssVirtualDir
            // 
            resources.ApplyResources(this.txtBxRssVirtualDir, "txtBxRssVirtualDir");
            this.txtBxRssVirtualDir.Name = "txtBxRssVirtualDir";
            // 
            // LBL_RssVirtualDirTitle
            // 
            resources.ApplyResources(this.LBL_RssVirtualDirTitle, "LBL_RssVirtualDirTitle");
            this.LBL_RssVirtualDirTitle.Name = "LBL_RssVirtualDirTitle";
            // 
            // cmbWebsites
            // 
            this.cmbWebsites.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cmbWebsites, "cmbWebsites");
            this.cmbWebsites.Name = "cmbWebsites";
            // 
            // txtBxVirtualDir
            // 
            resources.ApplyResources(this.txtBxVirtualDir, "txtBxVirtualDir");
            this.txtBxVirtualDir.Name = "txtBxVirtualDir";
            // 
            // LBL_WebsiteNameTitle
            // 
            resources.ApplyResources(this.LBL_WebsiteNameTitle, "LBL_WebsiteNameTitle");
            this.LBL_WebsiteNameTitle.Name = "LBL_WebsiteNameTitle";
            // 
            // LBL_VirtualDirTitle
            // 
            resources.ApplyResources(this.LBL_VirtualDirTitle, "LBL_VirtualDirTitle");
            this.LBL_VirtualDirTitle.Name = "LBL_VirtualDirTitle";
            // 
            // txtBxIISAddress
            // 
            resources.ApplyResources(this.txtBxIISAddress, "txtBxIISAddress");
            this.txtBxIISAddress.Name = "txtBxIISAddress";
            this.txtBxIISAddress.ReadOnly = true;
            // 
            // LBL_IisAddressDescription
            // 
            resources.ApplyResources(this.LBL_IisAddressDescription, "LBL_IisAddressDescription");
            this.LBL_IisAddressDescription.Name = "LBL_IisAddressDescription";
            // 
            // tabPageQuarantine
            // 
            this.tabPageQuarantine.Controls.Add(this.groupBox12);
            this.tabPageQuarantine.Controls.Add(this.groupBxQuarUrl);
            this.tabPageQuarantine.Controls.Add(this.pictureBox1);
            this.tabPageQuarantine.Controls.Add(this.groupBxQuar);
            this.tabPageQuarantine.Controls.Add(this.label20);
            resources.ApplyResources(this.tabPageQuarantine, "tabPageQuarantine");
            this.tabPageQuarantine.Name = "tabPageQuarantine";
            this.tabPageQuarantine.UseVisualStyleBackColor = true;
            // 
            // groupBox12
            // 
            resources.ApplyResources(this.groupBox12, "groupBox12");
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.TabStop = false;
            // 
            // groupBxQuarUrl
            // 
            this.groupBxQuarUrl.Controls.Add(this.label21);
            this.groupBxQuarUrl.Controls.Add(this.txtBxQuarPublicURL);
            resources.ApplyResources(this.groupBxQuarUrl, "groupBxQuarUrl");
            this.groupBxQuarUrl.Name = "groupBxQuarUrl";
            this.groupBxQuarUrl.TabStop = false;
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // txtBxQuarPublicURL
            // 
            resources.ApplyResources(this.txtBxQuarPublicURL, "txtBxQuarPublicURL");
            this.txtBxQuarPublicURL.Name = "txtBxQuarPublicURL";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::MECSwitchBoard.Properties.Resources.Quarantine;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // groupBxQuar
            // 
            this.groupBxQuar.Controls.Add(this.label19);
            this.groupBxQuar.Controls.Add(this.lblFreeDiskSpaceVal);
            this.groupBxQuar.Controls.Add(this.lblQuarStoreSize);
            this.groupBxQuar.Controls.Add(this.btnBrowse);
            this.groupBxQuar.Controls.Add(this.txtBxQuarStoreLocation);
            this.groupBxQuar.Controls.Add(this.lblFreeDiskSpace);
            this.groupBxQuar.Controls.Add(this.label17);
            resources.ApplyResources(this.groupBxQuar, "groupBxQuar");
            this.groupBxQuar.Name = "groupBxQuar";
            this.groupBxQuar.TabStop = false;
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // lblFreeDiskSpaceVal
            // 
            resources.ApplyResources(this.lblFreeDiskSpaceVal, "lblFreeDiskSpaceVal");
            this.lblFreeDiskSpaceVal.Name = "lblFreeDiskSpaceVal";
            // 
            // lblQuarStoreSize
            // 
            resources.ApplyResources(this.lblQuarStoreSize, "lblQuarStoreSize");
            this.lblQuarStoreSize.Name = "lblQuarStoreSize";
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
            // 
            // txtBxQuarStoreLocation
            // 
            resources.ApplyResources(this.txtBxQuarStoreLocation, "txtBxQuarStoreLocation");
            this.txtBxQuarStoreLocation.Name = "txtBxQuarStoreLocation";
            this.txtBxQuarStoreLocation.ReadOnly = true;
            // 
            // lblFreeDiskSpace
            // 
            resources.ApplyResources(this.lblFreeDiskSpace, "lblFreeDiskSpace");
            this.lblFreeDiskSpace.Name = "lblFreeDiskSpace";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // tabPageQuarantineUpgrade
            // 
            this.tabPageQuarantineUpgrade.Controls.Add(this.groupBxQuarUrlUpg);
            this.tabPageQuarantineUpgrade.Controls.Add(this.groupBox14);
            this.tabPageQuarantineUpgrade.Controls.Add(this.pictureBox2);
            this.tabPageQuarantineUpgrade.Controls.Add(this.groupBxQuarUpg);
            this.tabPageQuarantineUpgrade.Controls.Add(this.label27);
            resources.ApplyResources(this.tabPageQuarantineUpgrade, "tabPageQuarantineUpgrade");
            this.tabPageQuarantineUpgrade.Name = "tabPageQuarantineUpgrade";
            this.tabPageQuarantineUpgrade.UseVisualStyleBackColor = true;
            // 
            // groupBxQuarUrlUpg
            // 
            this.groupBxQuarUrlUpg.Controls.Add(this.label23);
            this.groupBxQuarUrlUpg.Controls.Add(this.txtBxQuarPublicURLUpgrade);
            resources.ApplyResources(this.groupBxQuarUrlUpg, "groupBxQuarUrlUpg");
            this.groupBxQuarUrlUpg.Name = "groupBxQuarUrlUpg";
            this.groupBxQuarUrlUpg.TabStop = false;
            // 
            // label23
            // 
            resources.ApplyResources(this.label23, "label23");
            this.label23.Name = "label23";
            // 
            // txtBxQuarPublicURLUpgrade
            // 
            resources.ApplyResources(this.txtBxQuarPublicURLUpgrade, "txtBxQuarPublicURLUpgrade");
            this.txtBxQuarPublicURLUpgrade.Name = "txtBxQuarPublicURLUpgrade";
            // 
            // groupBox14
            // 
            resources.ApplyResources(this.groupBox14, "groupBox14");
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::MECSwitchBoard.Properties.Resources.QuarantineUpgrade;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // groupBxQuarUpg
            // 
            this.groupBxQuarUpg.Controls.Add(this.label22);
            this.groupBxQuarUpg.Controls.Add(this.chkUpgradeFromMe_Msec);
            this.groupBxQuarUpg.Controls.Add(this.lblMEQuarStoreSizeUpgrade);
            this.groupBxQuarUpg.Controls.Add(this.lblMEQuarStoreSizeTitle);
            this.groupBxQuarUpg.Controls.Add(this.lblProductASLocation);
            this.groupBxQuarUpg.Controls.Add(this.lblProductESECLocation);
            this.groupBxQuarUpg.Controls.Add(this.lblProductAS);
            this.groupBxQuarUpg.Controls.Add(this.lblProductESEC);
            this.groupBxQuarUpg.Controls.Add(this.lblMainUpgradeLabel);
            this.groupBxQuarUpg.Controls.Add(this.lblFreeDiskSpaceUpgrade);
            this.groupBxQuarUpg.Controls.Add(this.lblQuarStoreSizeUpgrade);
            this.groupBxQuarUpg.Controls.Add(this.btnBrowseUpgrade);
            this.groupBxQuarUpg.Controls.Add(this.txtBxQuarStoreLocationUpgrade);
            this.groupBxQuarUpg.Controls.Add(this.label25);
            this.groupBxQuarUpg.Controls.Add(this.lblQuarStoreSizeTitle);
            resources.ApplyResources(this.groupBxQuarUpg, "groupBxQuarUpg");
            this.groupBxQuarUpg.Name = "groupBxQuarUpg";
            this.groupBxQuarUpg.TabStop = false;
            this.groupBxQuarUpg.Paint += new System.Windows.Forms.PaintEventHandler(this.QuarStoreLocation_Paint);
            // 
            // label22
            // 
            resources.ApplyResources(this.label22, "label22");
            this.label22.Name = "label22";
            // 
            // chkUpgradeFromMe_Msec
            // 
            resources.ApplyResources(this.chkUpgradeFromMe_Msec, "chkUpgradeFromMe_Msec");
            this.chkUpgradeFromMe_Msec.Name = "chkUpgradeFromMe_Msec";
            this.chkUpgradeFromMe_Msec.UseVisualStyleBackColor = true;
            // 
            // lblMEQuarStoreSizeUpgrade
            // 
            resources.ApplyResources(this.lblMEQuarStoreSizeUpgrade, "lblMEQuarStoreSizeUpgrade");
            this.lblMEQuarStoreSizeUpgrade.Name = "lblMEQuarStoreSizeUpgrade";
            // 
            // lblMEQuarStoreSizeTitle
            // 
            resources.ApplyResources(this.lblMEQuarStoreSizeTitle, "lblMEQuarStoreSizeTitle");
            this.lblMEQuarStoreSizeTitle.Name = "lblMEQuarStoreSizeTitle";
            // 
            // lblProductASLocation
            // 
            resources.ApplyResources(this.lblProductASLocation, "lblProductASLocation");
            this.lblProductASLocation.Name = "lblProductASLocation";
            // 
            // lblProductESECLocation
            // 
            resources.ApplyResources(this.lblProductESECLocation, "lblProductESECLocation");
            this.lblProductESECLocation.Name = "lblProductESECLocation";
            // 
            // lblProductAS
            // 
            resources.ApplyResources(this.lblProductAS, "lblProductAS");
            this.lblProductAS.Name = "lblProductAS";
            // 
            // lblProductESEC
            // 
            resources.ApplyResources(this.lblProductESEC, "lblProductESEC");
            this.lblProductESEC.Name = "lblProductESEC";
            // 
            // lblMainUpgradeLabel
            // 
            resources.ApplyResources(this.lblMainUpgradeLabel, "lblMainUpgradeLabel");
            this.lblMainUpgradeLabel.Name = "lblMainUpgradeLabel";
            // 
            // lblFreeDiskSpaceUpgrade
            // 
            resources.ApplyResources(this.lblFreeDiskSpaceUpgrade, "lblFreeDiskSpaceUpgrade");
            this.lblFreeDiskSpaceUpgrade.Name = "lblFreeDiskSpaceUpgrade";
            // 
            // lblQuarStoreSizeUpgrade
            // 
            resources.ApplyResources(this.lblQuarStoreSizeUpgrade, "lblQuarStoreSizeUpgrade");
            this.lblQuarStoreSizeUpgrade.Name = "lblQuarStoreSizeUpgrade";
            // 
            // btnBrowseUpgrade
            // 
            resources.ApplyResources(this.btnBrowseUpgrade, "btnBrowseUpgrade");
            this.btnBrowseUpgrade.Name = "btnBrowseUpgrade";
            this.btnBrowseUpgrade.UseVisualStyleBackColor = true;
            this.btnBrowseUpgrade.Click += new System.EventHandler(this.BtnBrowseUpgrade_Click);
            // 
            // txtBxQuarStoreLocationUpgrade
            // 
            resources.ApplyResources(this.txtBxQuarStoreLocationUpgrade, "txtBxQuarStoreLocationUpgrade");
            this.txtBxQuarStoreLocationUpgrade.Name = "txtBxQuarStoreLocationUpgrade";
            this.txtBxQuarStoreLocationUpgrade.ReadOnly = true;
            // 
            // label25
            // 
            resources.ApplyResources(this.label25, "label25");
            this.label25.Name = "label25";
            // 
            // lblQuarStoreSizeTitle
            // 
            resources.ApplyResources(this.lblQuarStoreSizeTitle, "lblQuarStoreSizeTitle");
            this.lblQuarStoreSizeTitle.Name = "lblQuarStoreSizeTitle";
            // 
            // label27
            // 
            resources.ApplyResources(this.label27, "label27");
            this.label27.Name = "label27";
            // 
            // tabPageMoveToExchange
            // 
            this.tabPageMoveToExchange.Controls.Add(this.groupBxMTEF);
            this.tabPageMoveToExchange.Controls.Add(this.pictureBox6);
            this.tabPageMoveToExchange.Controls.Add(this.lbMteTitle);
            this.tabPageMoveToExchange.Controls.Add(this.groupBox16);
            resources.ApplyResources(this.tabPageMoveToExchange, "tabPageMoveToExchange");
            this.tabPageMoveToExchange.Name = "tabPageMoveToExchange";
            this.tabPageMoveToExchange.UseVisualStyleBackColor = true;
            // 
            // groupBxMTEF
            // 
            this.groupBxMTEF.Controls.Add(this.btnMteSpecifyUserAccount);
            this.groupBxMTEF.Controls.Add(this.lbMtEUsername);
            this.groupBxMTEF.Controls.Add(this.lbMteCsu);
            this.groupBxMTEF.Controls.Add(this.lbMteDesc);
            resources.ApplyResources(this.groupBxMTEF, "groupBxMTEF");
            this.groupBxMTEF.Name = "groupBxMTEF";
            this.groupBxMTEF.TabStop = false;
            // 
            // btnMteSpecifyUserAccount
            // 
            resources.ApplyResources(this.btnMteSpecifyUserAccount, "btnMteSpecifyUserAccount");
            this.btnMteSpecifyUserAccount.Name = "btnMteSpecifyUserAccount";
            this.btnMteSpecifyUserAccount.UseVisualStyleBackColor = true;
            this.btnMteSpecifyUserAccount.Click += new System.EventHandler(this.BtnMteSpecifyUserAccount_Click);
            // 
            // lbMtEUsername
            // 
            resources.ApplyResources(this.lbMtEUsername, "lbMtEUsername");
            this.lbMtEUsername.Name = "lbMtEUsername";
            // 
            // lbMteCsu
            // 
            resources.ApplyResources(this.lbMteCsu, "lbMteCsu");
            this.lbMteCsu.Name = "lbMteCsu";
            // 
            // lbMteDesc
            // 
            resources.ApplyResources(this.lbMteDesc, "lbMteDesc");
            this.lbMteDesc.Name = "lbMteDesc";
            // 
            // pictureBox6
            // 
            this.pictureBox6.Image = global::MECSwitchBoard.Properties.Resources.MoveToExchange;
            resources.ApplyResources(this.pictureBox6, "pictureBox6");
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.TabStop = false;
            // 
            // lbMteTitle
            // 
            resources.ApplyResources(this.lbMteTitle, "lbMteTitle");
            this.lbMteTitle.Name = "lbMteTitle";
            // 
            // groupBox16
            // 
            resources.ApplyResources(this.groupBox16, "groupBox16");
            this.groupBox16.Name = "groupBox16";
            this.groupBox16.TabStop = false;
            // 
            // tabPageAD
            // 
            this.tabPageAD.Controls.Add(this.groupBxRDir);
            this.tabPageAD.Controls.Add(this.pictureBox8);
            this.tabPageAD.Controls.Add(this.label8);
            this.tabPageAD.Controls.Add(this.groupBox3);
            resources.ApplyResources(this.tabPageAD, "tabPageAD");
            this.tabPageAD.Name = "tabPageAD";
            this.tabPageAD.UseVisualStyleBackColor = true;
            // 
            // groupBxRDir
            // 
            this.groupBxRDir.Controls.Add(this.btnRDirTest);
            this.groupBxRDir.Controls.Add(this.chkRDirSSL);
            this.groupBxRDir.Controls.Add(this.txtBxRDirPassword);
            this.groupBxRDir.Controls.Add(this.label26);
            this.groupBxRDir.Controls.Add(this.txtBxRDirHost);
            this.groupBxRDir.Controls.Add(this.txtBxRDirUser);
            this.groupBxRDir.Controls.Add(this.label16);
            this.groupBxRDir.Controls.Add(this.txtBxRDirPort);
            this.groupBxRDir.Controls.Add(this.label18);
            this.groupBxRDir.Controls.Add(this.label24);
            resources.ApplyResources(this.groupBxRDir, "groupBxRDir");
            this.groupBxRDir.Name = "groupBxRDir";
            this.groupBxRDir.TabStop = false;
            // 
            // btnRDirTest
            // 
            resources.ApplyResources(this.btnRDirTest, "btnRDirTest");
            this.btnRDirTest.Name = "btnRDirTest";
            this.btnRDirTest.UseVisualStyleBackColor = true;
            this.btnRDirTest.Click += new System.EventHandler(this.RemoteDirTest_Click);
            // 
            // chkRDirSSL
            // 
            resources.ApplyResources(this.chkRDirSSL, "chkRDirSSL");
            this.chkRDirSSL.Name = "chkRDirSSL";
            this.chkRDirSSL.UseVisualStyleBackColor = true;
            // 
            // txtBxRDirPassword
            // 
            resources.ApplyResources(this.txtBxRDirPassword, "txtBxRDirPassword");
            this.txtBxRDirPassword.Name = "txtBxRDirPassword";
            // 
            // label26
            // 
            resources.ApplyResources(this.label26, "label26");
            this.label26.Name = "label26";
            // 
            // txtBxRDirHost
            // 
            resources.ApplyResources(this.txtBxRDirHost, "txtBxRDirHost");
            this.txtBxRDirHost.Name = "txtBxRDirHost";
            // 
            // txtBxRDirUser
            // 
            resources.ApplyResources(this.txtBxRDirUser, "txtBxRDirUser");
            this.txtBxRDirUser.Name = "txtBxRDirUser";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // txtBxRDirPort
            // 
            resources.ApplyResources(this.txtBxRDirPort, "txtBxRDirPort");
            this.txtBxRDirPort.Name = "txtBxRDirPort";
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // label24
            // 
            resources.ApplyResources(this.label24, "label24");
            this.label24.Name = "label24";
            // 
            // pictureBox8
            // 
            this.pictureBox8.Image = global::MECSwitchBoard.Properties.Resources.Tracing;
            resources.ApplyResources(this.pictureBox8, "pictureBox8");
            this.pictureBox8.Name = "pictureBox8";
            this.pictureBox8.TabStop = false;
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // tabPageLandetroDs
            // 
            this.tabPageLandetroDs.Controls.Add(this.groupBox5);
            this.tabPageLandetroDs.Controls.Add(this.groupBox4);
            this.tabPageLandetroDs.Controls.Add(this.pictureBox7);
            this.tabPageLandetroDs.Controls.Add(this.label28);
            resources.ApplyResources(this.tabPageLandetroDs, "tabPageLandetroDs");
            this.tabPageLandetroDs.Name = "tabPageLandetroDs";
            this.tabPageLandetroDs.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.txtBxLandetroDirWCFPort);
            this.groupBox5.Controls.Add(this.label29);
            this.groupBox5.Controls.Add(this.btnLandetroDirTest);
            this.groupBox5.Controls.Add(this.chkLandetroDirSSL);
            this.groupBox5.Controls.Add(this.txtBxLandetroDirPassword);
            this.groupBox5.Controls.Add(this.label30);
            this.groupBox5.Controls.Add(this.txtBxLandetroDirHost);
            this.groupBox5.Controls.Add(this.txtBxLandetroDirUser);
            this.groupBox5.Controls.Add(this.label31);
            this.groupBox5.Controls.Add(this.txtBxLandetroDirPort);
            this.groupBox5.Controls.Add(this.label32);
            this.groupBox5.Controls.Add(this.label33);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // txtBxLandetroDirWCFPort
            // 
            resources.ApplyResources(this.txtBxLandetroDirWCFPort, "txtBxLandetroDirWCFPort");
            this.txtBxLandetroDirWCFPort.Name = "txtBxLandetroDirWCFPort";
            // 
            // label29
            // 
            resources.ApplyResources(this.label29, "label29");
            this.label29.Name = "label29";
            // 
            // btnLandetroDirTest
            // 
            resources.ApplyResources(this.btnLandetroDirTest, "btnLandetroDirTest");
            this.btnLandetroDirTest.Name = "btnLandetroDirTest";
            this.btnLandetroDirTest.UseVisualStyleBackColor = true;
            this.btnLandetroDirTest.Click += new System.EventHandler(this.btnLandetroDirTest_Click);
            // 
            // chkLandetroDirSSL
            // 
            resources.ApplyResources(this.chkLandetroDirSSL, "chkLandetroDirSSL");
            this.chkLandetroDirSSL.Name = "chkLandetroDirSSL";
            this.chkLandetroDirSSL.UseVisualStyleBackColor = true;
            // 
            // txtBxLandetroDirPassword
            // 
            resources.ApplyResources(this.txtBxLandetroDirPassword, "txtBxLandetroDirPassword");
            this.txtBxLandetroDirPassword.Name = "txtBxLandetroDirPassword";
            // 
            // label30
            // 
            resources.ApplyResources(this.label30, "label30");
            this.label30.Name = "label30";
            // 
            // txtBxLandetroDirHost
            // 
            resources.ApplyResources(this.txtBxLandetroDirHost, "txtBxLandetroDirHost");
            this.txtBxLandetroDirHost.Name = "txtBxLandetroDirHost";
            // 
            // txtBxLandetroDirUser
            // 
            resources.ApplyResources(this.txtBxLandetroDirUser, "txtBxLandetroDirUser");
            this.txtBxLandetroDirUser.Name = "txtBxLandetroDirUser";
            // 
            // label31
            // 
            resources.ApplyResources(this.label31, "label31");
            this.label31.Name = "label31";
            // 
            // txtBxLandetroDirPort
            // 
            resources.ApplyResources(this.txtBxLandetroDirPort, "txtBxLandetroDirPort");
            this.txtBxLandetroDirPort.Name = "txtBxLandetroDirPort";
            // 
            // label32
            // 
            resources.ApplyResources(this.label32, "label32");
            this.label32.Name = "label32";
            // 
            // label33
            // 
            resources.ApplyResources(this.label33, "label33");
            this.label33.Name = "label33";
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // pictureBox7
            // 
            this.pictureBox7.Image = global::MECSwitchBoard.Properties.Resources.gfidir;
            resources.ApplyResources(this.pictureBox7, "pictureBox7");
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.TabStop = false;
            // 
            // label28
            // 
            resources.ApplyResources(this.label28, "label28");
            this.label28.Name = "label28";
            // 
            // worker
            // 
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Worker_DoWork);
            this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Worker_RunWorkerCompleted);
            // 
            // workerRemotingPortsChk
            // 
            this.workerRemotingPortsChk.DoWork += new System.ComponentModel.DoWorkEventHandler(this.WorkerRemotingPortsChk_DoWork);
            this.workerRemotingPortsChk.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.WorkerRemotingPortsChk_RunWorkerCompleted);
            // 
            // workerWebHostChk
            // 
            this.workerWebHostChk.DoWork += new System.ComponentModel.DoWorkEventHandler(this.WorkerWebHostChk_DoWork);
            this.workerWebHostChk.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.WorkerWebHostChk_RunWorkerCompleted);
            // 
            // SwitchBoardForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.tabcontrol);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SwitchBoardForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SwitchBoardForm_FormClosing);
            this.Load += new System.EventHandler(this.SwitchBoardForm_Load);
            this.tabPageOther.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            this.groupBxRemPorts.ResumeLayout(false);
            this.groupBxRemPorts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxAVUpdater)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxAttendant)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxBackend)).EndInit();
            this.groupBxFMNotify.ResumeLayout(false);
            this.tabPageTracing.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbTracing)).EndInit();
            this.groupBxClearTracing.ResumeLayout(false);
            this.groupBxTracing.ResumeLayout(false);
            this.groupBxTracing.PerformLayout();
            this.tabPageTS.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.groupBxEmailBackup.ResumeLayout(false);
            this.groupBxEmailBackup.PerformLayout();
            this.groupBxEmailProc.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxProductProc)).EndInit();
            this.tabcontrol.ResumeLayout(false);
            this.tabPageUI.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
            this.groupBxUIMode.ResumeLayout(false);
            this.groupBxIISConfig.ResumeLayout(false);
            this.groupBxIISConfig.PerformLayout();
            this.tabPageQuarantine.ResumeLayout(false);
            this.groupBxQuarUrl.ResumeLayout(false);
            this.groupBxQuarUrl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBxQuar.ResumeLayout(false);
            this.groupBxQuar.PerformLayout();
            this.tabPageQuarantineUpgrade.ResumeLayout(false);
            this.groupBxQuarUrlUpg.ResumeLayout(false);
            this.groupBxQuarUrlUpg.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.groupBxQuarUpg.ResumeLayout(false);
            this.groupBxQuarUpg.PerformLayout();
            this.tabPageMoveToExchange.ResumeLayout(false);
            this.tabPageMoveToExchange.PerformLayout();
            this.groupBxMTEF.ResumeLayout(false);
            this.groupBxMTEF.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
            this.tabPageAD.ResumeLayout(false);
            this.groupBxRDir.ResumeLayout(false);
            this.groupBxRDir.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox8)).EndInit();
            this.tabPageLandetroDs.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.Button btnApply;
        internal System.Windows.Forms.Button btnCancel;
        internal System.Windows.Forms.Button btnOK;
        internal System.Windows.Forms.TabPage tabPageOther;
        internal System.Windows.Forms.GroupBox groupBox9;
        internal System.Windows.Forms.PictureBox pictureBox4;
        internal System.Windows.Forms.GroupBox groupBxRemPorts;
        internal System.Windows.Forms.Label label12;
        internal System.Windows.Forms.Label label10;
        internal System.Windows.Forms.Label label11;
        internal System.Windows.Forms.GroupBox groupBxFMNotify;
        internal System.Windows.Forms.CheckBox chkFMNotify;
        internal System.Windows.Forms.Label label9;
        internal System.Windows.Forms.TabPage tabPageTracing;
        internal System.Windows.Forms.PictureBox pbTracing;
        internal System.Windows.Forms.GroupBox groupBxClearTracing;
        internal System.Windows.Forms.Label label7;
        internal System.Windows.Forms.Button btnClearLogs;
        internal System.Windows.Forms.GroupBox groupBxTracing;
        internal System.Windows.Forms.CheckBox chkEnableDebug;
        internal System.Windows.Forms.Label label6;
        internal System.Windows.Forms.Label label4;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.GroupBox groupBox2;
        internal System.Windows.Forms.TabPage tabPageTS;
        internal System.Windows.Forms.PictureBox pictureBox3;
        internal System.Windows.Forms.GroupBox groupBxEmailBackup;
        internal System.Windows.Forms.CheckBox chkKeepCopy;
        internal System.Windows.Forms.Label label5;
        internal System.Windows.Forms.TextBox txtBxBackupCopies;
        internal System.Windows.Forms.Label lblBackupCopies;
        internal System.Windows.Forms.GroupBox groupBxEmailProc;
        internal System.Windows.Forms.Label label2;
        internal System.Windows.Forms.GroupBox groupBox1;
        internal System.Windows.Forms.Label label1;
        internal System.Windows.Forms.TabControl tabcontrol;
        internal System.Windows.Forms.TextBox txtBxPortAttend;
        internal System.Windows.Forms.TextBox txtBxPortBackend;
        internal System.Windows.Forms.Label lblPortAttendant;
        internal System.Windows.Forms.Label lblPortBackend;
        internal System.Windows.Forms.Button btnEnableProductProc;
        internal System.Windows.Forms.Button btnDisableProductProc;
        internal System.Windows.Forms.PictureBox picBoxProductProc;
        internal System.Windows.Forms.TabPage tabPageQuarantine;
        internal System.Windows.Forms.PictureBox pictureBox1;
        internal System.Windows.Forms.GroupBox groupBxQuar;
        internal System.Windows.Forms.Label label20;
        internal System.Windows.Forms.TextBox txtBxTracing;
        private System.Windows.Forms.Button btnBrowse;
        internal System.Windows.Forms.TextBox txtBxQuarStoreLocation;
        private System.Windows.Forms.Label label17;
        internal System.Windows.Forms.Label lblQuarStoreSize;
        internal System.Windows.Forms.Label lblFreeDiskSpaceVal;
        internal System.Windows.Forms.GroupBox groupBxQuarUrl;
        internal System.Windows.Forms.Label label21;
        internal System.Windows.Forms.TextBox txtBxQuarPublicURL;
        internal System.Windows.Forms.Label label19;
        internal System.Windows.Forms.GroupBox groupBox12;
        internal System.Windows.Forms.TabPage tabPageQuarantineUpgrade;
        internal System.Windows.Forms.PictureBox pictureBox2;
        internal System.Windows.Forms.GroupBox groupBxQuarUpg;
        internal System.Windows.Forms.Label lblProductASLocation;
        internal System.Windows.Forms.Label lblProductESECLocation;
        internal System.Windows.Forms.Label lblProductAS;
        internal System.Windows.Forms.Label lblProductESEC;
        internal System.Windows.Forms.Label lblMainUpgradeLabel;
        internal System.Windows.Forms.Label lblFreeDiskSpaceUpgrade;
        internal System.Windows.Forms.Label lblQuarStoreSizeUpgrade;
        internal System.Windows.Forms.Button btnBrowseUpgrade;
        internal System.Windows.Forms.TextBox txtBxQuarStoreLocationUpgrade;
        private System.Windows.Forms.Label label25;
        internal System.Windows.Forms.Label lblQuarStoreSizeTitle;
        internal System.Windows.Forms.Label label27;
        internal System.Windows.Forms.GroupBox groupBox14;
        internal System.Windows.Forms.Label lblMEQuarStoreSizeUpgrade;
        internal System.Windows.Forms.Label lblMEQuarStoreSizeTitle;
        internal System.Windows.Forms.CheckBox chkUpgradeFromMe_Msec;
        internal System.Windows.Forms.GroupBox groupBxQuarUrlUpg;
        internal System.Windows.Forms.Label label23;
        internal System.Windows.Forms.TextBox txtBxQuarPublicURLUpgrade;
        private System.Windows.Forms.Label label22;
        internal System.Windows.Forms.TabPage tabPageUI;
        internal System.Windows.Forms.PictureBox pictureBox5;
        internal System.Windows.Forms.Label label15;
        internal System.Windows.Forms.GroupBox groupBox10;
        internal System.Windows.Forms.GroupBox groupBxUIMode;
        internal System.Windows.Forms.Label label13;
        internal System.Windows.Forms.Label label14;
        internal System.Windows.Forms.Label LBL_NewModeDescription;
        internal System.Windows.Forms.RadioButton radioBtnIIS;
        internal System.Windows.Forms.RadioButton radioBtnCassini;
        internal System.Windows.Forms.GroupBox groupBxIISConfig;
        internal System.Windows.Forms.TextBox txtBxRssVirtualDir;
        internal System.Windows.Forms.Label LBL_RssVirtualDirTitle;
        internal System.Windows.Forms.ComboBox cmbWebsites;
        internal System.Windows.Forms.TextBox txtBxVirtualDir;
        internal System.Windows.Forms.Label LBL_WebsiteNameTitle;
        internal System.Windows.Forms.Label LBL_VirtualDirTitle;
        internal System.Windows.Forms.Label LBL_IisAddressDescription;
        private System.Windows.Forms.TabPage tabPageMoveToExchange;
        private System.Windows.Forms.Label lbMteTitle;
        internal System.Windows.Forms.GroupBox groupBox16;
        internal System.Windows.Forms.PictureBox pictureBox6;
        internal System.ComponentModel.BackgroundWorker worker;
        internal System.Windows.Forms.Button btnACL;
        internal System.Windows.Forms.PictureBox picBoxAttendant;
        internal System.Windows.Forms.PictureBox picBoxBackend;
        private System.ComponentModel.BackgroundWorker workerRemotingPortsChk;
        internal System.Windows.Forms.PictureBox picBoxAVUpdater;
        internal System.Windows.Forms.Label lblPortAVUpdater;
        internal System.Windows.Forms.TextBox txtBxPortAVUpdater;
        internal System.Windows.Forms.Label lblFreeDiskSpace;
        internal System.Windows.Forms.TextBox txtBxIISAddress;
        private System.ComponentModel.BackgroundWorker workerWebHostChk;
        private System.Windows.Forms.TabPage tabPageAD;
        internal System.Windows.Forms.PictureBox pictureBox8;
        internal System.Windows.Forms.Label label8;
        internal System.Windows.Forms.GroupBox groupBox3;
        internal System.Windows.Forms.Button btnMteSpecifyUserAccount;
        internal System.Windows.Forms.Label lbMtEUsername;
        private System.Windows.Forms.Label lbMteCsu;
        private System.Windows.Forms.Label lbMteDesc;
        internal System.Windows.Forms.TextBox txtBxRDirPassword;
        internal System.Windows.Forms.Label label26;
        internal System.Windows.Forms.TextBox txtBxRDirHost;
        internal System.Windows.Forms.TextBox txtBxRDirUser;
        internal System.Windows.Forms.Label label16;
        internal System.Windows.Forms.TextBox txtBxRDirPort;
        internal System.Windows.Forms.Label label18;
        internal System.Windows.Forms.Label label24;
        internal System.Windows.Forms.GroupBox groupBxMTEF;
        internal System.Windows.Forms.GroupBox groupBxRDir;
        internal System.Windows.Forms.CheckBox chkRDirSSL;
        internal System.Windows.Forms.Button btnRDirTest;
        private System.Windows.Forms.TabPage tabPageLandetroDs;
        private System.Windows.Forms.PictureBox pictureBox7;
        internal System.Windows.Forms.Label label28;
        internal System.Windows.Forms.GroupBox groupBox5;
        internal System.Windows.Forms.TextBox txtBxLandetroDirWCFPort;
        internal System.Windows.Forms.Label label29;
        internal System.Windows.Forms.Button btnLandetroDirTest;
        internal System.Windows.Forms.CheckBox chkLandetroDirSSL;
        internal System.Windows.Forms.TextBox txtBxLandetroDirPassword;
        internal System.Windows.Forms.Label label30;
        internal System.Windows.Forms.TextBox txtBxLandetroDirHost;
        internal System.Windows.Forms.TextBox txtBxLandetroDirUser;
        internal System.Windows.Forms.Label label31;
        internal System.Windows.Forms.TextBox txtBxLandetroDirPort;
        internal System.Windows.Forms.Label label32;
        internal System.Windows.Forms.Label label33;
        internal System.Windows.Forms.GroupBox groupBox4;
    }
}
