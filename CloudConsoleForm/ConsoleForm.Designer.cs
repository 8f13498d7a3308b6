using System.Windows.Forms;
namespace CloudConsoleForm
{
    public partial class ConsoleForm : Form
    {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Panel panel_TopButtons;
        private Button button_General;
        private TabControl tabControl_ConsolePanel;
        private TabPage tabPage_General;
        private TabPage tabPage_Account;
        private Button button_Advanced;
        private Button button_Network;
        private Button button_Account;
        private GroupBox groupBox_DesktopNotification;
        private GroupBox groupBox_FileSync;
        private GroupBox groupBox_Language;
        private ComboBox comboBox_Language;
        private Panel panel_BottomButtons;
        private TabPage tabPage_Network;
        private TabPage tabPage_Advanced;
        private Button button_Apply;
        private Button button_Cancel;
        private Button button_OK;
        private CheckBox checkBox_FileModifiedNoti;
        private CheckBox checkBox_TransferNoti;
        private RadioButton radioButton_FileSync;
        private RadioButton radioButton_NoFileSync;
        private GroupBox groupBox_UserProfile;
        private GroupBox groupBox_Usage;
        private Label label_StorageSpaceInfo;
        private GroupBox groupBox_DriveLetter;
        private LinkLabel linkLabel_Unlink;
        private Label label_ThisComputerIsLinkedTo;
        private ProgressBar progressBar_StorageSpaceInfo;
        private GroupBox groupBox_Proxy;
        private GroupBox groupBox_TransferRate;
        private Label label_DownloadSpeed;
        private RadioButton radioButton_LitmitSpeed;
        private RadioButton radioButton_DoNotLitmit;
        private Label label_UploadSpeed;
        private TextBox textBox_ProxyServer;
        private CheckBox checkBox_ProxyUserInfo;
        private Label label_ProxyServer;
        private RadioButton radioButton_Manual;
        private RadioButton radioButton_SystemSetting;
        private RadioButton radioButton_NoProxy;
        private Label label_UploadSpeedUnit;
        private Label label_DownloadSpeedUnit;
        private TextBox textBox_UploadSpeed;
        private TextBox textBox_DownloadSpeed;
        private TextBox textBox_ProxyPassword;
        private TextBox textBox_ProxyUserName;
        private Label label_ProxyPassword;
        private Label label_ProxyUserName;
        private TextBox textBox_ProxyPort;
        private Label label_ProxyPort;
        private GroupBox groupBox_Startup;
        private CheckBox checkBox_Startup;
        private GroupBox groupBox_LocalStoragePath;
        private Button button_StoragePathBrowse;
        private TextBox textBox_LocalStoragePath;
        private Label label_CurrentlyUsing;
        private ComboBox comboBox_DriveLetter;
        private Label label_DriveLetter;
        private ToolTip toolTip_textBoxInfoFormat;
        private Label label_SettingChangedRestartInfo;
        private GroupBox groupBox_ComputerName;
        private TextBox textBox_ComputerName;
        private Button button_EditComputerName;
        private Button button_TestProxy;

