/*
 * A dialog that shows an account read-only and asks for its password, then logs in through
 * StorageOwner.Current when OK is pressed; the caller sets Account before showing it. The click
 * handler refuses an empty password, calls Login and turns its string result code into an outcome:
 * "0" closes the form with OK, while any other code, a WebException or an IXBEFENException shows a
 * message and keeps the form open with the password selected for retyping. Cancel and Esc close
 * the form with DialogResult.Cancel without any handler.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

using ElveLor.Core;
using ElveLor.Configuration;
using ElveLor.UI.Langs;

namespace ElveLor.UI
{
    /// <summary>
    /// Asks again for the password of the linked account after the stored one was rejected.
    /// Closes with OK once the login succeeds; StorageOwner keeps the new password itself.
    /// </summary>
    public class LoginForm : Form
    {
        private PictureBox pictureBox_Logo;
        private TextBox textBox_Account;
        private Label label_Password;
        private TextBox textBox_Password;
        private Button button_OK;
        private Button button_Cancel;

        public LoginForm()
        {
            this.pictureBox_Logo = new PictureBox();
            this.textBox_Account = new TextBox();
            this.label_Password = new Label();
            this.textBox_Password = new TextBox();
            this.button_OK = new Button();
            this.button_Cancel = new Button();
            this.SuspendLayout();

            this.pictureBox_Logo.Image = Properties.Resources.logo_32x32;
            this.pictureBox_Logo.Location = new Point(16, 16);
            this.pictureBox_Logo.Size = new Size(32, 32);

            this.textBox_Account.Location = new Point(64, 20);
            this.textBox_Account.Size = new Size(250, 20);
            // Read-only and out of the tab order, so focus goes to the password box first and the
            // account cannot be changed here.
            this.textBox_Account.ReadOnly = true;
            this.textBox_Account.TabStop = false;

            this.label_Password.AutoSize = true;
            this.label_Password.Location = new Point(61, 56);
            this.label_Password.Text = Strings.MSG_EmptyPassword;

            this.textBox_Password.Location = new Point(64, 78);
            this.textBox_Password.Size = new Size(250, 20);
            this.textBox_Password.UseSystemPasswordChar = true;
            this.textBox_Password.TabIndex = 0;

            this.button_OK.Location = new Point(158, 116);
            this.button_OK.Size = new Size(75, 25);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "OK";
            // OK has no DialogResult of its own, so a click or Enter never closes the form
            // directly; only the handler's successful path does.
            this.button_OK.Click += new EventHandler(this.button_OK_Click);

            // Cancel closes the modal form through this DialogResult alone, and CancelButton below
            // maps Esc to it.
            this.button_Cancel.DialogResult = DialogResult.Cancel;
            this.button_Cancel.Location = new Point(239, 116);
            this.button_Cancel.Size = new Size(75, 25);
            this.button_Cancel.TabIndex = 2;
            this.button_Cancel.Text = "Cancel";

            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new Size(334, 156);
            this.Controls.Add(this.pictureBox_Logo);
            this.Controls.Add(this.textBox_Account);
            this.Controls.Add(this.label_Password);
            this.Controls.Add(this.textBox_Password);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Properties.Resources.app;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Constants.MessageBoxTitle;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The account to log in with. It is shown but cannot be changed here.
        /// </summary>
        public string Account
        {
            get { return textBox_Account.Text; }
            set { textBox_Account.Text = value; }
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            string password = textBox_Password.Text;
            // Both null and "" stop here before any login call; a password of only spaces is still
            // sent.
            if (string.IsNullOrEmpty(password))
            {
                SELRENEXMessageBox.ShowError(this, Strings.MSG_EmptyPassword);
                textBox_Password.Focus();
                return;
            }

            try
            {
                // Login's result is a code string; a null result compares below "0" and "50001"
                // and so ends in the unknown-error message.
                string result = StorageOwner.Current.Login(Account, password);
                if (string.Compare(result, "0") == 0)
                {
                    // A modal form closes when its DialogResult is set.
                    this.DialogResult = DialogResult.OK;
                    return;
                }

                // "50001" means the password was rejected; the form stays open for another try.
                if (string.Compare(result, "50001") == 0)
                {
                    SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginFailAuthen);
                }
                else
                {
                    // Any other code, such as "50006", is put into the MSG_LoginUnknownError text
                    // for the user to see.
                    SELRENEXMessageBox.ShowError(this, string.Format(Strings.MSG_LoginUnknownError, result));
                }
            }
            catch (WebException)
            {
                // Exception types other than WebException and IXBEFENException are not caught here
                // and leave the handler.
                SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginNetworkError);
            }
            catch (IXBEFENException)
            {
                SELRENEXMessageBox.ShowError(this, Strings.MSG_LoginFail);
            }

            // Reached after every failure path, never after success because of its return;
            // selecting the whole text lets the user type over it.
            textBox_Password.SelectAll();
            textBox_Password.Focus();
        }
    }
}
