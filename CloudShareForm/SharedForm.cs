/*
 * Shows who a synced item is shared with and lets the user add or remove people. On load the local
 * path is turned into a logical path and looked up on the server to get the item's ID, which every
 * later share call uses. The background worker then fetches the share list. Removing passes the
 * selected addresses to the worker, which removes them and then refetches. Adding opens
 * SharedMessageForm, whose closed event restarts the worker with no argument so it only refetches;
 * the completed handler then rebuilds the list view from the fetched list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ElveLor.Core.Hierachy;
using ElveLor.Core;

namespace CloudShareForm
{
    public partial class SharedForm : Form
    {
        /// <summary>
        /// Server ID of the item, set in SharedForm_Load; stays null when the lookup throws or
        /// finds nothing.
        /// </summary>
        private string ItemID { get; set; }
        private string ItemPath { get; set; }

        private ShareHelper shareHelper = new ShareHelper();
        /// <summary>
        /// Replaced by the worker thread in DoWork and read by the completed handler, which runs on
        /// the UI thread after the worker has finished.
        /// </summary>
        private List<ShareInfo> shareInfoList = new List<ShareInfo>();

        public SharedForm(string itemPath)
        {
            InitializeComponent();
            this.ItemPath = itemPath;
        }

        private void button_AddUser_Click(object sender, EventArgs e)
        {
            if (backgroundWorker_ShareInfo.IsBusy)
                return;
            
            SharedMessageForm form = new SharedMessageForm(ItemID);
            // The dialog's closed event has the same shape as the parameterless RunWorkerAsync, so
            // a share attempt, failed or not, ends in a plain refetch; the IsBusy check above
            // means the worker was idle when the dialog opened.
            form.MessageFormClosed += new SharedMessageForm.MessageFormClosedEventHandler(backgroundWorker_ShareInfo.RunWorkerAsync);
            form.ShowDialog();
        }

        private void button_RemoveUser_Click(object sender, EventArgs e)
        {
            if (backgroundWorker_ShareInfo.IsBusy)
                return;
            if (listView_SharedUser.SelectedItems.Count == 0)
                return;
            var lvItemCollection = listView_SharedUser.SelectedItems;
            List<string> removeList = new List<string>();
            foreach(ListViewItem item in lvItemCollection)
            {
                // SubItems[0] is the item's own text, which the completed handler sets to the
                // email address.
                removeList.Add(item.SubItems[0].Text);
            }

            this.backgroundWorker_ShareInfo.RunWorkerAsync(removeList);
        }

        private void backgroundWorker_ShareInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            // A null argument means fetch only, as from Load or after adding; a list of addresses
            // means remove those first and then fetch.
            if(e.Argument != null)
            {
                List<string> removeList = e.Argument as List<string>;
                shareHelper.RemoveShareItem(ItemID, removeList);
            }

            shareInfoList.Clear();
            shareInfoList = shareHelper.GetShareList(ItemID);
        }

        private void backgroundWorker_ShareInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A removal or fetch that failed leaves the list as it was.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, Langs.String.FormTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            listView_SharedUser.Items.Clear();

            foreach(ShareInfo shareInfo in shareInfoList)
            {
                ListViewItem lvItem = new ListViewItem(shareInfo.Email);
                // Only "R" is shown as Read; "RW" or any other value is shown as Read/Write.
                if(shareInfo.Permission == "R")
                {
                    lvItem.SubItems.Add("Read");
                }
                else
                {
                    lvItem.SubItems.Add("Read/Write");
                }
                listView_SharedUser.Items.Add(lvItem);
            }
        }

        private void SharedForm_Load(object sender, EventArgs e)
        {
            this.SetUILanguage();
            try
            {
                // Any exception from the path conversion or the server lookup falls into the catch
                // below and is reported as a network problem.
                ServerFileInfo serverFileInfo = ServerUtil.GetServerFileInfo(Utils.GetLogicalPathFromLocalFullPath(ItemPath));

                if (serverFileInfo != null)
                {
                    ItemID = serverFileInfo.ID;
                    this.backgroundWorker_ShareInfo.RunWorkerAsync();
                }
                else
                {
                    // Not on the server (yet), so there is no item to share.
                    MessageBox.Show("The item is not on the server yet.", Langs.String.FormTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    button_AddUser.Enabled = false;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Please check your network connection.", "Netword Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                button_AddUser.Enabled = false;
            }
        }

        private void SetUILanguage()
        {
            // Only "English" and "Chinese" change the culture; any other value keeps the current
            // one. The texts below are read after the culture is set so they come out in the
            // chosen language.
            switch (Convert.ToString(ElveLor.Settings.UserSettings.CurrentSettingInfo.Language))
            {
                case "English":
                    Langs.String.Culture = new System.Globalization.CultureInfo("en-US");
                    break;
                case "Chinese":
                    Langs.String.Culture = new System.Globalization.CultureInfo("zh-HK");
                    break;
            }

            this.Text = Langs.String.FormTitle;
            this.label_SharedFolder.Text = Langs.String.label_SharedFolder;
            this.columnHeader_User.Text = Langs.String.columnHeader_User;
            this.columnHeader_Privilege.Text = Langs.String.columnHeader_Privilege;
            this.button_AddUser.Text = Langs.String.button_AddUser;
            this.button_RemoveUser.Text = Langs.String.button_RemoveUser;
        }
    }
}