        private bool isFormLoaded = false;

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary> 
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器
        /// 修改這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConsoleForm));
            this.tabControl_ConsolePanel = new System.Windows.Forms.TabControl();
            this.tabPage_General = new System.Windows.Forms.TabPage();
            this.groupBox_Language = new System.Windows.Forms.GroupBox();
            this.comboBox_Language = new System.Windows.Forms.ComboBox();
            this.groupBox_DesktopNotification = new System.Windows.Forms.GroupBox();
            this.checkBox_FileModifiedNoti = new System.Windows.Forms.CheckBox();
            this.checkBox_TransferNoti = new System.Windows.Forms.CheckBox();
            this.groupBox_FileSync = new System.Windows.Forms.GroupBox();
            this.radioButton_FileSync = new System.Windows.Forms.RadioButton();
            this.radioButton_NoFileSync = new System.Windows.Forms.RadioButton();
            this.tabPage_Account = new System.Windows.Forms.TabPage();
            this.groupBox_ComputerName = new System.Windows.Forms.GroupBox();
            this.button_EditComputerName = new System.Windows.Forms.Button();
            this.textBox_ComputerName = new System.Windows.Forms.TextBox();
            this.groupBox_UserProfile = new System.Windows.Forms.GroupBox();
            this.linkLabel_Unlink = new System.Windows.Forms.LinkLabel();
            this.label_ThisComputerIsLinkedTo = new System.Windows.Forms.Label();
            this.groupBox_Usage = new System.Windows.Forms.GroupBox();
            this.progressBar_StorageSpaceInfo = new System.Windows.Forms.ProgressBar();
            this.label_StorageSpaceInfo = new System.Windows.Forms.Label();
            this.tabPage_Network = new System.Windows.Forms.TabPage();
            this.groupBox_Proxy = new System.Windows.Forms.GroupBox();
            this.button_TestProxy = new System.Windows.Forms.Button();
            this.textBox_ProxyPassword = new System.Windows.Forms.TextBox();
            this.textBox_ProxyUserName = new System.Windows.Forms.TextBox();
            this.label_ProxyPassword = new System.Windows.Forms.Label();
            this.label_ProxyUserName = new System.Windows.Forms.Label();
            this.textBox_ProxyPort = new System.Windows.Forms.TextBox();
            this.label_ProxyPort = new System.Windows.Forms.Label();
            this.textBox_ProxyServer = new System.Windows.Forms.TextBox();
            this.checkBox_ProxyUserInfo = new System.Windows.Forms.CheckBox();
            this.label_ProxyServer = new System.Windows.Forms.Label();
            this.radioButton_Manual = new System.Windows.Forms.RadioButton();
            this.radioButton_SystemSetting = new System.Windows.Forms.RadioButton();
            this.radioButton_NoProxy = new System.Windows.Forms.RadioButton();
            this.groupBox_TransferRate = new System.Windows.Forms.GroupBox();
            this.label_UploadSpeedUnit = new System.Windows.Forms.Label();
            this.label_DownloadSpeedUnit = new System.Windows.Forms.Label();
            this.textBox_UploadSpeed = new System.Windows.Forms.TextBox();
            this.textBox_DownloadSpeed = new System.Windows.Forms.TextBox();
            this.label_UploadSpeed = new System.Windows.Forms.Label();
            this.label_DownloadSpeed = new System.Windows.Forms.Label();
            this.radioButton_LitmitSpeed = new System.Windows.Forms.RadioButton();
            this.radioButton_DoNotLitmit = new System.Windows.Forms.RadioButton();
            this.tabPage_Advanced = new System.Windows.Forms.TabPage();
            this.label_SettingChangedRestartInfo = new System.Windows.Forms.Label();
            this.groupBox_Startup = new System.Windows.Forms.GroupBox();
            this.checkBox_Startup = new System.Windows.Forms.CheckBox();
            this.groupBox_LocalStoragePath = new System.Windows.Forms.GroupBox();
            this.button_StoragePathBrowse = new System.Windows.Forms.Button();
            this.textBox_LocalStoragePath = new System.Windows.Forms.TextBox();
            this.label_CurrentlyUsing = new System.Windows.Forms.Label();
            this.groupBox_DriveLetter = new System.Windows.Forms.GroupBox();
            this.comboBox_DriveLetter = new System.Windows.Forms.ComboBox();
            this.label_DriveLetter = new System.Windows.Forms.Label();
            this.panel_BottomButtons = new System.Windows.Forms.Panel();
            this.button_Apply = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.button_OK = new System.Windows.Forms.Button();
            this.toolTip_textBoxInfoFormat = new System.Windows.Forms.ToolTip(this.components);
            this.panel_TopButtons = new System.Windows.Forms.Panel();
            this.button_Advanced = new System.Windows.Forms.Button();
            this.button_Network = new System.Windows.Forms.Button();
            this.button_Account = new System.Windows.Forms.Button();
            this.button_General = new System.Windows.Forms.Button();
            this.tabControl_ConsolePanel.SuspendLayout();
            this.tabPage_General.SuspendLayout();
            this.groupBox_Language.SuspendLayout();
            this.groupBox_DesktopNotification.SuspendLayout();
            this.groupBox_FileSync.SuspendLayout();
            this.tabPage_Account.SuspendLayout();
            this.groupBox_ComputerName.SuspendLayout();
            this.groupBox_UserProfile.SuspendLayout();
            this.groupBox_Usage.SuspendLayout();
            this.tabPage_Network.SuspendLayout();
            this.groupBox_Proxy.SuspendLayout();
            this.groupBox_TransferRate.SuspendLayout();
            this.tabPage_Advanced.SuspendLayout();
            this.groupBox_Startup.SuspendLayout();
            this.groupBox_LocalStoragePath.SuspendLayout();
            this.groupBox_DriveLetter.SuspendLayout();
            this.panel_BottomButtons.SuspendLayout();
            this.panel_TopButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl_ConsolePanel
            // 
            this.tabControl_ConsolePanel.Controls.Add(this.tabPage_General);
            this.tabControl_ConsolePanel.Controls.Add(this.tabPage_Account);
            this.tabControl_ConsolePanel.Controls.Add(this.tabPage_Network);
            this.tabControl_ConsolePanel.Controls.Add(this.tabPage_Advanced);
            resources.ApplyResources(this.tabControl_ConsolePanel, "tabControl_ConsolePanel");
            this.tabControl_ConsolePanel.Name = "tabControl_ConsolePanel";
            this.tabControl_ConsolePanel.SelectedIndex = 0;
            this.tabControl_ConsolePanel.SelectedIndexChanged += new System.EventHandler(this.tabControl_ConsolePanel_SelectedIndexChanged);
            // 
            // tabPage_General
            // 
            this.tabPage_General.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_General.Controls.Add(this.groupBox_Language);
            this.tabPage_General.Controls.Add(this.groupBox_DesktopNotification);
            this.tabPage_General.Controls.Add(this.groupBox_FileSync);
            resources.ApplyResources(this.tabPage_General, "tabPage_General");
            this.tabPage_General.Name = "tabPage_General";
            // 
            // groupBox_Language
            // 
            this.groupBox_Language.Controls.Add(this.comboBox_Language);
            resources.ApplyResources(this.groupBox_Language, "groupBox_Language");
            this.groupBox_Language.Name = "groupBox_Language";
            this.groupBox_Language.TabStop = false;
            // 
            // comboBox_Language
            // 
            this.comboBox_Language.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Language.FormattingEnabled = true;
            this.comboBox_Language.Items.AddRange(new object[] {
            resources.GetString("comboBox_Language.Items"),
            resources.GetString("comboBox_Language.Items1"),
            resources.GetString("comboBox_Language.Items2")});
            resources.ApplyResources(this.comboBox_Language, "comboBox_Language");
            this.comboBox_Language.Name = "comboBox_Language";
            this.comboBox_Language.SelectedIndexChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // groupBox_DesktopNotification
            // 
            this.groupBox_DesktopNotification.Controls.Add(this.checkBox_FileModifiedNoti);
            this.groupBox_DesktopNotification.Controls.Add(this.checkBox_TransferNoti);
            resources.ApplyResources(this.groupBox_DesktopNotification, "groupBox_DesktopNotification");
            this.groupBox_DesktopNotification.Name = "groupBox_DesktopNotification";
            this.groupBox_DesktopNotification.TabStop = false;
            // 
            // checkBox_FileModifiedNoti
            // 
            resources.ApplyResources(this.checkBox_FileModifiedNoti, "checkBox_FileModifiedNoti");
            this.checkBox_FileModifiedNoti.Name = "checkBox_FileModifiedNoti";
            this.checkBox_FileModifiedNoti.UseVisualStyleBackColor = true;
            this.checkBox_FileModifiedNoti.CheckedChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // checkBox_TransferNoti
            // 
            resources.ApplyResources(this.checkBox_TransferNoti, "checkBox_TransferNoti");
            this.checkBox_TransferNoti.Name = "checkBox_TransferNoti";
            this.checkBox_TransferNoti.UseVisualStyleBackColor = true;
            this.checkBox_TransferNoti.CheckedChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // groupBox_FileSync
            // 
            this.groupBox_FileSync.Controls.Add(this.radioButton_FileSync);
            this.groupBox_FileSync.Controls.Add(this.radioButton_NoFileSync);
            resources.ApplyResources(this.groupBox_FileSync, "groupBox_FileSync");
            this.groupBox_FileSync.Name = "groupBox_FileSync";
            this.groupBox_FileSync.TabStop = false;
            // 
            // radioButton_FileSync
            // 
            resources.ApplyResources(this.radioButton_FileSync, "radioButton_FileSync");
            this.radioButton_FileSync.Checked = true;
            this.radioButton_FileSync.Name = "radioButton_FileSync";
            this.radioButton_FileSync.TabStop = true;
            this.radioButton_FileSync.UseVisualStyleBackColor = true;
            this.radioButton_FileSync.CheckedChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // radioButton_NoFileSync
            // 
            resources.ApplyResources(this.radioButton_NoFileSync, "radioButton_NoFileSync");
            this.radioButton_NoFileSync.Name = "radioButton_NoFileSync";
            this.radioButton_NoFileSync.Text = CloudConsoleForm.Langs.String.radioButton_NoFileSync;
            this.radioButton_NoFileSync.UseVisualStyleBackColor = true;
            // 
            // tabPage_Account
            // 
            this.tabPage_Account.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_Account.Controls.Add(this.groupBox_ComputerName);
            this.tabPage_Account.Controls.Add(this.groupBox_UserProfile);
            this.tabPage_Account.Controls.Add(this.groupBox_Usage);
            resources.ApplyResources(this.tabPage_Account, "tabPage_Account");
            this.tabPage_Account.Name = "tabPage_Account";
            // 
            // groupBox_ComputerName
            // 
            this.groupBox_ComputerName.Controls.Add(this.button_EditComputerName);
            this.groupBox_ComputerName.Controls.Add(this.textBox_ComputerName);
            resources.ApplyResources(this.groupBox_ComputerName, "groupBox_ComputerName");
            this.groupBox_ComputerName.Name = "groupBox_ComputerName";
            this.groupBox_ComputerName.TabStop = false;
            // 
            // button_EditComputerName
            // 
            resources.ApplyResources(this.button_EditComputerName, "button_EditComputerName");
            this.button_EditComputerName.Name = "button_EditComputerName";
            this.button_EditComputerName.UseVisualStyleBackColor = true;
            this.button_EditComputerName.Click += new System.EventHandler(this.button_EditComputerName_Click);
            // 
            // textBox_ComputerName
            // 
            resources.ApplyResources(this.textBox_ComputerName, "textBox_ComputerName");
            this.textBox_ComputerName.Name = "textBox_ComputerName";
            // 
            // groupBox_UserProfile
            // 
            this.groupBox_UserProfile.Controls.Add(this.linkLabel_Unlink);
            this.groupBox_UserProfile.Controls.Add(this.label_ThisComputerIsLinkedTo);
            resources.ApplyResources(this.groupBox_UserProfile, "groupBox_UserProfile");
            this.groupBox_UserProfile.Name = "groupBox_UserProfile";
            this.groupBox_UserProfile.TabStop = false;
            // 
            // linkLabel_Unlink
            // 
            resources.ApplyResources(this.linkLabel_Unlink, "linkLabel_Unlink");
            this.linkLabel_Unlink.Name = "linkLabel_Unlink";
            this.linkLabel_Unlink.TabStop = true;
            this.linkLabel_Unlink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_Unlink_LinkClicked);
            // 
            // label_ThisComputerIsLinkedTo
            // 
            resources.ApplyResources(this.label_ThisComputerIsLinkedTo, "label_ThisComputerIsLinkedTo");
            this.label_ThisComputerIsLinkedTo.Name = "label_ThisComputerIsLinkedTo";
            // 
            // groupBox_Usage
            // 
            this.groupBox_Usage.Controls.Add(this.progressBar_StorageSpaceInfo);
            this.groupBox_Usage.Controls.Add(this.label_StorageSpaceInfo);
            resources.ApplyResources(this.groupBox_Usage, "groupBox_Usage");
            this.groupBox_Usage.Name = "groupBox_Usage";
            this.groupBox_Usage.TabStop = false;
            // 
            // progressBar_StorageSpaceInfo
            // 
            resources.ApplyResources(this.progressBar_StorageSpaceInfo, "progressBar_StorageSpaceInfo");
            this.progressBar_StorageSpaceInfo.Name = "progressBar_StorageSpaceInfo";
            // 
            // label_StorageSpaceInfo
            // 
            resources.ApplyResources(this.label_StorageSpaceInfo, "label_StorageSpaceInfo");
            this.label_StorageSpaceInfo.Name = "label_StorageSpaceInfo";
            // 
            // tabPage_Network
            // 
            this.tabPage_Network.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_Network.Controls.Add(this.groupBox_Proxy);
            this.tabPage_Network.Controls.Add(this.groupBox_TransferRate);
            resources.ApplyResources(this.tabPage_Network, "tabPage_Network");
            this.tabPage_Network.Name = "tabPage_Network";
            // 
            // groupBox_Proxy
            // 
            this.groupBox_Proxy.Controls.Add(this.button_TestProxy);
            this.groupBox_Proxy.Controls.Add(this.textBox_ProxyPassword);
            this.groupBox_Proxy.Controls.Add(this.textBox_ProxyUserName);
            this.groupBox_Proxy.Controls.Add(this.label_ProxyPassword);
            this.groupBox_Proxy.Controls.Add(this.label_ProxyUserName);
            this.groupBox_Proxy.Controls.Add(this.textBox_ProxyPort);
            this.groupBox_Proxy.Controls.Add(this.label_ProxyPort);
            this.groupBox_Proxy.Controls.Add(this.textBox_ProxyServer);
            this.groupBox_Proxy.Controls.Add(this.checkBox_ProxyUserInfo);
            this.groupBox_Proxy.Controls.Add(this.label_ProxyServer);
            this.groupBox_Proxy.Controls.Add(this.radioButton_Manual);
            this.groupBox_Proxy.Controls.Add(this.radioButton_SystemSetting);
            this.groupBox_Proxy.Controls.Add(this.radioButton_NoProxy);
            resources.ApplyResources(this.groupBox_Proxy, "groupBox_Proxy");
            this.groupBox_Proxy.Name = "groupBox_Proxy";
            this.groupBox_Proxy.TabStop = false;
            // 
            // button_TestProxy
            // 
            resources.ApplyResources(this.button_TestProxy, "button_TestProxy");
            this.button_TestProxy.Name = "button_TestProxy";
            this.button_TestProxy.UseVisualStyleBackColor = true;
            this.button_TestProxy.Click += new System.EventHandler(this.button_TestProxy_Click);
            // 
            // textBox_ProxyPassword
            // 
            resources.ApplyResources(this.textBox_ProxyPassword, "textBox_ProxyPassword");
            this.textBox_ProxyPassword.Name = "textBox_ProxyPassword";
            this.textBox_ProxyPassword.UseSystemPasswordChar = true;
            this.textBox_ProxyPassword.TextChanged += new System.EventHandler(this.UI_ContentChanged);
            this.textBox_ProxyPassword.Leave += new System.EventHandler(textBox_Leave);
            // 
            // textBox_ProxyUserName
            // 
            resources.ApplyResources(this.textBox_ProxyUserName, "textBox_ProxyUserName");
            this.textBox_ProxyUserName.Name = "textBox_ProxyUserName";
            this.textBox_ProxyUserName.TextChanged += new System.EventHandler(this.UI_ContentChanged);
            this.textBox_ProxyUserName.Leave += new System.EventHandler(textBox_Leave);
            // 
            // label_ProxyPassword
            // 
            resources.ApplyResources(this.label_ProxyPassword, "label_ProxyPassword");
            this.label_ProxyPassword.Name = "label_ProxyPassword";
            // 
            // label_ProxyUserName
            // 
            resources.ApplyResources(this.label_ProxyUserName, "label_ProxyUserName");
            this.label_ProxyUserName.Name = "label_ProxyUserName";
            // 
            // textBox_ProxyPort
            // 
            resources.ApplyResources(this.textBox_ProxyPort, "textBox_ProxyPort");
            this.textBox_ProxyPort.Name = "textBox_ProxyPort";
            this.textBox_ProxyPort.Tag = "Port";
            this.textBox_ProxyPort.TextChanged += new System.EventHandler(this.UI_ContentChanged);
            this.textBox_ProxyPort.Leave += new System.EventHandler(textBox_Leave);
            this.textBox_ProxyPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(textBox_SpeedLitmit_KeyPress);
            // 
            // label_ProxyPort
            // 
            resources.ApplyResources(this.label_ProxyPort, "label_ProxyPort");
            this.label_ProxyPort.Name = "label_ProxyPort";
            // 
            // textBox_ProxyServer
            // 
            resources.ApplyResources(this.textBox_ProxyServer, "textBox_ProxyServer");
            this.textBox_ProxyServer.Name = "textBox_ProxyServer";
            this.textBox_ProxyServer.Tag = "IP";
            this.textBox_ProxyServer.TextChanged += new System.EventHandler(this.UI_ContentChanged);
            this.textBox_ProxyServer.Leave += new System.EventHandler(textBox_Leave);
            // 
            // checkBox_ProxyUserInfo
            // 
            resources.ApplyResources(this.checkBox_ProxyUserInfo, "checkBox_ProxyUserInfo");
            this.checkBox_ProxyUserInfo.Name = "checkBox_ProxyUserInfo";
            this.checkBox_ProxyUserInfo.UseVisualStyleBackColor = true;
            this.checkBox_ProxyUserInfo.CheckStateChanged += new System.EventHandler(this.UI_ContentChanged);
            this.checkBox_ProxyUserInfo.CheckedChanged += new System.EventHandler(this.NetworkUI_CheckedChanged);
            // 
            // label_ProxyServer
            // 
            resources.ApplyResources(this.label_ProxyServer, "label_ProxyServer");
            this.label_ProxyServer.Name = "label_ProxyServer";
            // 
            // radioButton_Manual
            // 
            resources.ApplyResources(this.radioButton_Manual, "radioButton_Manual");
            this.radioButton_Manual.Name = "radioButton_Manual";
            this.radioButton_Manual.Tag = "Manual";
            this.radioButton_Manual.UseVisualStyleBackColor = true;
            this.radioButton_Manual.CheckedChanged += new System.EventHandler(this.NetworkUI_CheckedChanged);
            // 
            // radioButton_SystemSetting
            // 
            resources.ApplyResources(this.radioButton_SystemSetting, "radioButton_SystemSetting");
            this.radioButton_SystemSetting.Name = "radioButton_SystemSetting";
            this.radioButton_SystemSetting.Tag = "SystemSetting";
            this.radioButton_SystemSetting.UseVisualStyleBackColor = true;
            this.radioButton_SystemSetting.CheckedChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // radioButton_NoProxy
            // 
            resources.ApplyResources(this.radioButton_NoProxy, "radioButton_NoProxy");
            this.radioButton_NoProxy.Checked = true;
            this.radioButton_NoProxy.Name = "radioButton_NoProxy";
            this.radioButton_NoProxy.TabStop = true;
            this.radioButton_NoProxy.Tag = "NoProxy";
            this.radioButton_NoProxy.UseVisualStyleBackColor = true;
            this.radioButton_NoProxy.CheckedChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // groupBox_TransferRate
            // 
            this.groupBox_TransferRate.Controls.Add(this.label_UploadSpeedUnit);
            this.groupBox_TransferRate.Controls.Add(this.label_DownloadSpeedUnit);
            this.groupBox_TransferRate.Controls.Add(this.textBox_UploadSpeed);
            this.groupBox_TransferRate.Controls.Add(this.textBox_DownloadSpeed);
            this.groupBox_TransferRate.Controls.Add(this.label_UploadSpeed);
            this.groupBox_TransferRate.Controls.Add(this.label_DownloadSpeed);
            this.groupBox_TransferRate.Controls.Add(this.radioButton_LitmitSpeed);
            this.groupBox_TransferRate.Controls.Add(this.radioButton_DoNotLitmit);
            resources.ApplyResources(this.groupBox_TransferRate, "groupBox_TransferRate");
            this.groupBox_TransferRate.Name = "groupBox_TransferRate";
            this.groupBox_TransferRate.TabStop = false;
            // 
            // label_UploadSpeedUnit
            // 
            resources.ApplyResources(this.label_UploadSpeedUnit, "label_UploadSpeedUnit");
            this.label_UploadSpeedUnit.Name = "label_UploadSpeedUnit";
            // 
            // label_DownloadSpeedUnit
            // 
            resources.ApplyResources(this.label_DownloadSpeedUnit, "label_DownloadSpeedUnit");
            this.label_DownloadSpeedUnit.Name = "label_DownloadSpeedUnit";
            // 
            // textBox_UploadSpeed
            // 
            resources.ApplyResources(this.textBox_UploadSpeed, "textBox_UploadSpeed");
            this.textBox_UploadSpeed.Name = "textBox_UploadSpeed";
            this.textBox_UploadSpeed.Tag = "Speed";
            this.textBox_UploadSpeed.TextChanged += new System.EventHandler(this.UI_ContentChanged);
            this.textBox_UploadSpeed.Leave += new System.EventHandler(textBox_Leave);
            this.textBox_UploadSpeed.KeyPress += new System.Windows.Forms.KeyPressEventHandler(textBox_SpeedLitmit_KeyPress);
            // 
            // textBox_DownloadSpeed
            // 
            resources.ApplyResources(this.textBox_DownloadSpeed, "textBox_DownloadSpeed");
            this.textBox_DownloadSpeed.Name = "textBox_DownloadSpeed";
            this.textBox_DownloadSpeed.Tag = "Speed";
            this.textBox_DownloadSpeed.TextChanged += new System.EventHandler(this.UI_ContentChanged);
            this.textBox_DownloadSpeed.Leave += new System.EventHandler(textBox_Leave);
            this.textBox_DownloadSpeed.KeyPress += new System.Windows.Forms.KeyPressEventHandler(textBox_SpeedLitmit_KeyPress);
            // 
            // label_UploadSpeed
            // 
            resources.ApplyResources(this.label_UploadSpeed, "label_UploadSpeed");
            this.label_UploadSpeed.Name = "label_UploadSpeed";
            // 
            // label_DownloadSpeed
            // 
            resources.ApplyResources(this.label_DownloadSpeed, "label_DownloadSpeed");
            this.label_DownloadSpeed.Name = "label_DownloadSpeed";
            // 
            // radioButton_LitmitSpeed
            // 
            resources.ApplyResources(this.radioButton_LitmitSpeed, "radioButton_LitmitSpeed");
            this.radioButton_LitmitSpeed.Name = "radioButton_LitmitSpeed";
            this.radioButton_LitmitSpeed.UseVisualStyleBackColor = true;
            this.radioButton_LitmitSpeed.CheckedChanged += new System.EventHandler(this.NetworkUI_CheckedChanged);
            // 
            // radioButton_DoNotLitmit
            // 
            resources.ApplyResources(this.radioButton_DoNotLitmit, "radioButton_DoNotLitmit");
            this.radioButton_DoNotLitmit.Checked = true;
            this.radioButton_DoNotLitmit.Name = "radioButton_DoNotLitmit";
            this.radioButton_DoNotLitmit.TabStop = true;
            this.radioButton_DoNotLitmit.UseVisualStyleBackColor = true;
            this.radioButton_DoNotLitmit.CheckedChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // tabPage_Advanced
            // 
            this.tabPage_Advanced.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_Advanced.Controls.Add(this.label_SettingChangedRestartInfo);
            this.tabPage_Advanced.Controls.Add(this.groupBox_Startup);
            this.tabPage_Advanced.Controls.Add(this.groupBox_LocalStoragePath);
            this.tabPage_Advanced.Controls.Add(this.groupBox_DriveLetter);
            resources.ApplyResources(this.tabPage_Advanced, "tabPage_Advanced");
            this.tabPage_Advanced.Name = "tabPage_Advanced";
            // 
            // label_SettingChangedRestartInfo
            // 
            resources.ApplyResources(this.label_SettingChangedRestartInfo, "label_SettingChangedRestartInfo");
            this.label_SettingChangedRestartInfo.ForeColor = System.Drawing.Color.Red;
            this.label_SettingChangedRestartInfo.Name = "label_SettingChangedRestartInfo";
            // 
            // groupBox_Startup
            // 
            this.groupBox_Startup.Controls.Add(this.checkBox_Startup);
            resources.ApplyResources(this.groupBox_Startup, "groupBox_Startup");
            this.groupBox_Startup.Name = "groupBox_Startup";
            this.groupBox_Startup.TabStop = false;
            // 
            // checkBox_Startup
            // 
            resources.ApplyResources(this.checkBox_Startup, "checkBox_Startup");
            this.checkBox_Startup.Name = "checkBox_Startup";
            this.checkBox_Startup.UseVisualStyleBackColor = true;
            this.checkBox_Startup.CheckedChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // groupBox_LocalStoragePath
            // 
            this.groupBox_LocalStoragePath.Controls.Add(this.button_StoragePathBrowse);
            this.groupBox_LocalStoragePath.Controls.Add(this.textBox_LocalStoragePath);
            this.groupBox_LocalStoragePath.Controls.Add(this.label_CurrentlyUsing);
            resources.ApplyResources(this.groupBox_LocalStoragePath, "groupBox_LocalStoragePath");
            this.groupBox_LocalStoragePath.Name = "groupBox_LocalStoragePath";
            this.groupBox_LocalStoragePath.TabStop = false;
            // 
            // button_StoragePathBrowse
            // 
            resources.ApplyResources(this.button_StoragePathBrowse, "button_StoragePathBrowse");
            this.button_StoragePathBrowse.Name = "button_StoragePathBrowse";
            this.button_StoragePathBrowse.Text = CloudConsoleForm.Langs.String.button_StoragePathBrowse;
            this.button_StoragePathBrowse.UseVisualStyleBackColor = true;
            this.button_StoragePathBrowse.Click += new System.EventHandler(this.button_StoragePathBrowse_Click);
            // 
            // textBox_LocalStoragePath
            // 
            resources.ApplyResources(this.textBox_LocalStoragePath, "textBox_LocalStoragePath");
            this.textBox_LocalStoragePath.Name = "textBox_LocalStoragePath";
            this.textBox_LocalStoragePath.ReadOnly = true;
            this.textBox_LocalStoragePath.TextChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // label_CurrentlyUsing
            // 
            resources.ApplyResources(this.label_CurrentlyUsing, "label_CurrentlyUsing");
            this.label_CurrentlyUsing.Name = "label_CurrentlyUsing";
            // 
            // groupBox_DriveLetter
            // 
            this.groupBox_DriveLetter.Controls.Add(this.comboBox_DriveLetter);
            this.groupBox_DriveLetter.Controls.Add(this.label_DriveLetter);
            resources.ApplyResources(this.groupBox_DriveLetter, "groupBox_DriveLetter");
            this.groupBox_DriveLetter.Name = "groupBox_DriveLetter";
            this.groupBox_DriveLetter.TabStop = false;
            // 
            // comboBox_DriveLetter
            // 
            this.comboBox_DriveLetter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_DriveLetter.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_DriveLetter, "comboBox_DriveLetter");
            this.comboBox_DriveLetter.Name = "comboBox_DriveLetter";
            this.comboBox_DriveLetter.SelectedIndexChanged += new System.EventHandler(this.UI_ContentChanged);
            // 
            // label_DriveLetter
            // 
            resources.ApplyResources(this.label_DriveLetter, "label_DriveLetter");
            this.label_DriveLetter.Name = "label_DriveLetter";
            // 
            // panel_BottomButtons
            // 
            this.panel_BottomButtons.BackColor = System.Drawing.SystemColors.Control;
            this.panel_BottomButtons.Controls.Add(this.button_Apply);
            this.panel_BottomButtons.Controls.Add(this.button_Cancel);
            this.panel_BottomButtons.Controls.Add(this.button_OK);
            resources.ApplyResources(this.panel_BottomButtons, "panel_BottomButtons");
            this.panel_BottomButtons.Name = "panel_BottomButtons";
            // 
            // button_Apply
            // 
            resources.ApplyResources(this.button_Apply, "button_Apply");
            this.button_Apply.Name = "button_Apply";
            this.button_Apply.UseVisualStyleBackColor = true;
            this.button_Apply.Click += new System.EventHandler(this.button_Apply_Click);
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // panel_TopButtons
            // 
            this.panel_TopButtons.BackColor = System.Drawing.Color.White;
            this.panel_TopButtons.BackgroundImage = global::CloudConsoleForm.Properties.Resources.console593x80;
            this.panel_TopButtons.Controls.Add(this.button_Advanced);
            this.panel_TopButtons.Controls.Add(this.button_Network);
            this.panel_TopButtons.Controls.Add(this.button_Account);
            this.panel_TopButtons.Controls.Add(this.button_General);
            resources.ApplyResources(this.panel_TopButtons, "panel_TopButtons");
            this.panel_TopButtons.Name = "panel_TopButtons";
            // 
            // button_Advanced
            // 
            resources.ApplyResources(this.button_Advanced, "button_Advanced");
            this.button_Advanced.Name = "button_Advanced";
            this.button_Advanced.Tag = "tabPage_Advanced";
            this.button_Advanced.UseVisualStyleBackColor = true;
            this.button_Advanced.Click += new System.EventHandler(this.Top_Button_Click);
            // 
            // button_Network
            // 
            resources.ApplyResources(this.button_Network, "button_Network");
            this.button_Network.Name = "button_Network";
            this.button_Network.Tag = "tabPage_Network";
            this.button_Network.UseVisualStyleBackColor = true;
            this.button_Network.Click += new System.EventHandler(this.Top_Button_Click);
            // 
            // button_Account
            // 
            resources.ApplyResources(this.button_Account, "button_Account");
            this.button_Account.Name = "button_Account";
            this.button_Account.Tag = "tabPage_Account";
            this.button_Account.UseVisualStyleBackColor = true;
            this.button_Account.Click += new System.EventHandler(this.Top_Button_Click);
            // 
            // button_General
            // 
            resources.ApplyResources(this.button_General, "button_General");
            this.button_General.Name = "button_General";
            this.button_General.Tag = "tabPage_General";
            this.button_General.UseVisualStyleBackColor = true;
            this.button_General.Click += new System.EventHandler(this.Top_Button_Click);
            // 
            // ConsoleForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel_TopButtons);
            this.Controls.Add(this.panel_BottomButtons);
            this.Controls.Add(this.tabControl_ConsolePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConsoleForm";
            this.Load += new System.EventHandler(this.ConsoleForm_Load);
            this.FormClosing += new FormClosingEventHandler(ConsoleForm_FormClosing);
            this.tabControl_ConsolePanel.ResumeLayout(false);
            this.tabPage_General.ResumeLayout(false);
            this.groupBox_Language.ResumeLayout(false);
            this.groupBox_DesktopNotification.ResumeLayout(false);
            this.groupBox_DesktopNotification.PerformLayout();
            this.groupBox_FileSync.ResumeLayout(false);
            this.groupBox_FileSync.PerformLayout();
            this.tabPage_Account.ResumeLayout(false);
            this.groupBox_ComputerName.ResumeLayout(false);
            this.groupBox_ComputerName.PerformLayout();
            this.groupBox_UserProfile.ResumeLayout(false);
            this.groupBox_UserProfile.PerformLayout();
            this.groupBox_Usage.ResumeLayout(false);
            this.groupBox_Usage.PerformLayout();
            this.tabPage_Network.ResumeLayout(false);
            this.groupBox_Proxy.ResumeLayout(false);
            this.groupBox_Proxy.PerformLayout();
            this.groupBox_TransferRate.ResumeLayout(false);
            this.groupBox_TransferRate.PerformLayout();
            this.tabPage_Advanced.ResumeLayout(false);
            this.tabPage_Advanced.PerformLayout();
            this.groupBox_Startup.ResumeLayout(false);
            this.groupBox_Startup.PerformLayout();
            this.groupBox_LocalStoragePath.ResumeLayout(false);
            this.groupBox_LocalStoragePath.PerformLayout();
            this.groupBox_DriveLetter.ResumeLayout(false);
            this.groupBox_DriveLetter.PerformLayout();
            this.panel_BottomButtons.ResumeLayout(false);
            this.panel_TopButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
