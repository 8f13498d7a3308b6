/*
 * Starts the program with a path on the cloud drive and works the share window it opens. It adds
 * readers and writers, refuses input holding an invalid address and removes a user. It checks both
 * the list view and the server's share list. Listed and Share run their control work on the
 * window's own thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CloudShareForm;
using ElveLor.Configuration;
using ElveLor.Core;
using ElveLor.Settings;
using Xunit;

namespace CloudStorage.Tests
{
    [Collection("settings")]
    public class ShareTests
    {
        static string[] Listed(Form form)
        {
            // Each row becomes its address and permission text, sorted, so comparisons do not
            // depend on list order.
            return (string[])form.Invoke(new Func<string[]>(() => Ui.Get<ListView>(form, "listView_SharedUser").Items.Cast<ListViewItem>()
                .Select(i => i.Text + " " + i.SubItems[1].Text).OrderBy(t => t).ToArray()));
        }

        static void Share(Form shared, string addresses, bool readOnly)
        {
            // BeginInvoke returns without waiting for the click, which opens the message window
            // that the test then fills from this thread.
            shared.BeginInvoke(new Action(() => Ui.Get<Button>(shared, "button_AddUser").PerformClick()));
            Assert.True(Standin.WaitFor(() => Ui.Open("SharedMessageForm") != null));
            Form message = Ui.Open("SharedMessageForm");
            message.Invoke(new Action(() =>
            {
                Ui.Get<RichTextBox>(message, "richTextBox_To").Text = addresses;
                Ui.Get<RadioButton>(message, readOnly ? "radioButton_Read" : "radioButton_ReadWrite").Checked = true;
                Ui.Get<Button>(message, "button_Share").PerformClick();
            }));
        }

        [Fact]
        public void ProgramStartedWithAPathSharesIt()
        {
            string account = Standin.LinkNewAccount();
            File.WriteAllText(Path.Combine(Standin.Files(account), "report.txt"), "r");
            string id = ServerUtil.GetServerFileInfo("/SPACE/CLOUD/report.txt").ID;
            new ShareHelper().CreateShareItem(id, new System.Collections.Generic.List<ShareInfo> { new ShareInfo { Email = "old@example.com", Permission = "R" } });
            string path = Folders.AppendDirSeperator(UserSettings.CurrentSettingInfo.DriveLetter) + "report.txt";

            using (Ui ui = ProgramTests.StartProgram(path))
            {
                Assert.True(Standin.WaitFor(() => Ui.Open("SharedForm") != null && Listed(Ui.Open("SharedForm")).Length == 1));
                Form shared = Ui.Open("SharedForm");

                // One line of the address box is not an address, so sharing must leave the message
                // window open; it is closed by hand before trying again.
                Share(shared, "erin+work@example.com\nnot an address", true);
                Assert.NotNull(Ui.Open("SharedMessageForm"));
                Ui.Open("SharedMessageForm").Invoke(new Action(Ui.Open("SharedMessageForm").Close));
                Assert.True(Standin.WaitFor(() => Ui.Open("SharedMessageForm") == null));

                Share(shared, "erin+work@example.com", true);
                Assert.True(Standin.WaitFor(() => Listed(shared).Length == 2));
                Share(shared, "b@example.com", false);
                Assert.True(Standin.WaitFor(() => Listed(shared).Length == 3));
                // The list shows Read and Read/Write, while the server keeps R and RW, as the last
                // check shows.
                Assert.Equal(new[] { "b@example.com Read/Write", "erin+work@example.com Read", "old@example.com Read" }, Listed(shared));

                shared.Invoke(new Action(() =>
                {
                    ListView list = Ui.Get<ListView>(shared, "listView_SharedUser");
                    // Only the row to remove is selected before Remove is clicked.
                    list.Items.Cast<ListViewItem>().First(i => i.Text == "erin+work@example.com").Selected = true;
                    Ui.Get<Button>(shared, "button_RemoveUser").PerformClick();
                }));
                Assert.True(Standin.WaitFor(() => Listed(shared).Length == 2));
                // After the removal, the server's list must hold the two remaining users with
                // their permission codes.
                Assert.Equal(new[] { "b@example.com RW", "old@example.com R" }, new ShareHelper().GetShareList(id).Select(s => s.Email + " " + s.Permission).OrderBy(s => s));
            }
        }
    }
}
