/*
 * Drives the first-run wizard from another thread. Page, Fill and Next reach its controls through
 * Invoke or BeginInvoke on the form, and each step is followed by a WaitFor on the selected tab or
 * on a message. NewFolder gives each test a fresh home folder and makes it the current directory.
 * Both tests start from Standin.NoSettings so that a wizard appears. WizardRefusesWhatCannotWork
 * also clears the settings at its end.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using CloudSettingWizard;
using CloudSettingWizard.Langs;
using ElveLor.Core;
using ElveLor.Settings;
using ElveLor.UI;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// The first-run wizard, driven through its own buttons.
    /// </summary>
    [Collection("settings")]
    public class WizardTests
    {
        static string Page(Form wizard)
        {
            // Invoke runs on the thread that owns the form and returns the selected tab's name,
            // such as tabPage_Login.
            return (string)wizard.Invoke(new Func<string>(() => Ui.Get<TabControl>(wizard, "WizardTabControl").SelectedTab.Name));
        }

        static void Fill(Form wizard, string field, string text)
        {
            wizard.Invoke(new Action(() => Ui.Get<TextBox>(wizard, field).Text = text));
        }

        static void Next(Form wizard)
        {
            // BeginInvoke returns without waiting for the click to finish, so the test can keep
            // polling while the click's handler runs or shows a dialog.
            wizard.BeginInvoke(new Action(() => Ui.Get<Button>(wizard, "button_Next").PerformClick()));
        }

        static string NewFolder()
        {
            // The N format gives 32 hex digits without dashes, so each test gets its own folder.
            // Setting the current directory lets WizardRefusesWhatCannotWork find chosen again
            // later.
            string home = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "chosen"));
            Directory.SetCurrentDirectory(home);
            return Path.Combine(home, "chosen");
        }

        [Fact]
        public void FirstStartWalksTheWizardToTheTrayAndSync()
        {
            string account = Standin.AddAccount();
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(Standin.Files(account), "hello.txt"), "hello");
            StorageOwner.Current.Unlink(false);
            // The account is unlinked and the settings cleared, so MainForm opens SettingWizard.
            Standin.NoSettings();

            using (Ui ui = new Ui(() => new MainForm(string.Empty)))
            {
                Assert.True(Standin.WaitFor(() => Ui.Open("SettingWizard") != null));
                Form wizard = Ui.Open("SettingWizard");
                Next(wizard);
                Assert.True(Standin.WaitFor(() => Page(wizard) == "tabPage_Login"));
                Fill(wizard, "textBox_UserName", account);
                Fill(wizard, "textBox_Password", Standin.Password);
                // The name is saved as it is registered, trimmed, so that an unlink finds it.
                Fill(wizard, "textBox_ComputerName", "desk ");
                Next(wizard);
                Assert.True(Standin.WaitFor(() => Page(wizard) == "tabPage_MappedFolderPath"));
                Fill(wizard, "textBox_MappedFolderPath", folder);
                Next(wizard);
                Assert.True(Standin.WaitFor(() => Page(wizard) == "tabPage_Finish"));
                Next(wizard);

                // Sync places the server's files under a Cloud Storage Local Files folder inside
                // the chosen folder.
                Assert.True(Standin.WaitFor(() => File.Exists(Path.Combine(folder, "Cloud Storage Local Files", "hello.txt"))));
                Assert.True(StorageOwner.Current.HasUserLinked);
                UserSettings.IsSettingsFileExists(StorageOwner.GetApplicationSettingsDirectoryByName(account));
                SettingInfo saved = UserSettings.Load();
                // The saved settings must hold the chosen folder, the computer name without its
                // trailing space, and a device ID.
                Assert.Equal(folder, saved.LocalDrivePath);
                Assert.Equal("desk", saved.ComputerName);
                Assert.False(string.IsNullOrEmpty(saved.DeviceID));
            }
        }

        [Fact]
        public void WizardRefusesWhatCannotWork()
        {
            string account = Standin.AddAccount();
            NewFolder();
            StorageOwner.Current.Login(account, Standin.Password);
            string code;
            // The device name taken is registered for the account here, so choosing it later in
            // the wizard clashes.
            StorageOwner.Current.CreateDeviceID("taken", out code);
            Standin.NoSettings();
            // A first run reports the install, which the unreachable server does not get.
            Utils.SaveLocalSettingToRegistry("FirstInstall", "1");
            using (Ui ui = new Ui(() => new SettingWizard()))
            {
                Form wizard = ui.Form;
                Standin.Offline(() =>
                {
                    Next(wizard);
                    Assert.True(Standin.WaitFor(() => Page(wizard) == "tabPage_Connection"));
                });
                ui.Do(() => Ui.Get<RadioButton>(wizard, "radioButton_Manual").Checked = true);
                Fill(wizard, "textBox_SeverIP", "proxy.example");
                Fill(wizard, "textBox_SeverPort", "8888");
                ui.Do(() => Ui.Get<Button>(wizard, "button_ReconnectNow").PerformClick());
                // After ReconnectNow with proxy.example on port 8888, the connecting label must
                // already be hidden.
                Assert.False(ui.Do(() => Ui.Get<Label>(wizard, "label_ConnectionConnecting").Visible));
                // A manual proxy (tinyproxy on this machine) reaches the server.
                Fill(wizard, "textBox_SeverIP", "127.0.0.1");
                ui.Do(() => Ui.Get<Button>(wizard, "button_ReconnectNow").PerformClick());
                Assert.True(Standin.WaitFor(() => Page(wizard) == "tabPage_Login"));
                Assert.Equal(SettingInfo.ProxyType.Manual, UserSettings.CurrentSettingInfo.Proxy);
                Assert.Equal("0", Utils.GetLocalStringSettingFromRegistry("FirstInstall"));

                Next(wizard);
                // Logins are refused in turn: no input, a name that is not an address, a wrong
                // password x, and a try while offline. Each has its own message.
                Assert.True(Standin.WaitFor(() => Ui.Said(Strings.MSG_LoginContextNull)));
                Fill(wizard, "textBox_UserName", "not an address");
                Fill(wizard, "textBox_Password", "x");
                Next(wizard);
                Assert.True(Standin.WaitFor(() => Ui.Said(Strings.MSG_LoginContextFormatError)));
                Fill(wizard, "textBox_UserName", account);
                Next(wizard);
                Assert.True(Standin.WaitFor(() => Ui.Said(Strings.MSG_LoginFailAuthen)));
                Standin.Offline(() =>
                {
                    Next(wizard);
                    Assert.True(Standin.WaitFor(() => Ui.Said(Strings.MSG_LoginNetworkError)));
                });
                // After a network error the buttons come back for the next try.
                Assert.True(Standin.WaitFor(() => ui.Do(() => Ui.Get<Button>(wizard, "button_Next").Enabled && Ui.Get<Button>(wizard, "button_Previous").Enabled)));

                Fill(wizard, "textBox_Password", Standin.Password);
                Fill(wizard, "textBox_ComputerName", "taken");
                // With DialogResult.No the name clash keeps the wizard on the login page. With Yes
                // it moves on to the folder page.
                Ui.Answer = DialogResult.No;
                Next(wizard);
                Assert.True(Standin.WaitFor(() => Ui.Said(Strings.MSG_ComputerNameExist)));
                Assert.Equal("tabPage_Login", Page(wizard));
                Ui.Answer = DialogResult.Yes;
                Next(wizard);
                Assert.True(Standin.WaitFor(() => Page(wizard) == "tabPage_MappedFolderPath"));

                string folder = Path.Combine(Directory.GetCurrentDirectory(), "chosen");
                File.WriteAllText(Path.Combine(folder, "already.txt"), "x");
                Fill(wizard, "textBox_MappedFolderPath", folder);
                // A folder that already holds a file brings up a message naming the folder.
                // Answering No keeps the folder page.
                Ui.Answer = DialogResult.No;
                Next(wizard);
                Assert.True(Standin.WaitFor(() => Ui.Said(folder)));
                Assert.Equal("tabPage_MappedFolderPath", Page(wizard));
                Ui.Answer = DialogResult.Yes;
                ui.Do(() => wizard.Close());
            }
            // The settings written by this wizard run are cleared so that later tests start
            // without them.
            Standin.NoSettings();
        }
    }
}
