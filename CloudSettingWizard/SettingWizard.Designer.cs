namespace CloudSettingWizard
{
    partial class SettingWizard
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingWizard));
            this.WizardTabControl = new System.Windows.Forms.TabControl();
            this.tabPage_Welcome = new System.Windows.Forms.TabPage();
            this.label_WelcomeConnecting = new System.Windows.Forms.Label();
            this.label_WelcomeDescribe = new System.Windows.Forms.Label();
            this.label_WelcomeTitle = new System.Windows.Forms.Label();
            this.pictureBox_WelcomeLeft = new System.Windows.Forms.PictureBox();
            this.tabPage_Login = new System.Windows.Forms.TabPage();
            this.label_LoginConnecting = new System.Windows.Forms.Label();
            this.label_ComputerNameDesc = new System.Windows.Forms.Label();
            this.textBox_ComputerName = new System.Windows.Forms.TextBox();
            this.textBox_Password = new System.Windows.Forms.TextBox();
            this.textBox_UserName = new System.Windows.Forms.TextBox();
            this.label_ComputerName = new System.Windows.Forms.Label();
            this.label_Password = new System.Windows.Forms.Label();
            this.label_UserName = new System.Windows.Forms.Label();
            this.label_LoginAccount = new System.Windows.Forms.Label();
            this.pictureBox_top_1 = new System.Windows.Forms.PictureBox();
            this.tabPage_MappedFolderPath = new System.Windows.Forms.TabPage();
            this.groupBox_VirtualDisk = new System.Windows.Forms.GroupBox();
            this.label_MapDrive = new System.Windows.Forms.Label();
            this.comboBox_VirtualDiskVolumeLabel = new System.Windows.Forms.ComboBox();
            this.groupBox_MappedFolderPath = new System.Windows.Forms.GroupBox();
            this.label_MapFolder = new System.Windows.Forms.Label();
            this.button_ChangeFolderPath = new System.Windows.Forms.Button();
            this.textBox_MappedFolderPath = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox_top_2 = new System.Windows.Forms.PictureBox();
            this.tabPage_Connection = new System.Windows.Forms.TabPage();
            this.label_ConnectionConnecting = new System.Windows.Forms.Label();
            this.groupBox_ConnectionOptions = new System.Windows.Forms.GroupBox();
            this.radioButton_Manual = new System.Windows.Forms.RadioButton();
            this.radioButton_AutoDetect = new System.Windows.Forms.RadioButton();
            this.radioButton_NoProxy = new System.Windows.Forms.RadioButton();
            this.checkBox_NeedPassword = new System.Windows.Forms.CheckBox();
            this.label_Port = new System.Windows.Forms.Label();
            this.textBox_SeverPort = new System.Windows.Forms.TextBox();
            this.textBox_SeverIP = new System.Windows.Forms.TextBox();
            this.textBox_SeverUserName = new System.Windows.Forms.TextBox();
            this.textBox_SeverPassword = new System.Windows.Forms.TextBox();
            this.label_ServerUserName = new System.Windows.Forms.Label();
            this.label_ServerPassword = new System.Windows.Forms.Label();
            this.label_Sever = new System.Windows.Forms.Label();
            this.label_ProxySetting = new System.Windows.Forms.Label();
            this.button_ReconnectNow = new System.Windows.Forms.Button();
            this.label_Describe = new System.Windows.Forms.Label();
            this.label_ConnectionTitle = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tabPage_Finish = new System.Windows.Forms.TabPage();
            this.label_SettingFinishTitle = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.button_Next = new System.Windows.Forms.Button();
            this.button_Previous = new System.Windows.Forms.Button();
            this.folderBrowserDialog_MappedFolderPath = new System.Windows.Forms.FolderBrowserDialog();
            this.toolTip_SettingWizard = new System.Windows.Forms.ToolTip(this.components);
            this.WizardTabControl.SuspendLayout();
            this.tabPage_Welcome.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_WelcomeLeft)).BeginInit();
            this.tabPage_Login.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_top_1)).BeginInit();
            this.tabPage_MappedFolderPath.SuspendLayout();
            this.groupBox_VirtualDisk.SuspendLayout();
            this.groupBox_MappedFolderPath.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_top_2)).BeginInit();
            this.tabPage_Connection.SuspendLayout();
            this.groupBox_ConnectionOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabPage_Finish.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // WizardTabControl
            // 
            this.WizardTabControl.Controls.Add(this.tabPage_Welcome);
            this.WizardTabControl.Controls.Add(this.tabPage_Login);
            this.WizardTabControl.Controls.Add(this.tabPage_MappedFolderPath);
            this.WizardTabControl.Controls.Add(this.tabPage_Connection);
            this.WizardTabControl.Controls.Add(this.tabPage_Finish);
            this.WizardTabControl.Location = new System.Drawing.Point(-4, -4);
            this.WizardTabControl.Name = "WizardTabControl";
            this.WizardTabControl.SelectedIndex = 0;
            this.WizardTabControl.Size = new System.Drawing.Size(490, 295);
            this.WizardTabControl.TabIndex = 0;
            // 
            // tabPage_Welcome
            // 
            this.tabPage_Welcome.BackColor = System.Drawing.Color.White;
            this.tabPage_Welcome.Controls.Add(this.label_WelcomeConnecting);
            this.tabPage_Welcome.Controls.Add(this.label_WelcomeDescribe);
            this.tabPage_Welcome.Controls.Add(this.label_WelcomeTitle);
            this.tabPage_Welcome.Controls.Add(this.pictureBox_WelcomeLeft);
            this.tabPage_Welcome.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Welcome.Name = "tabPage_Welcome";
            this.tabPage_Welcome.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_Welcome.Size = new System.Drawing.Size(482, 269);
            this.tabPage_Welcome.TabIndex = 0;
            this.tabPage_Welcome.Text = "Welcome";
            // 
            // label_WelcomeConnecting
            // 
            this.label_WelcomeConnecting.Location = new System.Drawing.Point(161, 239);
            this.label_WelcomeConnecting.Name = "label_WelcomeConnecting";
            this.label_WelcomeConnecting.Size = new System.Drawing.Size(309, 23);
            this.label_WelcomeConnecting.TabIndex = 4;
            this.label_WelcomeConnecting.Text = "Connecting...";
            this.label_WelcomeConnecting.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label_WelcomeConnecting.Visible = false;
            // 
            // label_WelcomeDescribe
            // 
            this.label_WelcomeDescribe.Location = new System.Drawing.Point(161, 85);
            this.label_WelcomeDescribe.Name = "label_WelcomeDescribe";
            this.label_WelcomeDescribe.Size = new System.Drawing.Size(319, 141);
            this.label_WelcomeDescribe.TabIndex = 3;
            this.label_WelcomeDescribe.Text = "Welcome to Cloud Storage Setup Wizard!";
            // 
            // label_WelcomeTitle
            // 
            this.label_WelcomeTitle.AutoSize = true;
            this.label_WelcomeTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_WelcomeTitle.Location = new System.Drawing.Point(159, 21);
            this.label_WelcomeTitle.MaximumSize = new System.Drawing.Size(320, 0);
            this.label_WelcomeTitle.Name = "label_WelcomeTitle";
            this.label_WelcomeTitle.Size = new System.Drawing.Size(320, 48);
            this.label_WelcomeTitle.TabIndex = 2;
            this.label_WelcomeTitle.Text = "Welcome to Cloud Storage Setup Wizard";
            this.label_WelcomeTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox_WelcomeLeft
            // 
            this.pictureBox_WelcomeLeft.Image = global::CloudSettingWizard.Properties.Resources.install150x288;
            this.pictureBox_WelcomeLeft.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_WelcomeLeft.Name = "pictureBox_WelcomeLeft";
            this.pictureBox_WelcomeLeft.Size = new System.Drawing.Size(150, 288);
            this.pictureBox_WelcomeLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox_WelcomeLeft.TabIndex = 0;
            this.pictureBox_WelcomeLeft.TabStop = false;
            // 
            // tabPage_Login
            // 
            this.tabPage_Login.BackColor = System.Drawing.Color.White;
            this.tabPage_Login.Controls.Add(this.label_LoginConnecting);
            this.tabPage_Login.Controls.Add(this.label_ComputerNameDesc);
            this.tabPage_Login.Controls.Add(this.textBox_ComputerName);
            this.tabPage_Login.Controls.Add(this.textBox_Password);
            this.tabPage_Login.Controls.Add(this.textBox_UserName);
            this.tabPage_Login.Controls.Add(this.label_ComputerName);
            this.tabPage_Login.Controls.Add(this.label_Password);
            this.tabPage_Login.Controls.Add(this.label_UserName);
            this.tabPage_Login.Controls.Add(this.label_LoginAccount);
            this.tabPage_Login.Controls.Add(this.pictureBox_top_1);
            this.tabPage_Login.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Login.Name = "tabPage_Login";
            this.tabPage_Login.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_Login.Size = new System.Drawing.Size(482, 269);
            this.tabPage_Login.TabIndex = 1;
            this.tabPage_Login.Text = "Login";
            // 
            // label_LoginConnecting
            // 
            this.label_LoginConnecting.Location = new System.Drawing.Point(6, 243);
            this.label_LoginConnecting.Name = "label_LoginConnecting";
            this.label_LoginConnecting.Size = new System.Drawing.Size(473, 23);
            this.label_LoginConnecting.TabIndex = 6;
            this.label_LoginConnecting.Text = "Connecting...";
            this.label_LoginConnecting.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label_LoginConnecting.Visible = false;
            // 
            // label_ComputerNameDesc
            // 
            this.label_ComputerNameDesc.AutoSize = true;
            this.label_ComputerNameDesc.Location = new System.Drawing.Point(157, 210);
            this.label_ComputerNameDesc.Name = "label_ComputerNameDesc";
            this.label_ComputerNameDesc.Size = new System.Drawing.Size(191, 13);
            this.label_ComputerNameDesc.TabIndex = 5;
            this.label_ComputerNameDesc.Text = "Enter a name to describe this computer";
            // 
            // textBox_ComputerName
            // 
            this.textBox_ComputerName.Location = new System.Drawing.Point(160, 176);
            this.textBox_ComputerName.MaxLength = 15;
            this.textBox_ComputerName.Name = "textBox_ComputerName";
            this.textBox_ComputerName.Size = new System.Drawing.Size(201, 20);
            this.textBox_ComputerName.TabIndex = 3;
            // 
            // textBox_Password
            // 
            this.textBox_Password.Location = new System.Drawing.Point(160, 138);
            this.textBox_Password.MaxLength = 30;
            this.textBox_Password.Name = "textBox_Password";
            this.textBox_Password.Size = new System.Drawing.Size(201, 20);
            this.textBox_Password.TabIndex = 1;
            this.textBox_Password.UseSystemPasswordChar = true;
            // 
            // textBox_UserName
            // 
            this.textBox_UserName.Location = new System.Drawing.Point(160, 101);
            this.textBox_UserName.MaxLength = 100;
            this.textBox_UserName.Name = "textBox_UserName";
            this.textBox_UserName.Size = new System.Drawing.Size(201, 20);
            this.textBox_UserName.TabIndex = 0;
            // 
            // label_ComputerName
            // 
            this.label_ComputerName.AutoSize = true;
            this.label_ComputerName.Location = new System.Drawing.Point(64, 179);
            this.label_ComputerName.Name = "label_ComputerName";
            this.label_ComputerName.Size = new System.Drawing.Size(86, 13);
            this.label_ComputerName.TabIndex = 4;
            this.label_ComputerName.Text = "Computer Name:";
            // 
            // label_Password
            // 
            this.label_Password.AutoSize = true;
            this.label_Password.Location = new System.Drawing.Point(64, 141);
            this.label_Password.Name = "label_Password";
            this.label_Password.Size = new System.Drawing.Size(56, 13);
            this.label_Password.TabIndex = 3;
            this.label_Password.Text = "Password:";
            // 
            // label_UserName
            // 
            this.label_UserName.AutoSize = true;
            this.label_UserName.Location = new System.Drawing.Point(64, 104);
            this.label_UserName.Name = "label_UserName";
            this.label_UserName.Size = new System.Drawing.Size(63, 13);
            this.label_UserName.TabIndex = 2;
            this.label_UserName.Text = "User Name:";
            // 
            // label_LoginAccount
            // 
            this.label_LoginAccount.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_LoginAccount.Location = new System.Drawing.Point(136, 56);
            this.label_LoginAccount.Name = "label_LoginAccount";
            this.label_LoginAccount.Size = new System.Drawing.Size(212, 24);
            this.label_LoginAccount.TabIndex = 1;
            this.label_LoginAccount.Text = "Login to your account";
            this.label_LoginAccount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox_top_1
            // 
            this.pictureBox_top_1.Image = global::CloudSettingWizard.Properties.Resources.setup482x50;
            this.pictureBox_top_1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_top_1.Name = "pictureBox_top_1";
            this.pictureBox_top_1.Size = new System.Drawing.Size(482, 50);
            this.pictureBox_top_1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox_top_1.TabIndex = 0;
            this.pictureBox_top_1.TabStop = false;
            // 
            // tabPage_MappedFolderPath
            // 
            this.tabPage_MappedFolderPath.BackColor = System.Drawing.Color.White;
            this.tabPage_MappedFolderPath.Controls.Add(this.groupBox_VirtualDisk);
            this.tabPage_MappedFolderPath.Controls.Add(this.groupBox_MappedFolderPath);
            this.tabPage_MappedFolderPath.Controls.Add(this.label1);
            this.tabPage_MappedFolderPath.Controls.Add(this.pictureBox_top_2);
            this.tabPage_MappedFolderPath.Location = new System.Drawing.Point(4, 22);
            this.tabPage_MappedFolderPath.Name = "tabPage_MappedFolderPath";
            this.tabPage_MappedFolderPath.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_MappedFolderPath.Size = new System.Drawing.Size(482, 269);
            this.tabPage_MappedFolderPath.TabIndex = 2;
            this.tabPage_MappedFolderPath.Text = "Folder";
            // 
            // groupBox_VirtualDisk
            // 
            this.groupBox_VirtualDisk.Controls.Add(this.label_MapDrive);
            this.groupBox_VirtualDisk.Controls.Add(this.comboBox_VirtualDiskVolumeLabel);
            this.groupBox_VirtualDisk.Location = new System.Drawing.Point(22, 83);
            this.groupBox_VirtualDisk.Name = "groupBox_VirtualDisk";
            this.groupBox_VirtualDisk.Size = new System.Drawing.Size(446, 95);
            this.groupBox_VirtualDisk.TabIndex = 3;
            this.groupBox_VirtualDisk.TabStop = false;
            this.groupBox_VirtualDisk.Text = "Drive Letter";
            // 
            // label_MapDrive
            // 
            this.label_MapDrive.AutoSize = true;
            this.label_MapDrive.Location = new System.Drawing.Point(45, 28);
            this.label_MapDrive.Name = "label_MapDrive";
            this.label_MapDrive.Size = new System.Drawing.Size(162, 13);
            this.label_MapDrive.TabIndex = 6;
            this.label_MapDrive.Text = "Map drive letter to Cloud Storage";
            // 
            // comboBox_VirtualDiskVolumeLabel
            // 
            this.comboBox_VirtualDiskVolumeLabel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_VirtualDiskVolumeLabel.FormattingEnabled = true;
            this.comboBox_VirtualDiskVolumeLabel.Location = new System.Drawing.Point(45, 59);
            this.comboBox_VirtualDiskVolumeLabel.Name = "comboBox_VirtualDiskVolumeLabel";
            this.comboBox_VirtualDiskVolumeLabel.Size = new System.Drawing.Size(121, 21);
            this.comboBox_VirtualDiskVolumeLabel.TabIndex = 3;
            // 
            // groupBox_MappedFolderPath
            // 
            this.groupBox_MappedFolderPath.Controls.Add(this.label_MapFolder);
            this.groupBox_MappedFolderPath.Controls.Add(this.button_ChangeFolderPath);
            this.groupBox_MappedFolderPath.Controls.Add(this.textBox_MappedFolderPath);
            this.groupBox_MappedFolderPath.Location = new System.Drawing.Point(22, 184);
            this.groupBox_MappedFolderPath.Name = "groupBox_MappedFolderPath";
            this.groupBox_MappedFolderPath.Size = new System.Drawing.Size(446, 92);
            this.groupBox_MappedFolderPath.TabIndex = 2;
            this.groupBox_MappedFolderPath.TabStop = false;
            this.groupBox_MappedFolderPath.Text = "Local Storage Folder";
            // 
            // label_MapFolder
            // 
            this.label_MapFolder.AutoSize = true;
            this.label_MapFolder.Location = new System.Drawing.Point(45, 32);
            this.label_MapFolder.Name = "label_MapFolder";
            this.label_MapFolder.Size = new System.Drawing.Size(39, 13);
            this.label_MapFolder.TabIndex = 5;
            this.label_MapFolder.Text = "Folder:";
            // 
            // button_ChangeFolderPath
            // 
            this.button_ChangeFolderPath.Location = new System.Drawing.Point(361, 55);
            this.button_ChangeFolderPath.Name = "button_ChangeFolderPath";
            this.button_ChangeFolderPath.Size = new System.Drawing.Size(75, 23);
            this.button_ChangeFolderPath.TabIndex = 2;
            this.button_ChangeFolderPath.Text = "Open";
            this.button_ChangeFolderPath.UseVisualStyleBackColor = true;
            this.button_ChangeFolderPath.Click += new System.EventHandler(this.button_ChangeFolderPath_Click);
            // 
            // textBox_MappedFolderPath
            // 
            this.textBox_MappedFolderPath.BackColor = System.Drawing.Color.White;
            this.textBox_MappedFolderPath.Enabled = false;
            this.textBox_MappedFolderPath.Location = new System.Drawing.Point(45, 57);
            this.textBox_MappedFolderPath.Name = "textBox_MappedFolderPath";
            this.textBox_MappedFolderPath.ReadOnly = true;
            this.textBox_MappedFolderPath.Size = new System.Drawing.Size(310, 20);
            this.textBox_MappedFolderPath.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(18, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(444, 24);
            this.label1.TabIndex = 1;
            this.label1.Text = "Map Drive Letter and Folder to Cloud Storage";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox_top_2
            // 
            this.pictureBox_top_2.Image = global::CloudSettingWizard.Properties.Resources.setup482x50;
            this.pictureBox_top_2.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_top_2.Name = "pictureBox_top_2";
            this.pictureBox_top_2.Size = new System.Drawing.Size(482, 50);
            this.pictureBox_top_2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox_top_2.TabIndex = 0;
            this.pictureBox_top_2.TabStop = false;
            // 
            // tabPage_Connection
            // 
            this.tabPage_Connection.BackColor = System.Drawing.Color.White;
            this.tabPage_Connection.Controls.Add(this.label_ConnectionConnecting);
            this.tabPage_Connection.Controls.Add(this.groupBox_ConnectionOptions);
            this.tabPage_Connection.Controls.Add(this.button_ReconnectNow);
            this.tabPage_Connection.Controls.Add(this.label_Describe);
            this.tabPage_Connection.Controls.Add(this.label_ConnectionTitle);
            this.tabPage_Connection.Controls.Add(this.pictureBox1);
            this.tabPage_Connection.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Connection.Name = "tabPage_Connection";
            this.tabPage_Connection.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_Connection.Size = new System.Drawing.Size(482, 269);
            this.tabPage_Connection.TabIndex = 3;
            this.tabPage_Connection.Text = "Connection";
            // 
            // label_ConnectionConnecting
            // 
            this.label_ConnectionConnecting.Location = new System.Drawing.Point(178, 336);
            this.label_ConnectionConnecting.Name = "label_ConnectionConnecting";
            this.label_ConnectionConnecting.Size = new System.Drawing.Size(118, 23);
            this.label_ConnectionConnecting.TabIndex = 6;
            this.label_ConnectionConnecting.Text = "Connecting...";
            this.label_ConnectionConnecting.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_ConnectionConnecting.Visible = false;
            // 
            // groupBox_ConnectionOptions
            // 
            this.groupBox_ConnectionOptions.Controls.Add(this.radioButton_Manual);
            this.groupBox_ConnectionOptions.Controls.Add(this.radioButton_AutoDetect);
            this.groupBox_ConnectionOptions.Controls.Add(this.radioButton_NoProxy);
            this.groupBox_ConnectionOptions.Controls.Add(this.checkBox_NeedPassword);
            this.groupBox_ConnectionOptions.Controls.Add(this.label_Port);
            this.groupBox_ConnectionOptions.Controls.Add(this.textBox_SeverPort);
            this.groupBox_ConnectionOptions.Controls.Add(this.textBox_SeverIP);
            this.groupBox_ConnectionOptions.Controls.Add(this.textBox_SeverUserName);
            this.groupBox_ConnectionOptions.Controls.Add(this.textBox_SeverPassword);
            this.groupBox_ConnectionOptions.Controls.Add(this.label_ServerUserName);
            this.groupBox_ConnectionOptions.Controls.Add(this.label_ServerPassword);
            this.groupBox_ConnectionOptions.Controls.Add(this.label_Sever);
            this.groupBox_ConnectionOptions.Controls.Add(this.label_ProxySetting);
            this.groupBox_ConnectionOptions.Location = new System.Drawing.Point(22, 115);
            this.groupBox_ConnectionOptions.Name = "groupBox_ConnectionOptions";
            this.groupBox_ConnectionOptions.Size = new System.Drawing.Size(445, 214);
            this.groupBox_ConnectionOptions.TabIndex = 5;
            this.groupBox_ConnectionOptions.TabStop = false;
            this.groupBox_ConnectionOptions.Text = "Connection Options";
            this.groupBox_ConnectionOptions.Visible = false;
            // 
            // radioButton_Manual
            // 
            this.radioButton_Manual.AutoSize = true;
            this.radioButton_Manual.Location = new System.Drawing.Point(118, 66);
            this.radioButton_Manual.Name = "radioButton_Manual";
            this.radioButton_Manual.Size = new System.Drawing.Size(60, 17);
            this.radioButton_Manual.TabIndex = 5;
            this.radioButton_Manual.Tag = "Manual";
            this.radioButton_Manual.Text = "Manual";
            this.radioButton_Manual.UseVisualStyleBackColor = true;
            this.radioButton_Manual.CheckedChanged += new System.EventHandler(this.radioButton_Manual_CheckedChanged);
            // 
            // radioButton_AutoDetect
            // 
            this.radioButton_AutoDetect.AutoSize = true;
            this.radioButton_AutoDetect.Location = new System.Drawing.Point(118, 42);
            this.radioButton_AutoDetect.Name = "radioButton_AutoDetect";
            this.radioButton_AutoDetect.Size = new System.Drawing.Size(93, 17);
            this.radioButton_AutoDetect.TabIndex = 4;
            this.radioButton_AutoDetect.Tag = "SystemSetting";
            this.radioButton_AutoDetect.Text = "System setting";
            this.radioButton_AutoDetect.UseVisualStyleBackColor = true;
            this.radioButton_AutoDetect.CheckedChanged += new System.EventHandler(this.radioButton_AutoDetect_CheckedChanged);
            // 
            // radioButton_NoProxy
            // 
            this.radioButton_NoProxy.AutoSize = true;
            this.radioButton_NoProxy.Checked = true;
            this.radioButton_NoProxy.Location = new System.Drawing.Point(118, 18);
            this.radioButton_NoProxy.Name = "radioButton_NoProxy";
            this.radioButton_NoProxy.Size = new System.Drawing.Size(68, 17);
            this.radioButton_NoProxy.TabIndex = 3;
            this.radioButton_NoProxy.TabStop = true;
            this.radioButton_NoProxy.Tag = "NoProxy";
            this.radioButton_NoProxy.Text = "No Proxy";
            this.radioButton_NoProxy.UseVisualStyleBackColor = true;
            this.radioButton_NoProxy.CheckedChanged += new System.EventHandler(this.radioButton_NoProxy_CheckedChanged);
            // 
            // checkBox_NeedPassword
            // 
            this.checkBox_NeedPassword.AutoSize = true;
            this.checkBox_NeedPassword.Enabled = false;
            this.checkBox_NeedPassword.Location = new System.Drawing.Point(118, 126);
            this.checkBox_NeedPassword.Name = "checkBox_NeedPassword";
            this.checkBox_NeedPassword.Size = new System.Drawing.Size(178, 17);
            this.checkBox_NeedPassword.TabIndex = 8;
            this.checkBox_NeedPassword.Text = "Proxy sever requires a password";
            this.checkBox_NeedPassword.UseVisualStyleBackColor = true;
            this.checkBox_NeedPassword.CheckedChanged += new System.EventHandler(this.checkBox_NeedPassword_CheckedChanged);
            // 
            // label_Port
            // 
            this.label_Port.AutoSize = true;
            this.label_Port.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_Port.Location = new System.Drawing.Point(335, 101);
            this.label_Port.Name = "label_Port";
            this.label_Port.Size = new System.Drawing.Size(29, 13);
            this.label_Port.TabIndex = 10;
            this.label_Port.Text = "Port:";
            // 
            // textBox_SeverPort
            // 
            this.textBox_SeverPort.Enabled = false;
            this.textBox_SeverPort.Location = new System.Drawing.Point(373, 98);
            this.textBox_SeverPort.MaxLength = 5;
            this.textBox_SeverPort.Name = "textBox_SeverPort";
            this.textBox_SeverPort.Size = new System.Drawing.Size(47, 20);
            this.textBox_SeverPort.TabIndex = 7;
            this.textBox_SeverPort.Tag = "Port";
            this.textBox_SeverPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_SeverPort_KeyPress);
            // 
            // textBox_SeverIP
            // 
            this.textBox_SeverIP.Enabled = false;
            this.textBox_SeverIP.Location = new System.Drawing.Point(118, 98);
            this.textBox_SeverIP.Name = "textBox_SeverIP";
            this.textBox_SeverIP.Size = new System.Drawing.Size(213, 20);
            this.textBox_SeverIP.TabIndex = 6;
            this.textBox_SeverIP.Tag = "IP";
            // 
            // textBox_SeverUserName
            // 
            this.textBox_SeverUserName.Enabled = false;
            this.textBox_SeverUserName.Location = new System.Drawing.Point(118, 150);
            this.textBox_SeverUserName.Name = "textBox_SeverUserName";
            this.textBox_SeverUserName.Size = new System.Drawing.Size(163, 20);
            this.textBox_SeverUserName.TabIndex = 9;
            // 
            // textBox_SeverPassword
            // 
            this.textBox_SeverPassword.Enabled = false;
            this.textBox_SeverPassword.Location = new System.Drawing.Point(118, 179);
            this.textBox_SeverPassword.Name = "textBox_SeverPassword";
            this.textBox_SeverPassword.Size = new System.Drawing.Size(163, 20);
            this.textBox_SeverPassword.TabIndex = 10;
            this.textBox_SeverPassword.UseSystemPasswordChar = true;
            // 
            // label_ServerUserName
            // 
            this.label_ServerUserName.AutoSize = true;
            this.label_ServerUserName.Location = new System.Drawing.Point(13, 152);
            this.label_ServerUserName.Name = "label_ServerUserName";
            this.label_ServerUserName.Size = new System.Drawing.Size(63, 13);
            this.label_ServerUserName.TabIndex = 3;
            this.label_ServerUserName.Text = "User Name:";
            // 
            // label_ServerPassword
            // 
            this.label_ServerPassword.AutoSize = true;
            this.label_ServerPassword.Location = new System.Drawing.Point(13, 182);
            this.label_ServerPassword.Name = "label_ServerPassword";
            this.label_ServerPassword.Size = new System.Drawing.Size(56, 13);
            this.label_ServerPassword.TabIndex = 2;
            this.label_ServerPassword.Text = "Password:";
            this.label_ServerPassword.Click += new System.EventHandler(this.label_SeverPassword_Click);
            // 
            // label_Sever
            // 
            this.label_Sever.AutoSize = true;
            this.label_Sever.Location = new System.Drawing.Point(13, 102);
            this.label_Sever.Name = "label_Sever";
            this.label_Sever.Size = new System.Drawing.Size(38, 13);
            this.label_Sever.TabIndex = 1;
            this.label_Sever.Text = "Sever:";
            // 
            // label_ProxySetting
            // 
            this.label_ProxySetting.AutoSize = true;
            this.label_ProxySetting.Location = new System.Drawing.Point(13, 20);
            this.label_ProxySetting.Name = "label_ProxySetting";
            this.label_ProxySetting.Size = new System.Drawing.Size(70, 13);
            this.label_ProxySetting.TabIndex = 0;
            this.label_ProxySetting.Text = "Proxy setting:";
            // 
            // button_ReconnectNow
            // 
            this.button_ReconnectNow.Location = new System.Drawing.Point(22, 336);
            this.button_ReconnectNow.Name = "button_ReconnectNow";
            this.button_ReconnectNow.Size = new System.Drawing.Size(117, 23);
            this.button_ReconnectNow.TabIndex = 2;
            this.button_ReconnectNow.Text = "Reconnect Now";
            this.button_ReconnectNow.UseVisualStyleBackColor = true;
            this.button_ReconnectNow.Click += new System.EventHandler(this.button_ReconnectNow_Click);
            // 
            // label_Describe
            // 
            this.label_Describe.Location = new System.Drawing.Point(22, 81);
            this.label_Describe.Name = "label_Describe";
            this.label_Describe.Size = new System.Drawing.Size(440, 32);
            this.label_Describe.TabIndex = 2;
            this.label_Describe.Text = "Cloud Storage can not connect to Internet.If your computer use a proxy connection" +
    ",please specify your setting here.";
            // 
            // label_ConnectionTitle
            // 
            this.label_ConnectionTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_ConnectionTitle.Location = new System.Drawing.Point(156, 56);
            this.label_ConnectionTitle.Name = "label_ConnectionTitle";
            this.label_ConnectionTitle.Size = new System.Drawing.Size(170, 24);
            this.label_ConnectionTitle.TabIndex = 1;
            this.label_ConnectionTitle.Text = "Connection Error";
            this.label_ConnectionTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::CloudSettingWizard.Properties.Resources.setup482x50;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(482, 50);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // tabPage_Finish
            // 
            this.tabPage_Finish.BackColor = System.Drawing.Color.White;
            this.tabPage_Finish.Controls.Add(this.label_SettingFinishTitle);
            this.tabPage_Finish.Controls.Add(this.pictureBox2);
            this.tabPage_Finish.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Finish.Name = "tabPage_Finish";
            this.tabPage_Finish.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_Finish.Size = new System.Drawing.Size(482, 269);
            this.tabPage_Finish.TabIndex = 4;
            this.tabPage_Finish.Text = "Finish";
            // 
            // label_SettingFinishTitle
            // 
            this.label_SettingFinishTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_SettingFinishTitle.Location = new System.Drawing.Point(117, 70);
            this.label_SettingFinishTitle.Name = "label_SettingFinishTitle";
            this.label_SettingFinishTitle.Size = new System.Drawing.Size(244, 24);
            this.label_SettingFinishTitle.TabIndex = 4;
            this.label_SettingFinishTitle.Text = "Configuration completed.";
            this.label_SettingFinishTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::CloudSettingWizard.Properties.Resources.setup482x50;
            this.pictureBox2.Location = new System.Drawing.Point(0, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(482, 50);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 1;
            this.pictureBox2.TabStop = false;
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(395, 297);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 8;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // button_Next
            // 
            this.button_Next.Location = new System.Drawing.Point(314, 297);
            this.button_Next.Name = "button_Next";
            this.button_Next.Size = new System.Drawing.Size(75, 23);
            this.button_Next.TabIndex = 7;
            this.button_Next.Text = "Next";
            this.button_Next.UseVisualStyleBackColor = true;
            this.button_Next.Click += new System.EventHandler(this.button_Next_Click);
            // 
            // button_Previous
            // 
            this.button_Previous.Enabled = false;
            this.button_Previous.Location = new System.Drawing.Point(233, 297);
            this.button_Previous.Name = "button_Previous";
            this.button_Previous.Size = new System.Drawing.Size(75, 23);
            this.button_Previous.TabIndex = 6;
            this.button_Previous.Text = "Previous";
            this.button_Previous.UseVisualStyleBackColor = true;
            this.button_Previous.Click += new System.EventHandler(this.button_Previous_Click);
            // 
            // SettingWizard
            // 
            this.AcceptButton = this.button_Next;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(482, 329);
            this.Controls.Add(this.button_Previous);
            this.Controls.Add(this.button_Next);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.WizardTabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cloud Storage Setup Wizard";
            this.Load += new System.EventHandler(this.SettingWizard_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SettingWizard_FormClosed);
            this.WizardTabControl.ResumeLayout(false);
            this.tabPage_Welcome.ResumeLayout(false);
            this.tabPage_Welcome.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_WelcomeLeft)).EndInit();
            this.tabPage_Login.ResumeLayout(false);
            this.tabPage_Login.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_top_1)).EndInit();
            this.tabPage_MappedFolderPath.ResumeLayout(false);
            this.groupBox_VirtualDisk.ResumeLayout(false);
            this.groupBox_VirtualDisk.PerformLayout();
            this.groupBox_MappedFolderPath.ResumeLayout(false);
            this.groupBox_MappedFolderPath.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_top_2)).EndInit();
            this.tabPage_Connection.ResumeLayout(false);
            this.groupBox_ConnectionOptions.ResumeLayout(false);
            this.groupBox_ConnectionOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabPage_Finish.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl WizardTabControl;
        private System.Windows.Forms.TabPage tabPage_Welcome;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Button button_Next;
        private System.Windows.Forms.Button button_Previous;
        private System.Windows.Forms.Label label_WelcomeTitle;
        private System.Windows.Forms.PictureBox pictureBox_WelcomeLeft;
        private System.Windows.Forms.Label label_WelcomeDescribe;
        private System.Windows.Forms.TabPage tabPage_Login;
        private System.Windows.Forms.PictureBox pictureBox_top_1;
        private System.Windows.Forms.Label label_LoginAccount;
        private System.Windows.Forms.TextBox textBox_ComputerName;
        private System.Windows.Forms.TextBox textBox_Password;
        private System.Windows.Forms.TextBox textBox_UserName;
        private System.Windows.Forms.Label label_ComputerName;
        private System.Windows.Forms.Label label_Password;
        private System.Windows.Forms.Label label_UserName;
        private System.Windows.Forms.TabPage tabPage_MappedFolderPath;
        private System.Windows.Forms.PictureBox pictureBox_top_2;
        private System.Windows.Forms.GroupBox groupBox_VirtualDisk;
        private System.Windows.Forms.ComboBox comboBox_VirtualDiskVolumeLabel;
        private System.Windows.Forms.GroupBox groupBox_MappedFolderPath;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button_ChangeFolderPath;
        private System.Windows.Forms.TextBox textBox_MappedFolderPath;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog_MappedFolderPath;
        private System.Windows.Forms.TabPage tabPage_Connection;
        private System.Windows.Forms.Label label_Describe;
        private System.Windows.Forms.Label label_ConnectionTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox_ConnectionOptions;
        private System.Windows.Forms.TextBox textBox_SeverPort;
        private System.Windows.Forms.TextBox textBox_SeverIP;
        private System.Windows.Forms.TextBox textBox_SeverUserName;
        private System.Windows.Forms.TextBox textBox_SeverPassword;
        private System.Windows.Forms.Label label_ServerUserName;
        private System.Windows.Forms.Label label_ServerPassword;
        private System.Windows.Forms.Label label_Sever;
        private System.Windows.Forms.Label label_ProxySetting;
        private System.Windows.Forms.Button button_ReconnectNow;
        private System.Windows.Forms.CheckBox checkBox_NeedPassword;
        private System.Windows.Forms.Label label_Port;
        private System.Windows.Forms.RadioButton radioButton_Manual;
        private System.Windows.Forms.RadioButton radioButton_AutoDetect;
        private System.Windows.Forms.RadioButton radioButton_NoProxy;
        private System.Windows.Forms.TabPage tabPage_Finish;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label_SettingFinishTitle;
        private System.Windows.Forms.Label label_ComputerNameDesc;
        private System.Windows.Forms.Label label_MapFolder;
        private System.Windows.Forms.Label label_MapDrive;
        private System.Windows.Forms.ToolTip toolTip_SettingWizard;
        private System.Windows.Forms.Label label_WelcomeConnecting;
        private System.Windows.Forms.Label label_LoginConnecting;
        private System.Windows.Forms.Label label_ConnectionConnecting;
    }
}
