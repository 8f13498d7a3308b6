/*
 * Dialog for renaming this device: OK checks the trimmed name, asks the storage owner to rename
 * the device by its stored ID, and on success saves the new name to user settings and closes with
 * DialogResult.OK. Load replaces the designer's texts with localized strings.
 */
using System;
using System.Windows.Forms;

using ElveLor.Settings;

namespace CloudConsoleForm
{
    public partial class ComputerNameEditForm : Form
    {
        public ComputerNameEditForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty names and names equal to the current one (ignoring case) are rejected here without
        /// calling the service, and the textbox keeps focus so the user can type again.
        /// </summary>
        private void button_Submit_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(textBox_ComputerName.Text.Trim()))
            {
                textBox_ComputerName.Focus();
                return;
            }

            if (textBox_ComputerName.Text.Trim().Equals(UserSettings.CurrentSettingInfo.ComputerName, StringComparison.InvariantCultureIgnoreCase))
            {
                textBox_ComputerName.Clear();
                textBox_ComputerName.Focus();
                toolTip_ComputerName.Show(Langs.String.CNEditForm_EditSame, textBox_ComputerName, 2000);
                return;
            }

            string name = textBox_ComputerName.Text.Trim();
            string result = ElveLor.Core.StorageOwner.Current.ChangeDeviceName(UserSettings.CurrentSettingInfo.DeviceID, name);
            // "-1" and any code not listed break out of the switch and reach the generic error
            // tooltip below.
            switch (result)
            {
                case "-1":
                    break;
                case "0":    // Success
                    // Settings change only after the service reports success, so a failed call
                    // leaves the saved name unchanged.
                    UserSettings.CurrentSettingInfo.ComputerName = name;
                    UserSettings.Save(UserSettings.CurrentSettingInfo);
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                    return;
                case "50006":    // Exist the same computer name
                    textBox_ComputerName.Clear();
                    textBox_ComputerName.Focus();
                    toolTip_ComputerName.Show(Langs.String.CNEditForm_EditAlreadyTaken, textBox_ComputerName, 2000);
                    return;
            }

            textBox_ComputerName.Focus();
            toolTip_ComputerName.Show(Langs.String.CNEditForm_EditError, textBox_ComputerName, 2000);
        }

        private void ComputerNameEditForm_Load(object sender, EventArgs e)
        {
            this.Text = Langs.String.CNEditForm_Title;
            label_ComputerName.Text = Langs.String.CNEditForm_label_ComputerName;
            button_Submit.Text = Langs.String.CNEditForm_button_Submit;
        }
    }
}
