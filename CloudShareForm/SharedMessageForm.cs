/*
 * Collects one or more email addresses and a permission, then shares the item whose ID it was
 * given with those people on a background worker. The click handler checks every address before
 * building any ShareInfo, so one bad address cancels the whole request without a message. When the
 * worker finishes, MessageFormClosed is raised so the owner can reload its list, and the form
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ElveLor.Core.Hierachy;
using ElveLor.Core;

namespace CloudShareForm
{
    internal partial class SharedMessageForm : Form
    {
        /// <summary>
        /// Raised once the share call has finished, with or without an error, just before the form
        /// closes.
        /// </summary>
        public event MessageFormClosedEventHandler MessageFormClosed;

        private string ItemID { get; set; }

        private List<ShareInfo> shareInfoList = new List<ShareInfo>();

        public SharedMessageForm(string itemID)
        {
            InitializeComponent();
            this.ItemID = itemID;
            shareInfoList.Clear();
        }

        private void button_Share_Click(object sender, EventArgs e)
        {
            if (backgroundWorker_AddShare.IsBusy)
                return;

            if (string.IsNullOrWhiteSpace(richTextBox_To.Text))
                return;

            string emailText = richTextBox_To.Text;
            // RichTextBox separates lines with '\n', so each line is read as one address; empty
            // lines are skipped.
            var emailList = emailText.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var email in emailList)
            {
                if (!CheckInfoFormat.IsEmail(email))
                    return;
            }

            foreach(var email in emailList)
            {
                ShareInfo shareInfo = new ShareInfo();
                shareInfo.Email = email;
                // Read is checked by default, so the permission is "R" unless Read/Write was
                // chosen.
                if (radioButton_Read.Checked)
                {
                    shareInfo.Permission = "R";
                }
                else
                {
                    shareInfo.Permission = "RW";
                }
                shareInfoList.Add(shareInfo);
            }

            this.backgroundWorker_AddShare.RunWorkerAsync();
        }

        private void backgroundWorker_AddShare_DoWork(object sender, DoWorkEventArgs e)
        {
            ShareHelper shareHelper = new ShareHelper();
            // All collected entries go in one call; an exception thrown here reaches the completed
            // handler as e.Error.
            shareHelper.CreateShareItem(ItemID, shareInfoList);
        }

        private void backgroundWorker_AddShare_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // As with a share the server refused, the error is shown and the owner's reload shows
            // what was shared.
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, Langs.String.FormTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (this.MessageFormClosed != null)
                this.MessageFormClosed();
            this.Close();
        }

        private void SharedMessageForm_Load(object sender, EventArgs e)
        {
            this.Text = Langs.String.FormTitle;
            this.label_To.Text = Langs.String.label_To;
            this.label_Subject.Text = Langs.String.label_Subject;
            this.label_Message.Text = Langs.String.label_Message;
            this.label_Privilege.Text = Langs.String.label_Privilege;
            this.radioButton_Read.Text = Langs.String.radioButton_Read;
            this.radioButton_ReadWrite.Text = Langs.String.radioButton_ReadWrite;
            // The Share button reuses the form title text.
            this.button_Share.Text = Langs.String.FormTitle;
        }

        public delegate void MessageFormClosedEventHandler();
    }
}
