/*
 * Runs a five-page setup wizard on a TabControl whose tab headers are hidden, so pages change only
 * through SelectTab calls in code. Next on Welcome starts a connection probe on a background
 * thread; success leads to Login, and failure leads to a proxy page whose Reconnect button repeats
 * the probe. Login runs on a second thread and passes a string result code back through Invoke;
 * code "0" creates a device ID and opens the Folder page, whose checks lead to Finish, where
 * SaveSetting writes everything before StorageOwner.Current.Link is called. Proxy state is shared
 * through ElveLor.Settings.UserSettings.CurrentSettingInfo: the radio handlers write the proxy
 * type and SaveProxySetting copies the text fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ElveLor.Core;
using System.Windows.Forms;
using ElveLor.Configuration;
using System.IO;
using System.Net;
using System.Threading;
using CloudSettingWizard.Langs;

namespace CloudSettingWizard
{
    public partial class SettingWizard : Form
    {
        /// <summary>
        /// Pixels the form, tab control and bottom buttons grow by when the proxy box is shown, and
        /// shrink by after a successful reconnect. For example, the Next button moves from Y 297 to
        /// 377, and the tab control grows from 295 to 375 high. That makes the Reconnect button at
        /// Y 336 fall inside the visible area.
        /// </summary>
        const int ProxySettingsBoxOffset = 80;

        /// <summary>
        /// Filled by the login thread when the result code is "0", then written to the settings by
        /// SaveSetting.
        /// </summary>
        long m_totalStorageOnServer;
        long m_usedStorageOnServer;

        /// <summary>
        /// Set by ConnectServer and cleared by the UpdateAfterConnect handlers;
        /// SettingWizard_FormClosed aborts it if it is still alive.
        /// </summary>
        Thread m_connectServerThread;

        /// <summary>
        /// Set by LoginServer and cleared in HandleLoginResultCode; SettingWizard_FormClosed aborts
        /// it if it is still running.
        /// </summary>
        Thread m_loginThread;

        public SettingWizard()
        {
            InitializeComponent();
            // Flat buttons with a fixed item size of 0 by 1 shrink the tab strip to a single
            // pixel, so the user cannot click between pages.
            WizardTabControl.Appearance = TabAppearance.FlatButtons;
            WizardTabControl.SizeMode = TabSizeMode.Fixed;
            WizardTabControl.ItemSize = new Size(0, 1);
        }

        private void button_Previous_Click(object sender, EventArgs e)
        {
            button_Next.Text = Strings.TXT_Next;
            button_Next.Enabled = true;

            // The page index is the tab's position in Controls: 0 Welcome, 1 Login, 2 Folder, 3
            // Connection, 4 Finish.
            int index = WizardTabControl.Controls.IndexOf(WizardTabControl.SelectedTab);
            if (index == 1)
            {
                // Going back from Login lands on Welcome, where there is no earlier page to return
                // to.
                button_Previous.Enabled = false;
            }
            
            if (index > 0)
            {
                if(index == 4)
                {
                    // Finish steps back two pages to the Folder page and skips the Connection
                    // page, which is only reached when a connection fails.
                    WizardTabControl.SelectTab(index - 2);
                    return;
                }

                WizardTabControl.SelectTab(index - 1);
            }
        }

        private void button_Next_Click(object sender, EventArgs e)
        {
            int index = WizardTabControl.Controls.IndexOf(WizardTabControl.SelectedTab);

            switch (index)
            {
                case 0:
                    //Welcome
                    label_WelcomeConnecting.Visible = true;
                    label_WelcomeConnecting.Text = Strings.label_Connecting;
                    // Flag 0 selects the Welcome-page probe, which also retries with the system
                    // proxy setting.
                    ConnectServer(0);
                    break;
                case 1:
                    //Login
                    HandleNextClickOnLoginTab();
                    break;
                case 2:
                    //MapDrive & Path    
                    HandleNextClickOnFolderTab();
                    break;
                // Next does nothing on the Connection page; only a successful Reconnect moves on
                // to Login.
                case 3:
                    //Connection
                    break;
                case 4:
                    //Finish.
                    // Settings that cannot be saved keep the wizard on this page, with nothing
                    // linked.
                    if (!SaveSetting())
                    {
                        break;
                    }
                    StorageOwner.Current.Link(textBox_UserName.Text.Trim(), textBox_Password.Text, textBox_ComputerName.Text.Trim());
                    
                    // When the form is shown modally, setting DialogResult closes it and returns
                    // OK to the caller.
                    DialogResult = DialogResult.OK;
                    break;

            }
        }
    
        //MapDrive & Path
        private void button_ChangeFolderPath_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog_MappedFolderPath.ShowDialog() == DialogResult.OK)
            {
                string mapFolderPath = folderBrowserDialog_MappedFolderPath.SelectedPath;
                // The text box changes only if both checks pass, so a rejected choice keeps the
                // previous folder.
                if (!Utils.IsMappedFolderLogicDisk(mapFolderPath))
                {
                    SELRENEXMessageBox.ShowError(this, Strings.MSG_MapFolderIsNotHardDisk);
                    return;
                }
                if (Utils.IsMappedFolderSystemFolder(mapFolderPath))
                {
                    SELRENEXMessageBox.ShowError(this, Strings.MSG_MapFolderCanNotSystemFolder);
                    return;
                }
                textBox_MappedFolderPath.Text = mapFolderPath;
            }
         }

        //ConnectServer     
        void ShowConnectionOptions(bool defaultToManual)
        {
            groupBox_ConnectionOptions.Visible = true;

            // Only the success branch of UpdateAfterConnectTryAgain undoes this growth, so the
            // form stays enlarged while reconnect attempts keep failing.
            this.Height += ProxySettingsBoxOffset;
            WizardTabControl.Height = WizardTabControl.Height + ProxySettingsBoxOffset;
            button_Previous.Location = new System.Drawing.Point(button_Previous.Location.X, button_Previous.Location.Y + ProxySettingsBoxOffset);
            button_Next.Location = new System.Drawing.Point(button_Next.Location.X, button_Next.Location.Y + ProxySettingsBoxOffset);
            button_Cancel.Location = new System.Drawing.Point(button_Cancel.Location.X, button_Cancel.Location.Y + ProxySettingsBoxOffset);

            // Checking Manual raises radioButton_Manual_CheckedChanged, which enables the server
            // and port boxes and sets the proxy type to Manual.
            if (defaultToManual)
                radioButton_Manual.Checked = true;

        }

        //ConnnectOptions
        private void radioButton_Manual_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged is raised both when Manual is selected and when it is cleared, so
            // this one handler enables the proxy fields and also disables them again.
            textBox_SeverIP.Enabled = radioButton_Manual.Checked;
            textBox_SeverPort.Enabled = radioButton_Manual.Checked;

            checkBox_NeedPassword.Enabled = radioButton_Manual.Checked;

            // The credential boxes need both conditions: with the password box ticked but another
            // proxy option chosen, they stay disabled.
            textBox_SeverUserName.Enabled = checkBox_NeedPassword.Checked && radioButton_Manual.Checked;
            textBox_SeverPassword.Enabled = checkBox_NeedPassword.Checked && radioButton_Manual.Checked;

            // Only the newly checked radio button writes the proxy type; the other two handlers
            // each set their own value.
            if (radioButton_Manual.Checked)
            {
                ElveLor.Settings.UserSettings.CurrentSettingInfo.Proxy = ElveLor.Settings.SettingInfo.ProxyType.Manual;
            }
        }

        private void checkBox_NeedPassword_CheckedChanged(object sender, EventArgs e)
        {
            // The check box itself is enabled only while Manual is checked, so this toggle can
            // only happen in manual mode.
            textBox_SeverUserName.Enabled = checkBox_NeedPassword.Checked;
            textBox_SeverPassword.Enabled = checkBox_NeedPassword.Checked;
        }
        //CheckInfo
        bool CheckTextBoxInfoFormat(TextBox textBox)
        {
            // An empty box fails before any format check, so each box must hold some text to pass.
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Focus();
                // Hiding the tooltip first restarts it, so repeated failures each show it for the
                // full 2000 ms.
                toolTip_SettingWizard.Hide(textBox);
                toolTip_SettingWizard.Show(Strings.Message_StringNullError, textBox, 2000);

                return false;
            }
            // Only the server IP box (Tag "IP") and the port box (Tag "Port") carry tags; the
            // untagged proxy user name and password boxes are only checked for being empty.
            if (textBox.Tag == null)
            {
                return true;
            }
            switch (textBox.Tag.ToString())
            {
                case "IP":
                    if (!CheckInfoFormat.IsIPAdress(textBox.Text))
                    {
                        textBox.Focus();
                        toolTip_SettingWizard.Hide(textBox);
                        toolTip_SettingWizard.Show(Strings.Message_IPFormatError, textBox, 2000);

                        return false;
                    }
                    break;
                case "Port":
                    if (!CheckInfoFormat.IsIPPort(textBox.Text))
                    {
                        textBox.Focus();
                        toolTip_SettingWizard.Hide(textBox);
                        toolTip_SettingWizard.Show(Strings.Message_PortFormatError, textBox, 2000);

                        return false;
                    }
                    break;
                default:
                    break;
            }

            return true;
        }

        private void button_ReconnectNow_Click(object sender, EventArgs e)
        {
            // The fields are checked only for a manual proxy, in the order IP, port, then
            // credentials, and the first failing box stops the reconnect. The other two proxy
            // types reconnect at once.
            if (radioButton_Manual.Checked && radioButton_Manual.Enabled)
            {
                if (!CheckTextBoxInfoFormat(textBox_SeverIP))
                {
                    return;
                }
                if (!CheckTextBoxInfoFormat(textBox_SeverPort))
                {
                    return;
                }
                if(checkBox_NeedPassword.Checked)
                {
                    if(!CheckTextBoxInfoFormat(textBox_SeverUserName))
                    {
                        return;
                    }
                    if(!CheckTextBoxInfoFormat(textBox_SeverPassword))
                    {
                        return;
                    }
                }
            }
            // Flag 1 runs the plain probe, without the system-setting retry, and shows progress on
            // the Connection page.
            ConnectServer(1);
        }


        //HandleLoginTabNextButton
        void HandleNextClickOnLoginTab()
        {
            // 检查输入是否合格，比如空不空，等等
            // Check the login input if conform, such as not empty.
            if (string.IsNullOrEmpty(textBox_UserName.Text.Trim()) ||
                string.IsNullOrEmpty(textBox_Password.Text.Trim()))
            {
                // 提示错误信息，并阻止跳转，返回
                // Show a error msg, and stop here.
                SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginContextNull);
                // Both fields are trimmed for this emptiness check only; the untrimmed password is
                // what LoginServer later sends.
                return;
            }

            // The non-short-circuit | runs both checks, and the user name is accepted if either
            // one passes.
            if (!(CheckInfoFormat.IsEmail(textBox_UserName.Text) | CheckInfoFormat.IsUAT(textBox_UserName.Text)))
            {
                SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginContextFormatError);
                return;
            }

            if (string.IsNullOrEmpty(textBox_ComputerName.Text.Trim()))
            {
                textBox_ComputerName.Focus();
                // An empty computer name only moves the focus, with no message; the box accepts at
                // most 15 characters.
                return;
            }

            // Login finishes asynchronously, and the page only advances later in
            // HandleLoginResultCode.
            try
            {
                // 连接登录服务器
                LoginServer();
            }
            catch (IXBEFENException ex)
            {
                // 压根登录不成功
                // Really can not login successfully
                if (ex.ErrorCode == IXBEFENErrorCode.OperationFail)
                {
                    SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginFail);
                }
            }
            catch (WebException)
            {
                // Network Issue
                SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginNetworkError);
            }
        }

        //HandleFolderTabNextButton
        void HandleNextClickOnFolderTab()
        {
            string drive = string.Empty;
            string path = string.Empty;

            {
                path = textBox_MappedFolderPath.Text.Trim();

                // 确认这个磁盘是否为空
                // If the folder is empty.
                if (!Utils.IsMappedFolderNull(path))
                {
                    // 不为空的话，确认用户是否真的要同步本地
                    string msg = string.Format(Strings.MSG_MappedFolderNotNull, path);
                    // Answering anything other than Yes keeps the wizard on the Folder page.
                    if (SELRENEXMessageBox.ShowWithYesNo(this, msg,MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                        return; // 如果选择了No，则返回
                }
            }

            // check the drive's free disk is whether enough 
            // 确认磁盘是否有足够空间
            drive = System.IO.Directory.GetDirectoryRoot(path);

            // The root's free space is compared with the storage already used on the server. For
            // example, the path C:\Users\me\Documents gives the root C:\, and C:\ must have room
            // for UsedStorage.
            if (Utils.IsFreeSpaceEnough(drive, StorageOwner.Current.UsedStorage))
            {
                WizardTabControl.SelectTab("tabPage_Finish");
                // Next now reads Finish, and the next click runs case 4 in button_Next_Click.
                button_Next.Text = Strings.TXT_Finish;
            }
            else
            {
                SELRENEXMessageBox.Show(this, Strings.MSG_FreeDiskNotEnough);
                return;
            }
        }
        /// <summary>
        /// A flag of 1 means the call came from Reconnect on the Connection page; any other value
        /// runs the Welcome-page probe.
        /// </summary>
        private void ConnectServer(int flag)
        {
            // Save the proxy setting first.
            SaveProxySetting();
            // 首次安装的时候统计安装量
            string firstInstall = Utils.GetLocalStringSettingFromRegistry("FirstInstall");
            // The install event is reported only while the registry flag is "1". Once it is sent
            // the flag is set to "0", so it is sent on the first run only.
            if (firstInstall.Equals("1"))
            {
                // The report URL is built from the uuid stored in the registry.
                string uuid = Utils.GetLocalStringSettingFromRegistry("uuid");
                string url = "https://storage.cloudprovider.example/cloud/xml?channel=bbipc&act=eventlog&uuid=" + uuid + "&event=INSTALLATION-COMPLETE";

                try
                {
                    var webRequest = WebRequest.Create(url) as HttpWebRequest;
                    // The response body is never read. GetResponse returning without a
                    // WebException is enough to clear the flag, and the using block disposes the
                    // response.
                    using (var httpWebResponse = webRequest.GetResponse() as HttpWebResponse)
                    {
                    }

                    Utils.SaveLocalSettingToRegistry("FirstInstall", "0");
                }
                catch (WebException)
                {
                    // An unreachable server or proxy leaves the flag set; the connection attempt
                    // below finds the same fault and offers the Connection page.
                }
            }

            // Both navigation buttons stay disabled until an UpdateAfterConnect handler runs on
            // the UI thread.
            button_Previous.Enabled = false;
            button_Next.Enabled = false;

            if (flag == 1)
            {
                button_ReconnectNow.Enabled = false;
                label_ConnectionConnecting.Text = Strings.label_Connecting;
                label_ConnectionConnecting.Visible = true;
                // Disabling the options group freezes the proxy fields during the attempt;
                // UpdateAfterConnectTryAgain re-enables them whatever the result.
                groupBox_ConnectionOptions.Enabled = false;
                
                m_connectServerThread = new Thread(new ThreadStart(ConnectServerInBackground));
                m_connectServerThread.Start();
            }
            else
            {
                m_connectServerThread = new Thread(new ThreadStart(ConnectServerInBackgroundFromWelcomePage));
                m_connectServerThread.Start();
            }
        }

        private void ConnectServerInBackground()
        {
            Thread.Sleep(2000);
            // A maximum upload size of 0 is taken to mean the server could not be reached.
            long maxFileSize =  StorageOwner.Current.GetUploadItemFileSizeMax();

            if (maxFileSize == 0)
            {
                // Can not connect server!
                this.Invoke(new UpdateAfterConnectDelegate(UpdateAfterConnectTryAgain), false);
                return;
            }

            this.Invoke(new UpdateAfterConnectDelegate(UpdateAfterConnectTryAgain), true);
        }

        private void ConnectServerInBackgroundFromWelcomePage()
        {
            Thread.Sleep(2000);
            Tracing.Trace.Information("Welcome page, connect server");
            long maxFileSize = StorageOwner.Current.GetUploadItemFileSizeMax();

            if (maxFileSize == 0)
            {
                Tracing.Trace.Information("Retry with system settings");
                // The retry changes only CurrentSettingInfo.Proxy. The No Proxy radio button stays
                // checked on the hidden Connection page, and SaveProxySetting never writes the
                // proxy type, so a success here keeps SystemSetting in the saved settings.
                ElveLor.Settings.UserSettings.CurrentSettingInfo.Proxy = ElveLor.Settings.SettingInfo.ProxyType.SystemSetting;
                maxFileSize = StorageOwner.Current.GetUploadItemFileSizeMax();
                if (maxFileSize == 0)
                {
                    this.Invoke(new UpdateAfterConnectDelegate(UpdateAfterConnectWelcome), false);
                    return;
                }
                else
                {
                    this.Invoke(new UpdateAfterConnectDelegate(UpdateAfterConnectWelcome), true);
                    return;
                }
            }
            Tracing.Trace.Information("Welcome page, succeed");
            this.Invoke(new UpdateAfterConnectDelegate(UpdateAfterConnectWelcome), true);
        }

        /// <summary>
        /// Used with Invoke by both background probes to hand their result to the UI thread.
        /// </summary>
        private delegate void UpdateAfterConnectDelegate(bool connectResult);
        private void UpdateAfterConnectWelcome(bool connectResult)
        {
            label_WelcomeConnecting.Visible = false;

            m_connectServerThread = null;

            if (!connectResult)
            {
                // After a failure only Reconnect and Cancel stay usable; Next does nothing on the
                // Connection page anyway.
                button_Next.Enabled = button_Previous.Enabled = false;
                WizardTabControl.SelectTab("tabPage_Connection");
                ShowConnectionOptions(true);
            }
            else
            {
                button_Next.Enabled = button_Previous.Enabled = true;
                // Previous is enabled here, and from Login it leads back to Welcome.
                WizardTabControl.SelectTab("tabPage_Login");
            }

        }

        private void UpdateAfterConnectTryAgain(bool connectResult)
        {
            button_ReconnectNow.Enabled = true;
            label_ConnectionConnecting.Visible = false;
            groupBox_ConnectionOptions.Enabled = true;

            m_connectServerThread = null;

            if (connectResult)
            {
                button_Previous.Enabled = button_Next.Enabled = true;

                // Reverses the 80-pixel growth done by ShowConnectionOptions, which only the
                // Welcome failure path calls.
                this.Height -= ProxySettingsBoxOffset;
                WizardTabControl.Height = WizardTabControl.Height - ProxySettingsBoxOffset;
                button_Previous.Location = new System.Drawing.Point(button_Previous.Location.X, button_Previous.Location.Y - ProxySettingsBoxOffset);
                button_Next.Location = new System.Drawing.Point(button_Next.Location.X, button_Next.Location.Y - ProxySettingsBoxOffset);
                button_Cancel.Location = new System.Drawing.Point(button_Cancel.Location.X, button_Cancel.Location.Y - ProxySettingsBoxOffset);

                WizardTabControl.SelectTab("tabPage_Login");
            }
            else
            {
                //处理连接不上服务器的情况
                SELRENEXMessageBox.ShowError(this, Strings.MSG_ConnectionError);
            }
        }

        private void LoginServer()
        {
                // The text is read here on the UI thread and handed over in LoginParams, because
                // the background thread must not touch the controls.
                string userName = textBox_UserName.Text;
                string pwd = textBox_Password.Text;
                button_Previous.Enabled = button_Next.Enabled = false;
                label_LoginConnecting.Visible = true;
                label_LoginConnecting.Text = Strings.label_Connecting;
                textBox_UserName.Enabled = false;
                textBox_Password.Enabled = false;
                textBox_ComputerName.Enabled = false;

                LoginParams lp = new LoginParams();
                lp.UserName = userName;
                lp.Password = pwd;

                m_loginThread = new Thread(new ParameterizedThreadStart(LoginServerInBackground));
                m_loginThread.Start(lp);
        }
        /// <summary>
        /// Carries the credentials into ParameterizedThreadStart, which accepts a single object
        /// argument.
        /// </summary>
        private class LoginParams
        {
            public string UserName;
            public string Password;
        }

        private void LoginServerInBackground(object paramObject)
        {
            LoginParams param = (LoginParams)paramObject;
            string userName = param.UserName;
            string pwd = param.Password;

            Thread.Sleep(2000);

            try
            {
                // 登录返回的结果码
                // The result code.
                string resultCode = StorageOwner.Current.Login(userName, pwd);
                // A null or empty code skips the storage copy but is still passed to
                // HandleLoginResultCode.
                if (!string.IsNullOrEmpty(resultCode) && resultCode.CompareTo("0") == 0)
                {
                    m_usedStorageOnServer = StorageOwner.Current.UsedStorage;
                    m_totalStorageOnServer = StorageOwner.Current.TotalStorage;
                }
                // The result code is passed back in every non-exception case;
                // HandleLoginResultCode decides what it means.
                this.Invoke(new HandleLoginResultCodeDelegate(HandleLoginResultCode), resultCode);
            }
            catch (IXBEFENException ex)
            {
                // 压根登录不成功
                // Really can not login successfully
                if (ex.ErrorCode == IXBEFENErrorCode.OperationFail)
                {
                    SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginFail);
                }
                // The finally block still runs after this return, so the login fields come back in
                // this case too.
                return;
            }
            catch (WebException)
            {
                // Network Issue
                SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginNetworkError);
            }
            finally
            {
                // This runs on every path, so the login text boxes and the Previous and Next
                // buttons are always re-enabled.
                HideLoginConnectingLabel();
            }
        }

        private void HideLoginConnectingLabel()
        {
            // Called from the login thread's finally block, this method re-posts itself to the UI
            // thread when needed, so the control updates below always run on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new NoArgDelegate(HideLoginConnectingLabel));
                return;
            }
            label_LoginConnecting.Visible = false;
            textBox_UserName.Enabled = true;
            textBox_Password.Enabled = true;
            textBox_ComputerName.Enabled = true;
            // This also re-enables Previous and Next after a successful login has already moved to
            // the Folder page.
            button_Previous.Enabled = button_Next.Enabled = true;
        }

        private void HandleLoginResultCode(string resultCode)
        {
            button_Previous.Enabled = button_Next.Enabled = true;
            label_LoginConnecting.Visible = false;

            m_loginThread = null;
            // The login result code "0" is handled as success; "50001" shows the authentication
            // message; any other code is shown after MSG_LoginFail, so "42" would show that text
            // followed by " 42".
            if (resultCode.CompareTo("0") == 0)
            {
                // Fill the ComputerName
                string computerName = textBox_ComputerName.Text.Trim();
                // Create PC ID, actually.
                string ret = "-1";
                string deviceID = StorageOwner.Current.CreateDeviceID(computerName, out ret);

                switch (ret)
                {
                    case "0":
                        // 不需要再建立了，本地应该记录起来
                        // No need to create it later, only need to save.

                        // 取得到了DeviceID
                        // Get the DeviceID.
                        ElveLor.Settings.UserSettings.CurrentSettingInfo.DeviceID = deviceID;

                        WizardTabControl.SelectTab("tabPage_MappedFolderPath");
                        break;
                    // The message shown for this device result code is MSG_ComputerNameExist, and
                    // Button2 (No) is the default answer.
                    case "50006":
                        //强制注册成功
                        if (SELRENEXMessageBox.ShowWithYesNo(this, Strings.MSG_ComputerNameExist, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                        {
                            StorageOwner.Current.DeleteDeviceID(computerName);
                            // The recreated ID is stored without checking the new value of ret.
                            ElveLor.Settings.UserSettings.CurrentSettingInfo.DeviceID = StorageOwner.Current.CreateDeviceID(computerName, out ret);
                            WizardTabControl.SelectTab("tabPage_MappedFolderPath");
                            break;
                        }
                        else
                            this.Focus();

                        break;
                    default:
                        this.Focus();
                        // Any other device result code shows a plain "Error" tooltip on the
                        // computer-name box and keeps the wizard on the Login page.
                        toolTip_SettingWizard.Show("Error", textBox_ComputerName, 2000);
                        break;
                }
            }
            else if (resultCode.CompareTo("50001") == 0)
            {
                // 认证不通过
                SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginFailAuthen);
            }
            else
            {
                // 失败
                // GeneralException
                string msg = string.Format("{0} {1}", Strings.MSG_LoginFail, resultCode);
                SELRENEXMessageBox.ShowError(this, msg);
            }

        }
        private delegate void HandleLoginResultCodeDelegate(string resultCode);
        private delegate void NoArgDelegate();

        //GetDriver
        private void GetDrives()
        {
            try
            {
                // The combo box lists only the letters this property returns, and the first one is
                // preselected.
                List<string> driveList = ResourceCulture.FreeDriveLetters;              

                foreach (string logicalDrive in driveList)
                {
                    comboBox_VirtualDiskVolumeLabel.Items.Add(logicalDrive);
                }
                if (comboBox_VirtualDiskVolumeLabel.Items.Count > 0)
                {
                    comboBox_VirtualDiskVolumeLabel.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        private bool SaveSetting()
        {
            try
            {
                // The settings path is set first, in a directory named after the trimmed user
                // name, so the Save call at the end writes to that user's file.
                ElveLor.Settings.UserSettings.SettingXmlPath = Path.Combine(ElveLor.Core.StorageOwner.GetApplicationSettingsDirectoryByName(textBox_UserName.Text.Trim()), ElveLor.Settings.UserSettings.SETTINGPATH);

                ElveLor.Settings.UserSettings.CurrentSettingInfo.ComputerName = textBox_ComputerName.Text.Trim();

                //保存语言设置
                ElveLor.Settings.UserSettings.CurrentSettingInfo.Language = ResourceCulture.Language;
                ElveLor.Settings.UserSettings.CurrentSettingInfo.SelectLanguageIndex = 0;

                //保存磁盘映射
                ElveLor.Settings.UserSettings.CurrentSettingInfo.LocalDrivePath =
                ElveLor.Settings.UserSettings.CurrentSettingInfo.LocalDrivePathNew = textBox_MappedFolderPath.Text.Trim();

                ElveLor.Settings.UserSettings.CurrentSettingInfo.DriveLetter =
                ElveLor.Settings.UserSettings.CurrentSettingInfo.DriveLetterNew = comboBox_VirtualDiskVolumeLabel.SelectedItem.ToString();

                //保存代理
                SaveProxySetting();

                //保存权限
                ElveLor.Settings.UserSettings.CurrentSettingInfo.IsFileSynchronization = true;
                ElveLor.Settings.UserSettings.CurrentSettingInfo.IsCompleteSynchronization = true;
                ElveLor.Settings.UserSettings.CurrentSettingInfo.IsModifiedSynchronization = true;
                ElveLor.Settings.UserSettings.CurrentSettingInfo.IsTranferLimited = false;
                // The defaults are fixed: every sync flag on, no transfer limit, 50 for both speed
                // values, and start-up enabled.
                ElveLor.Settings.UserSettings.CurrentSettingInfo.MaxDownloadSpeed = 50;
                ElveLor.Settings.UserSettings.CurrentSettingInfo.MaxUploadSpeed = 50;
                ElveLor.Settings.UserSettings.CurrentSettingInfo.IsStartup = true;

                //保存容量信息
                ElveLor.Settings.UserSettings.CurrentSettingInfo.TotalStorageOnServer = m_totalStorageOnServer;
                // These values are 0 unless a login returned result code "0".
                ElveLor.Settings.UserSettings.CurrentSettingInfo.UsedStorageOnServer = m_usedStorageOnServer;

                ElveLor.Settings.UserSettings.Save(ElveLor.Settings.UserSettings.CurrentSettingInfo);
                return true;
            }
            catch (Exception ex)
            {
                // The full exception text is shown, and the wizard stays open.
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        private void SaveProxySetting()
        {
            Tracing.Trace.Information("Save Proxy, {0}", ElveLor.Settings.UserSettings.CurrentSettingInfo.Proxy);
            ElveLor.Settings.UserSettings.CurrentSettingInfo.Server = textBox_SeverIP.Text.Trim();
            // An empty port becomes 0. The KeyPress handler and MaxLength 5 keep typed input to at
            // most five digits, so 99999 is the largest typed value and fits in Int32.
            ElveLor.Settings.UserSettings.CurrentSettingInfo.Port = string.IsNullOrEmpty(textBox_SeverPort.Text.Trim()) ? 0 : Convert.ToInt32(textBox_SeverPort.Text.Trim());
            ElveLor.Settings.UserSettings.CurrentSettingInfo.IsProxyRequirePassword = checkBox_NeedPassword.Checked;
            // The credential fields are copied even when disabled, so whatever text they hold is
            // saved whatever the proxy type.
            ElveLor.Settings.UserSettings.CurrentSettingInfo.ProxyUserName = textBox_SeverUserName.Text.Trim();
            ElveLor.Settings.UserSettings.CurrentSettingInfo.ProxyPassword = textBox_SeverPassword.Text.Trim();
        }

        private void SettingWizard_Load(object sender, EventArgs e)
        {
            // The default local folder is the user's Personal folder, and the path box shows it
            // until the Open button picks another.
            folderBrowserDialog_MappedFolderPath.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            textBox_MappedFolderPath.Text = folderBrowserDialog_MappedFolderPath.SelectedPath;

            textBox_ComputerName.Text = Environment.MachineName;
            //initialize the driver list
            GetDrives();

            //initialize the language
            string language = System.Globalization.CultureInfo.InstalledUICulture.Name;
            // Only en-US and zh-HK get their own strings; any other installed UI culture falls
            // back to en-US.
            switch (language)
            {
                case "en-US":
                    SetControlLanguage(language);
                    break;
                case "zh-HK":
                    SetControlLanguage(language);
                    break;
                default:
                    SetControlLanguage("en-US");
                    break;
            }
        }

        private void textBox_SeverPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Key character 8 is Backspace, which stays allowed so digits can be deleted.
            if (!char.IsNumber(e.KeyChar) && e.KeyChar != 8)
            {
                e.Handled = true;
            }
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            // The Cancel button also has DialogResult Cancel and is the form's CancelButton, so
            // Esc closes the wizard as well.
            Close();
        }

        private void SetControlLanguage(string cultureName)
        {
            // Setting Strings.Culture before reading any Strings property makes every text below
            // come from that culture; this replaces the English texts set at design time.
            Langs.Strings.Culture = new System.Globalization.CultureInfo(cultureName);

            this.Text = Langs.Strings.TXT_Title;

            button_Previous.Text = Strings.TXT_Previous;
            button_Next.Text = Strings.TXT_Next;
            button_Cancel.Text = Strings.TXT_Cancel;

            this.label_WelcomeTitle.Text = Strings.label_WelcomeTitle;
            this.label_WelcomeDescribe.Text = Strings.label_WelcomeDescribe;

            this.label_LoginAccount.Text = Strings.label_LoginAccount;
            this.label_UserName.Text = Strings.label_UserName;
            this.label_Password.Text = Strings.label_Password;
            this.label_ComputerName.Text = Strings.label_ComputerName;
            this.label_ComputerNameDesc.Text = Strings.label_ComputerNameDesc;

            this.label1.Text = Strings.label1;
            this.groupBox_MappedFolderPath.Text = Strings.groupBox_MappedFolderPath;
            this.label_MapFolder.Text = Strings.label_MapFolder;
            this.label_MapDrive.Text = Strings.label_MapDrive;
            this.button_ChangeFolderPath.Text = Strings.button_ChangeFolderPath;
            this.groupBox_VirtualDisk.Text = Strings.groupBox_VirtualDisk;

            this.label_ConnectionTitle.Text = Strings.label_ConnectionTitle;
            this.label_Describe.Text = Strings.label_Describe;
            this.button_ReconnectNow.Text = Strings.button_ReconnectNow;

            this.groupBox_ConnectionOptions.Text = Strings.groupBox_ConnectionOptions;

            this.label_ProxySetting.Text = Strings.label_ProxySetting;
            this.radioButton_NoProxy.Text = Strings.radioButton_NoProxy;
            this.radioButton_Manual.Text = Strings.radioButton_Manual;
            this.radioButton_AutoDetect.Text = Strings.radioButton_AutoDetect;
            this.label_ProxySetting.Text = Strings.label_ProxySetting;
            this.label_ProxySetting.Text = Strings.label_ProxySetting;
            this.label_Sever.Text = Strings.label_Server;
            this.label_Port.Text = Strings.label_Port;
            this.checkBox_NeedPassword.Text = Strings.checkBox_NeedPassword;
            this.label_ServerUserName.Text = Strings.label_ServerUserName;
            this.label_ServerPassword.Text = Strings.label_ServerPassword;


            this.label_SettingFinishTitle.Text = Strings.label_SettingFinishTitle;
        }

        private List<Control> controlList = new List<Control>();

        /// <summary>
        /// Adds each control depth-first, parent before children. The list is never cleared, so a
        /// second call appends every control again.
        /// </summary>
        private void FindControl(Control.ControlCollection cc)
        {
            foreach (Control control in cc)
            {
                controlList.Add(control);

                if (control.Controls.Count > 0)
                {
                    FindControl(control.Controls);
                }
            }
        }
        private void label_SeverPassword_Click(object sender, EventArgs e)
        {

        }

        private void SettingWizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops a probe or login thread that is still running, so it cannot later Invoke into
            // the closed form.
            if (m_connectServerThread != null && m_connectServerThread.IsAlive)
            {
                m_connectServerThread.Abort();
                m_connectServerThread = null;
            }
            if (m_loginThread != null && m_loginThread.IsAlive)
            {
                m_loginThread.Abort();
                m_loginThread = null;
            }
        }

        private void radioButton_AutoDetect_CheckedChanged(object sender, EventArgs e)
        {
            // This handler also runs when the option is cleared, so the Checked test keeps it from
            // overwriting the type chosen by the newly selected option.
            if (radioButton_AutoDetect.Checked)
                ElveLor.Settings.UserSettings.CurrentSettingInfo.Proxy = ElveLor.Settings.SettingInfo.ProxyType.SystemSetting;
        }

        private void radioButton_NoProxy_CheckedChanged(object sender, EventArgs e)
        {
            // With the Checked guard, only selecting No Proxy writes the proxy type; clearing it
            // leaves the type to the newly selected option.
            if (radioButton_NoProxy.Checked)
                ElveLor.Settings.UserSettings.CurrentSettingInfo.Proxy = ElveLor.Settings.SettingInfo.ProxyType.NoProxy;
        }
    }
}
