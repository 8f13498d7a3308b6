/*
 * Runs a modal settings dialog with four tabs that reads and writes the shared
 * UserSettings.CurrentSettingInfo object and shows account storage data from StorageOwner.Current.
 * On load, every control is filled from the current settings. The isFormLoaded flag is set only at
 * the end of loading, so UI_ContentChanged ignores the change events fired while filling and
 * enables Apply only for real edits. OK and Apply both go through SaveSetting, which validates the
 * boxes, copies control values back, persists them, reapplies the UI language and raises
 * SettingChanged when the proxy or file sync settings differ. A StorageChanged subscription made
 * on load is removed again in FormClosing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using ElveLor.Settings;
using ElveLor.Core;
using ElveLor.Configuration;
using CloudConsoleForm.Langs;
using CloudConsoleForm.Properties;
using String = CloudConsoleForm.Langs.String;

namespace CloudConsoleForm
{
    public partial class ConsoleForm : Form
    {
        #region Fields
        /// <summary>
        /// Raised from SaveSetting only when the proxy fields or the file sync choice differ from
        /// the stored values. Handlers are called synchronously before SaveSetting returns.
        /// </summary>
        public event ConsoleSettingChangedEventHandler SettingChanged;
        #endregion

        #region Constructors
        public ConsoleForm()
        {
            // Builds the controls and wires their handlers. Setting values from UserSettings waits
            // for the Load event.
            InitializeComponent();
        }
        #endregion

        #region Events Handlers
        private void Top_Button_Click(object sender, EventArgs e)
        {
            // Each of the four top buttons has its Tag set in the designer to the Name of one tab
            // page, such as "tabPage_Network".
            Button topBtn = sender as Button;
            // SelectTab(string) looks the page up by its Name, so the Tag text must match a tab
            // page name exactly.
            tabControl_ConsolePanel.SelectTab(topBtn.Tag.ToString());
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            // Nothing is written here, but settings already stored by Apply stay saved. Closing
            // raises FormClosing, which removes the storage subscription.
            this.Close();
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // SaveSetting returns false only when validation fails, and in that case nothing has
            // been written yet.
            if (SaveSetting())
            {
                this.Close();
            }
            else
            {
                // Every box that validation checks is on the Network tab, so this shows the box
                // that holds the error and its tooltip.
                tabControl_ConsolePanel.SelectTab(tabPage_Network);
            }
        }

        private void button_Apply_Click(object sender, EventArgs e)
        {
            if (SaveSetting())
            {
                // Apply stays disabled until UI_ContentChanged enables it again on the next edit.
                button_Apply.Enabled = false;
            }
            else
            {
                tabControl_ConsolePanel.SelectTab(tabPage_Network);
            }
        }

        private void ConsoleForm_Load(object sender, EventArgs e)
        {
            #region UI Language
            // Runs before the values are filled in, because it resets label_ThisComputerIsLinkedTo
            // to its raw format string. SetUILanguage also calls SetTitle.
            SetUILanguage();
            #endregion region

            #region General - Language
            // The combo box has three items, so the stored index is expected to be 0 to 2. This
            // assignment fires UI_ContentChanged, but isFormLoaded is still false, so Apply is not
            // enabled. The same holds for every assignment below.
            comboBox_Language.SelectedIndex = UserSettings.CurrentSettingInfo.SelectLanguageIndex;
            #endregion

            #region General - FileSync
            radioButton_FileSync.Checked = UserSettings.CurrentSettingInfo.IsFileSynchronization;
            // radioButton_NoFileSync has no CheckedChanged handler. Setting both buttons
            // explicitly keeps the pair consistent whichever value is stored.
            radioButton_NoFileSync.Checked = !radioButton_FileSync.Checked;
            #endregion

            #region General - Noti
            // The transfer notification box is stored as IsCompleteSynchronization and the file
            // modified box as IsModifiedSynchronization. SaveSetting writes them back the same
            // way.
            checkBox_TransferNoti.Checked = UserSettings.CurrentSettingInfo.IsCompleteSynchronization;
            checkBox_FileModifiedNoti.Checked = UserSettings.CurrentSettingInfo.IsModifiedSynchronization;
            #endregion

            #region Account - LocalStorage
            // DisplayStorage calls Invoke, which needs the window handle. The handle exists by the
            // time Load runs.
            DisplayStorage();
            #endregion

            #region Account - UserID
            // Fills the placeholder of the format string that SetUILanguage just assigned with the
            // linked account name.
            label_ThisComputerIsLinkedTo.Text = string.Format(String.label_ThisComputerIsLinkedTo, 
                                                            StorageOwner.Current.AccountName);
            #endregion

            #region Account - ComputerName
            textBox_ComputerName.Text = UserSettings.CurrentSettingInfo.ComputerName;
            #endregion
            
            #region Network - Transfer rate
            // Only the limit button is set. When the stored flag is false, the designer default
            // radioButton_DoNotLitmit stays checked. NetworkUI_CheckedChanged runs only if this
            // actually changes the button's state.
            radioButton_LitmitSpeed.Checked = UserSettings.CurrentSettingInfo.IsTranferLimited;
            textBox_DownloadSpeed.Text = UserSettings.CurrentSettingInfo.MaxDownloadSpeed.ToString();
            textBox_UploadSpeed.Text = UserSettings.CurrentSettingInfo.MaxUploadSpeed.ToString();
            #endregion

            #region Network - Proxy
            // A stored value outside the three listed cases leaves the designer default,
            // radioButton_NoProxy, checked.
            switch (UserSettings.CurrentSettingInfo.Proxy)
            {
                case SettingInfo.ProxyType.NoProxy:
                    radioButton_NoProxy.Checked = true;
                    break;
                case SettingInfo.ProxyType.SystemSetting:
                    radioButton_SystemSetting.Checked = true;
                    break;
                case SettingInfo.ProxyType.Manual:
                    radioButton_Manual.Checked = true;
                    break;
            }
            textBox_ProxyServer.Text = UserSettings.CurrentSettingInfo.Server;
            // The port is stored as an int and shown as text. SaveSetting parses it back.
            textBox_ProxyPort.Text = UserSettings.CurrentSettingInfo.Port.ToString();
            checkBox_ProxyUserInfo.Checked = UserSettings.CurrentSettingInfo.IsProxyRequirePassword;
            textBox_ProxyUserName.Text = UserSettings.CurrentSettingInfo.ProxyUserName;
            textBox_ProxyPassword.Text = UserSettings.CurrentSettingInfo.ProxyPassword;
            #endregion

            #region Advanced - DriveLetter
            // Fills the drive combo box and selects the stored new drive letter.
            GetDrives();
            #endregion

            #region Advanced - LocalStoragePath
            // Shows the pending path LocalDrivePathNew. The browse dialog starts from
            // LocalDrivePath instead.
            textBox_LocalStoragePath.Text = UserSettings.CurrentSettingInfo.LocalDrivePathNew;
            #endregion

            #region Advanced - Startup
            checkBox_Startup.Checked = UserSettings.CurrentSettingInfo.IsStartup;
            #endregion

            // The designer already selects index 0, so this may not raise SelectedIndexChanged.
            // The title was already set through SetUILanguage.
            tabControl_ConsolePanel.SelectedIndex = 0;

            // Keeps the usage display current while the dialog is open. FormClosing removes this
            // subscription.
            StorageOwner.Current.StorageChanged += new UserStorageChangedHandler(Current_StorageChanged);

            // Set last, so that only user edits made after loading enable Apply.
            isFormLoaded = true;

        }

        void Current_StorageChanged(long usedStorage, long totalStorage)
        {
            // The two arguments are ignored. DisplayStorage reads both values again from
            // StorageOwner and uses Invoke to update the controls on the form's thread.
            DisplayStorage();
        }

        private void GetDrives()
        {
            // Clearing first means a second call does not duplicate items.
            comboBox_DriveLetter.Items.Clear();
            // The list may lack the letters already in use by this client, so the current and
            // pending letters are added below to keep them selectable.
            List<string> driveList = ResourceCulture.FreeDriveLetters;
            string currentlyDriveLetter = UserSettings.CurrentSettingInfo.DriveLetter;
            string currentlyDriveLetterNew = UserSettings.CurrentSettingInfo.DriveLetterNew;

            if (!driveList.Contains(currentlyDriveLetter))
            {
                // Contains makes the second check skip an equal letter, so when DriveLetter equals
                // DriveLetterNew only one entry is added.
                driveList.Add(currentlyDriveLetter);
            }
            if (!driveList.Contains(currentlyDriveLetterNew))
            {
                driveList.Add(currentlyDriveLetterNew);
            }
            // For example, free letters {G, H} with current E and new G become {E, G, H} after
            // sorting, and index 1 (G) is then selected.
            driveList.Sort();

            foreach (string driveLetter in driveList)
            {
                comboBox_DriveLetter.Items.Add(driveLetter); 
            }
            if (comboBox_DriveLetter.Items.Count > 0)
            {
                // DriveLetterNew is always in the list because of the checks above, so IndexOf
                // finds it.
                comboBox_DriveLetter.SelectedIndex = driveList.IndexOf(UserSettings.CurrentSettingInfo.DriveLetterNew);
            }

        }

        /// <summary>
        /// Shared by the limit speed radio button, the manual proxy radio button and the
        /// credentials check box, so every dependent box is recomputed together.
        /// </summary>
        private void NetworkUI_CheckedChanged(object sender, EventArgs e)
        {
            // Speed boxes are editable only while limiting is chosen.
            textBox_DownloadSpeed.Enabled = textBox_UploadSpeed.Enabled = radioButton_LitmitSpeed.Checked;
            textBox_ProxyServer.Enabled = textBox_ProxyPort.Enabled 
                = checkBox_ProxyUserInfo.Enabled 
                = radioButton_Manual.Checked;
            // Credentials require both a manual proxy and the check box. For example, Manual
            // checked with the box cleared enables the server and port boxes but keeps the user
            // name and password boxes disabled.
            textBox_ProxyUserName.Enabled = textBox_ProxyPassword.Enabled 
                = radioButton_Manual.Checked && checkBox_ProxyUserInfo.Checked;
            label_ProxyUserName.Enabled = label_ProxyPassword.Enabled 
                = radioButton_Manual.Checked && checkBox_ProxyUserInfo.Checked;
            // Testing needs a server and port, so the test button follows the manual proxy choice.
            button_TestProxy.Enabled = radioButton_Manual.Checked;
        }

        #endregion ------------------------------------------------------

        #region SettingsSave
        /// <summary>
        /// Validates first and writes nothing on failure. It then copies the controls into
        /// CurrentSettingInfo, comparing the file sync and proxy values with the stored ones before
        /// overwriting them, persists everything, refreshes the language and labels, and finally
        /// raises SettingChanged. Returns true once saved.
        /// </summary>
        private bool SaveSetting()
        {
            // check empty
            if (!CheckFormInfosFormat(true))
            {
                // Returning here leaves CurrentSettingInfo untouched.
                return false;
            }

            #region General
            // UI Language
            if (UserSettings.CurrentSettingInfo.SelectLanguageIndex != comboBox_Language.SelectedIndex)
            {
                // Language is rewritten only when the index changes. Index 0 maps to the system
                // language, 1 to English and 2 to Chinese, and any other index falls back to
                // English.
                UserSettings.CurrentSettingInfo.SelectLanguageIndex = comboBox_Language.SelectedIndex;
                switch (comboBox_Language.SelectedIndex)
                {
                    case 0:
                        UserSettings.CurrentSettingInfo.Language = ResourceCulture.GetSystemLanguage();
                        break;
                    case 1:
                        UserSettings.CurrentSettingInfo.Language = LanguageType.English;
                        break;
                    case 2:
                        UserSettings.CurrentSettingInfo.Language = LanguageType.Chinese;
                        break;
                    default:
                        UserSettings.CurrentSettingInfo.Language = LanguageType.English;
                        break;
                }
            }

            // FileSync Setting
            bool previousFileSync = UserSettings.CurrentSettingInfo.IsFileSynchronization;
            // previousFileSync was read before this overwrite, so the comparison below still sees
            // the old value.
            UserSettings.CurrentSettingInfo.IsFileSynchronization = radioButton_FileSync.Checked;

            // Desktop Notification
            UserSettings.CurrentSettingInfo.IsCompleteSynchronization = checkBox_TransferNoti.Checked;
            UserSettings.CurrentSettingInfo.IsModifiedSynchronization = checkBox_FileModifiedNoti.Checked;

            // For example, stored true and the No File Sync button chosen gives previous true
            // against checked false, so isFileSyncChanged is true.
            bool isFileSyncChanged = previousFileSync != radioButton_FileSync.Checked;
            // From here previousFileSync holds the new setting, and that value is sent as
            // IsSyncEnabled in the event args.
            previousFileSync = UserSettings.CurrentSettingInfo.IsFileSynchronization;
            #endregion

            #region Network

            // Transfer rate
            UserSettings.CurrentSettingInfo.IsTranferLimited = radioButton_LitmitSpeed.Checked;
            // When limiting is off, the stored maximum speeds are kept unchanged.
            if (UserSettings.CurrentSettingInfo.IsTranferLimited == true)
            {
                // Validation has already rejected empty boxes and capped values at 10240, and the
                // KeyPress filter accepts only digits.
                UserSettings.CurrentSettingInfo.MaxDownloadSpeed = Convert.ToInt32(textBox_DownloadSpeed.Text);
                UserSettings.CurrentSettingInfo.MaxUploadSpeed = Convert.ToInt32(textBox_UploadSpeed.Text);
            }
            #endregion

            #region Advanced
            // The three radio button Tags, "NoProxy", "SystemSetting" and "Manual", must match
            // ProxyType member names, because they are compared with Proxy.ToString() and passed
            // to Enum.Parse.
            string newProxyType = string.Empty;

            // Proxy Setting
            if (radioButton_NoProxy.Checked == true)
            {
                newProxyType = radioButton_NoProxy.Tag.ToString();
            }
            else if (radioButton_SystemSetting.Checked == true)
            {
                newProxyType = radioButton_SystemSetting.Tag.ToString();
            }
            else
            {
                newProxyType = radioButton_Manual.Tag.ToString();
            }

            // The port box is checked only for a manual proxy; with another type an empty port
            // keeps the stored one.
            int newPort;
            // For example, " 8080 " parses to 8080 after trimming, while an empty box keeps the
            // stored port.
            if (!int.TryParse(textBox_ProxyPort.Text.Trim(), out newPort))
            {
                newPort = UserSettings.CurrentSettingInfo.Port;
            }

            // Each proxy field is compared before it is stored, and any single difference sets the
            // flag.
            bool isProxyChanged = false;
            if (UserSettings.CurrentSettingInfo.Proxy.ToString() != newProxyType)
            {
                isProxyChanged = true;
            }
            if (UserSettings.CurrentSettingInfo.Server != textBox_ProxyServer.Text.Trim())
            {
                isProxyChanged = true;
            }
            if (UserSettings.CurrentSettingInfo.Port != newPort)
            {
                isProxyChanged = true;
            }
            if (UserSettings.CurrentSettingInfo.IsProxyRequirePassword != checkBox_ProxyUserInfo.Checked)
            {
                isProxyChanged = true;
            }
            if (UserSettings.CurrentSettingInfo.ProxyUserName != textBox_ProxyUserName.Text.Trim())
            {
                isProxyChanged = true;
            }
            if (UserSettings.CurrentSettingInfo.ProxyPassword != textBox_ProxyPassword.Text.Trim())
            {
                isProxyChanged = true;
            }

            // Enum.Parse converts the Tag string back to the enum value, which relies on the Tag
            // and name match noted above.
            UserSettings.CurrentSettingInfo.Proxy
                = (SettingInfo.ProxyType)Enum.Parse(typeof(SettingInfo.ProxyType), newProxyType);
            UserSettings.CurrentSettingInfo.Server = textBox_ProxyServer.Text.Trim();
            UserSettings.CurrentSettingInfo.Port = newPort;
            UserSettings.CurrentSettingInfo.IsProxyRequirePassword = checkBox_ProxyUserInfo.Checked;
            UserSettings.CurrentSettingInfo.ProxyUserName = textBox_ProxyUserName.Text.Trim();
            UserSettings.CurrentSettingInfo.ProxyPassword = textBox_ProxyPassword.Text.Trim();

            // DriveLetter
            UserSettings.CurrentSettingInfo.DriveLetterNew = comboBox_DriveLetter.SelectedItem.ToString();

            // LocalStoragePath
            UserSettings.CurrentSettingInfo.LocalDrivePathNew = textBox_LocalStoragePath.Text;

            // Startup
            UserSettings.CurrentSettingInfo.IsStartup = checkBox_Startup.Checked;
            #endregion

            // Persists the whole shared settings object, including changes made elsewhere such as
            // the computer name.
            UserSettings.Save(UserSettings.CurrentSettingInfo);

            // Sets the resource culture before relabelling. SetUILanguage resets the storage and
            // account labels to raw format strings, so the two Display calls refill them.
            ResourceCulture.Language = UserSettings.CurrentSettingInfo.Language;
            SetUILanguage();
            DisplayStorage();
            DisplayUserName();

            // Raise settings changed event
            if (isProxyChanged || isFileSyncChanged)
            {
                // Raise SettingChanged event.
                if (SettingChanged != null)
                {
                    // The args report which of the two changes happened, and IsSyncEnabled carries
                    // the new file sync state.
                    ConsoleSettingsChangedArgs args = new ConsoleSettingsChangedArgs();
                    args.IsProxyChanged = isProxyChanged;
                    args.IsSyncChanged = isFileSyncChanged;
                    args.IsSyncEnabled = previousFileSync;

                    // Invoked synchronously, so a slow handler delays SaveSetting's return and the
                    // closing of the dialog on OK.
                    SettingChanged(args);
                }
            }

            // Reached whether or not SettingChanged was raised, since the save itself already
            // succeeded.
            return true;
        }
        #endregion

        #region UI event
        /// <summary>
        /// Attached to most editable controls. It only ever enables Apply, and only after loading
        /// has finished.
        /// </summary>
        private void UI_ContentChanged(object sender, EventArgs e)
        {
            if (isFormLoaded)
            {
                button_Apply.Enabled = true;
            }
        }
        /// <summary>
        /// Validates a box as soon as the user leaves it, showing the same tooltip as a save would.
        /// The result is ignored, but on failure the box takes focus again.
        /// </summary>
        private void textBox_Leave(object sender, EventArgs e)
        {
            TextBox textBox = sender as TextBox;
            CheckTextBoxInfoFormat(textBox);
        }

        /// <summary>
        /// check form infos and limited values. 
        /// </summary>
        /// <param name="isCheckSpeedTextbox">沒有的時候不需要check</param>
        /// <returns></returns>
        private bool CheckFormInfosFormat(bool isCheckSpeedTextbox)
        {
            // Speed boxes are checked only when limiting is chosen and the caller asks for it. The
            // proxy test passes false so that speed values do not block it.
            if (radioButton_LitmitSpeed.Checked == true)
            {
                // 沒有的時候不需要check
                if (isCheckSpeedTextbox == true)
                {
                    if (CheckTextBoxInfoFormat(textBox_DownloadSpeed) == false)
                    {
                        return false;
                    }
                    if (CheckTextBoxInfoFormat(textBox_UploadSpeed) == false)
                    {
                        return false;
                    }
                }
            }
            // Boxes are checked in screen order and the first failure returns, so only one tooltip
            // shows at a time.
            if (radioButton_Manual.Checked == true)
            {
                if (CheckTextBoxInfoFormat(textBox_ProxyServer) == false)
                {
                    return false;
                }
                if (CheckTextBoxInfoFormat(textBox_ProxyPort) == false)
                {
                    return false;
                }
                if (checkBox_ProxyUserInfo.Checked == true)
                {
                    if (CheckTextBoxInfoFormat(textBox_ProxyUserName) == false)
                    {
                        return false;
                    }
                    if (CheckTextBoxInfoFormat(textBox_ProxyPassword) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="textBox">輸入的TextBox</param>
        /// <returns></returns>
        private bool CheckTextBoxInfoFormat(TextBox textBox)
        {
            // 個輸入欄位不可以為空值 如下
            if (string.IsNullOrEmpty(textBox.Text))
            {
                // Focus and a 2000 ms tooltip point at the empty box.
                textBox.Focus();
                toolTip_textBoxInfoFormat.Show(String.Message_StringNullError, textBox, 2000);
                return false;
            }
            // Boxes without a Tag, the proxy user name and password, need only be non-empty.
            if (textBox.Tag == null)
            {
                return true;
            }
            switch (textBox.Tag.ToString())
            {
                // Too large a speed is clamped rather than rejected. For example, "20000" becomes
                // "10240" and the method still returns true. The Text change also fires
                // UI_ContentChanged.
                case "Speed":
                    if (Convert.ToInt32(textBox.Text) > 10240)
                    {
                        textBox.Text = "10240";
                        toolTip_textBoxInfoFormat.Show(String.Message_SpeedFormatError, textBox, 2000);
                    }
                    break;
                case "IP":
                    // Tag "IP" marks the proxy server box, and acceptance depends on
                    // CheckInfoFormat.IsIPAdress.
                    if (CheckInfoFormat.IsIPAdress(textBox.Text) == false)
                    {
                        textBox.Focus();
                        toolTip_textBoxInfoFormat.Show(String.Message_IPFormatError, textBox, 2000);
                        return false;
                    }
                    break;
                case "Port":
                    // Tag "Port" marks the proxy port box. CheckInfoFormat.IsIPPort decides which
                    // values pass.
                    if (CheckInfoFormat.IsIPPort(textBox.Text) == false)
                    {
                        textBox.Focus();
                        toolTip_textBoxInfoFormat.Show(String.Message_PortFormatError, textBox, 2000);
                        return false;
                    }
                    break;
            }
            // Reached for a non-empty box with an unknown Tag or one that passed its check.
            return true;
        }
        #endregion

        /// <summary>
        /// Set to the last String class instance.
        /// </summary>
        private void SetUILanguage()
        {
            // Only English and Chinese switch the resource culture. Any other value leaves
            // String.Culture as it was.
            switch (UserSettings.CurrentSettingInfo.Language)
            {
                case LanguageType.English:
                    String.Culture
                        = new System.Globalization.CultureInfo("en-US");
                    break;
                case LanguageType.Chinese:
                    String.Culture
                        = new System.Globalization.CultureInfo("zh-HK");
                    break;
                default:
                    break;
            }

            // Each text below is read again from the resources under the culture just set.
            button_Advanced.Text = String.button_Advanced;
            button_Network.Text = String.button_Network;
            button_Account.Text = String.button_Account;
            button_General.Text = String.button_General;

            button_TestProxy.Text = String.button_Test;

            groupBox_DesktopNotification.Text = String.groupBox_DesktopNotification;
            checkBox_FileModifiedNoti.Text = String.checkBox_FileModifiedNoti;
            checkBox_TransferNoti.Text = String.checkBox_TransferNoti;

            groupBox_FileSync.Text = String.groupBox_FileSync;
            radioButton_FileSync.Text = String.radioButton_FileSync;
            radioButton_NoFileSync.Text = String.radioButton_NoFileSync;

            groupBox_Language.Text = String.groupBox_Language;

            groupBox_UserProfile.Text = String.groupBox_UserProfile;
            linkLabel_Unlink.Text = String.linkLabel_Unlink;
            // This is the unfilled format string. Callers fill in the account name afterwards
            // through DisplayUserName or in Load.
            label_ThisComputerIsLinkedTo.Text = String.label_ThisComputerIsLinkedTo;

            groupBox_Usage.Text = String.groupBox_Usage;

            groupBox_Proxy.Text = String.groupBox_Proxy;
            label_ProxyPassword.Text = String.label_ProxyPassword;
            label_ProxyUserName.Text = String.label_ProxyUserName;
            label_ProxyPort.Text = String.label_ProxyPort;
            checkBox_ProxyUserInfo.Text = String.checkBox_ProxyUserInfo;
            label_ProxyServer.Text = String.label_ProxyServer;
            radioButton_Manual.Text = String.radioButton_Manual;
            radioButton_SystemSetting.Text = String.radioButton_SystemSetting;
            radioButton_NoProxy.Text = String.radioButton_NoProxy;

            groupBox_TransferRate.Text = String.groupBox_TransferRate;
            label_UploadSpeed.Text = String.label_UploadSpeed;
            label_DownloadSpeed.Text = String.label_DownloadSpeed;
            radioButton_LitmitSpeed.Text = String.radioButton_LitmitSpeed;
            radioButton_DoNotLitmit.Text = String.radioButton_DoNotLitmit;

            groupBox_Startup.Text = String.groupBox_Startup;
            checkBox_Startup.Text = String.checkBox_Startup;

            groupBox_LocalStoragePath.Text = String.groupBox_LocalStoragePath;
            button_StoragePathBrowse.Text = String.button_StoragePathBrowse;
            label_CurrentlyUsing.Text = String.label_CurrentlyUsing;

            groupBox_DriveLetter.Text = String.groupBox_DriveLetter;
            label_DriveLetter.Text = String.label_DriveLetter;

            button_Apply.Text = String.button_Apply;
            button_Cancel.Text = String.button_Cancel;
            button_OK.Text = String.button_OK;

            label_SettingChangedRestartInfo.Text = String.label_SettingChangedRestartInfo;

            groupBox_ComputerName.Text = String.groupBox_ComputerName;
            button_EditComputerName.Text = String.button_EditName;
            // Also refreshes the title for the current tab. On the Account tab that refreshes
            // storage and the user name as well.
            SetTitle();
        }

        /// <summary>
        /// Asks for confirmation with No as the default button. After a Yes, it removes this
        /// computer's device entry by its name, then prepares the unlink. An empty stored computer
        /// name makes it do nothing.
        /// </summary>
        private void linkLabel_Unlink_LinkClicked(object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            // OK to unlink client
            if (SELRENEXMessageBox.ShowWithYesNoTitle(this, String.linkLabel_Unlink, String.MSG_UnlinkUser, MessageBoxDefaultButton.Button2)
                == DialogResult.Yes)
            {
                string computerName = UserSettings.CurrentSettingInfo.ComputerName;
                if (!string.IsNullOrEmpty(computerName))
                {
                    // PrepareUnlink runs only after the device entry has been deleted. Otherwise
                    // an error message is shown.
                    if (StorageOwner.Current.DeleteDeviceID(computerName))
                    {
                        StorageOwner.Current.PrepareUnlink();
                    }
                    else
                    {
                        SELRENEXMessageBox.ShowError(this, String.MSG_UnlinkFailed);
                    }
                }
            }
        }

        /// <summary>
        /// 儲存空間位置選擇
        /// </summary>
        private void button_StoragePathBrowse_Click(object sender, EventArgs e)
        {
            using FolderBrowserDialog f = new FolderBrowserDialog();
            // Starts browsing from the current path LocalDrivePath, not the pending one shown in
            // the text box.
            f.SelectedPath = UserSettings.CurrentSettingInfo.LocalDrivePath;
            // 移到時不可以有已經Mapped 的資料夾
            if (f.ShowDialog() == DialogResult.OK)
            {
                // A folder with content needs explicit consent. Anything but Yes abandons the
                // choice.
                if (!ElveLor.Core.Utils.IsMappedFolderNull(f.SelectedPath))
                {
                    string msg =
                        string.Format(String.MSG_MappedFolderNotNull, f.SelectedPath);
                    if (SELRENEXMessageBox.ShowWithYesNo(this, msg, MessageBoxDefaultButton.Button1)
                               != DialogResult.Yes)
                    {
                        return;
                    }
                }

                // 移到時只可以指定硬碟上的某個位置，如本機上的 C 槽或 D 槽
                if (ElveLor.Core.Utils.IsMappedFolderLogicDisk(f.SelectedPath) == false)
                {
                    // The checks run in order and each failure returns, so the text box keeps its
                    // old path.
                    SELRENEXMessageBox.ShowError(this,
                        String.MSG_MapFolderIsNotHardDisk);
                    return;
                }

                // 不能移到系統重要的位置中，如在Widows 上的 C:\Windows或 C:\Widows\System32 中
                if (ElveLor.Core.Utils.IsMappedFolderSystemFolder(f.SelectedPath) == true)
                {
                    SELRENEXMessageBox.ShowError(this,
                        String.MSG_MapFolderCanNotSystemFolder);
                    return;
                }

                // 新位置的磁碟空間須足夠儲存目前使用量，否則不允許移動
                string directoryRoot = Directory.GetDirectoryRoot(f.SelectedPath);
                // Directory.GetDirectoryRoot turns, for example, D:\Data\Cloud into D:\, and that
                // drive must have room for the current used storage.
                if (ElveLor.Core.Utils.IsFreeSpaceEnough(directoryRoot, StorageOwner.Current.UsedStorage))
                {
                    // Only a folder that passes every check is placed here. The TextChanged
                    // handler then enables Apply, and SaveSetting stores it as LocalDrivePathNew.
                    textBox_LocalStoragePath.Text = f.SelectedPath;
                }
                else
                {
                    SELRENEXMessageBox.Show(this,
                        String.MSG_FreeDiskNotEnough);
                }
            }
        }

        /// <summary>
        /// 限制頻寬的TextBox - KeyPress事件, 只允許輸入數字
        /// </summary>
        private void textBox_SpeedLitmit_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Used by the speed boxes and the port box. Digits and backspace are accepted and
            // every other character, including control keys, is swallowed.
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
        }

        #region Storage
        /// <summary>
        /// Reads used and total storage, formats both with units, and updates the bar and label
        /// through Invoke so that calls from the StorageChanged event reach the form's thread. The
        /// label shows the uncapped percentage while the bar is capped at 100.
        /// </summary>
        private void DisplayStorage()
        {
            // 取得空間
            long totalStorage = StorageOwner.Current.TotalStorage;
            long usedStorage = StorageOwner.Current.UsedStorage;
            string usedStorageString = GetStorageWithUnit(usedStorage);
            string totalStorageString = GetStorageWithUnit(totalStorage);

            int percentage = 0;

            // Invoke blocks until the delegate has run, so percentage is already set when the
            // label is formatted inside it.
            this.Invoke(((MethodInvoker)(() =>
            {
                progressBar_StorageSpaceInfo.Maximum = 100;
                progressBar_StorageSpaceInfo.Value = 0;

                // A zero total leaves the bar at 0 and the percentage at 0, which avoids dividing
                // by zero.
                if (totalStorage > 0)
                {
                    decimal divResult = Convert.ToDecimal(usedStorage) / Convert.ToDecimal(totalStorage);
                    // Convert.ToInt32 rounds to the nearest integer. For example, 3 GB used of 10
                    // GB gives 0.3, which becomes 30, and 12 of 10 gives 120.
                    percentage = Convert.ToInt32(divResult * 100);

                    // 還沒到,則依取得的結果回傳作為進度
                    progressBar_StorageSpaceInfo.Value = Math.Min(percentage, progressBar_StorageSpaceInfo.Maximum);
                }

                // The placeholders receive used, total and percentage in that order.
                label_StorageSpaceInfo.Text = string.Format(String.label_StorageSpaceInfo, usedStorageString, totalStorageString, percentage);
            })));

        }

        /// <summary>
        /// 將空間變成單位字串
        /// </summary>
        /// <param name="storage"></param>
        /// <returns></returns>
        private string GetStorageWithUnit(long storage)
        {
            // Bytes, KB and MB use integer division, so they truncate. For example, 1536 shows as
            // "1 KB", while 1610612736 reaches the GB branch and shows as "1.50 GB".
            if (storage < 1024)
            {
                return string.Format("{0} {1}", storage, "Bytes");
            }
            if (storage < (1024 * 1024))
            {
                return string.Format("{0} {1}", storage / 1024, "KB");
            }
            // 1024 * 1024 * 1024 is 1073741824, which still fits in an int.
            if (storage < (1024 * 1024 * 1024))
            {
                return string.Format("{0} {1}", storage / (1024 * 1024), "MB");
            }
            decimal result = Convert.ToDecimal(storage) / (1024 * 1024 * 1024);
            // "f2" always prints two decimals, formatted with the current culture.
            return string.Format("{0} {1}", result.ToString("f2"), "GB");
        } 
        #endregion

        #region DisplayUserName

        /// <summary>
        /// Fills the format string that SetUILanguage resets with the current account name.
        /// </summary>
        private void DisplayUserName()
        {
            label_ThisComputerIsLinkedTo.Text = string.Format(String.label_ThisComputerIsLinkedTo,
                StorageOwner.Current.AccountName);
        }

        #endregion

        /// <summary>
        /// Keeps the title in step with the selected tab, whether it is chosen from the tab strip
        /// or the top buttons.
        /// </summary>
        private void tabControl_ConsolePanel_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetTitle();
        }

        /// <summary>
        /// Titles join the console name with the tab name. Selecting the Account tab (index 1) also
        /// refreshes storage usage and the account name each time it is shown.
        /// </summary>
        private void SetTitle()
        {
            switch (tabControl_ConsolePanel.SelectedIndex)
            {
                case 0:
                    this.Text = string.Format("{0} - {1}", String.consoleForm_text, String.button_General);
                    break;
                case 1:
                    this.Text = string.Format("{0} - {1}", String.consoleForm_text, String.button_Account);
                    DisplayStorage();
                    DisplayUserName();
                    break;
                case 2:
                    this.Text = string.Format("{0} - {1}", String.consoleForm_text, String.button_Network);
                    break;
                case 3:
                    this.Text = string.Format("{0} - {1}", String.consoleForm_text, String.button_Advanced);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 編輯電腦名稱
        /// </summary>
        private void button_EditComputerName_Click(object sender, EventArgs e)
        {
            // On OK, the whole settings object is saved at once, outside OK and Apply, and the box
            // is reloaded from ComputerName.
            using (ComputerNameEditForm editform = new ComputerNameEditForm())
            {
                if (editform.ShowDialog() == DialogResult.OK)
                {
                    UserSettings.Save(UserSettings.CurrentSettingInfo);
                    textBox_ComputerName.Text = UserSettings.CurrentSettingInfo.ComputerName;
                }
            }
        }

        private void button_TestProxy_Click(object sender, EventArgs e)
        {
            // Uses the same validation as saving, but skips the speed boxes. The texts are passed
            // untrimmed, and the user name and password are sent even when the credentials box is
            // cleared.
            if (CheckFormInfosFormat(false))
            {
                // Called on the form's thread, so the dialog waits until isProxyOK returns.
                bool result = StorageOwner.Current.isProxyOK(
                    textBox_ProxyServer.Text,
                    textBox_ProxyPort.Text,
                    textBox_ProxyUserName.Text,
                    textBox_ProxyPassword.Text);

                if (result)
                {
                    SELRENEXMessageBox.Show(this, String.MSG_ProxySucceeeded);
                }
                else
                {
                    SELRENEXMessageBox.Show(this, String.MSG_ProxyFailed);
                }
            }
        }

        /// <summary>
        /// A new delegate for the same instance method matches the one added in Load, so the
        /// subscription is removed.
        /// </summary>
        private void ConsoleForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StorageOwner.Current.StorageChanged -=
                    new UserStorageChangedHandler(Current_StorageChanged);
        }

        /// <summary>
        /// Set only in SaveSetting. IsSyncEnabled is the file sync value after saving.
        /// </summary>
        public class ConsoleSettingsChangedArgs : EventArgs
        {
            public bool IsProxyChanged;
            public bool IsSyncChanged;
            public bool IsSyncEnabled;
        }

        /// <summary>
        /// Handlers receive only the args, with no sender.
        /// </summary>
        public delegate void ConsoleSettingChangedEventHandler(ConsoleSettingsChangedArgs args);
    }
}
