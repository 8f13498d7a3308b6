/*
 * xUnit tests that drive the Cloud Console form and read the results back from the saved settings
 * file, the registry, StorageOwner.Current and the running program's tray menu. Saved deserializes
 * the settings file afresh each time, so assertions see what reached disk rather than the
 * in-memory CurrentSettingInfo. Each test starts from Standin.LinkNewAccount, and the class shares
 * the "settings" collection with AccountTests so the two never run in parallel. Controls of a form
 * are changed on that form's own thread through Invoke.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CloudConsoleForm;
using ElveLor.Configuration;
using ElveLor.Core;
using ElveLor.Settings;
using Microsoft.Win32;
using Xunit;
using ConsoleText = CloudConsoleForm.Langs.String;
using MainText = ElveLor.UI.Langs.Strings;

namespace CloudStorage.Tests
{
    /// <summary>
    /// The Cloud Console, as the tray menu opens it.
    /// </summary>
    [Collection("settings")]
    public class ConsoleTests
    {
        /// <summary>
        /// Shorthand that passes the form and control name on to Ui.Get.
        /// </summary>
        static T Control<T>(Form form, string name)
        {
            return Ui.Get<T>(form, name);
        }

        static SettingInfo Saved()
        {
            // Its bool result is ignored; it is called with the application settings directory
            // before SettingXmlPath is read.
            UserSettings.IsSettingsFileExists(StorageOwner.Current.ApplicationSettingsDirectory);
            // Deserializing the file rather than reading CurrentSettingInfo checks what was
            // actually saved.
            return (SettingInfo)new System.Xml.Serialization.XmlSerializer(typeof(SettingInfo)).Deserialize(new StringReader(File.ReadAllText(UserSettings.SettingXmlPath)));
        }

        static Ui OpenConsole()
        {
            return new Ui(() => new ConsoleForm());
        }

        [Fact]
        public void ConsoleSavesLanguageStartupPauseAndResume()
        {
            Standin.LinkNewAccount();
            try
            {
                using (Ui ui = ProgramTests.StartProgram())
                {
                    // The console is opened only once the tray shows that all files are
                    // synchronized.
                    Assert.True(Standin.WaitFor(() => ProgramTests.TrayStatus(ui) == "AllFileSynchronized"));
                    ui.Post(() => ProgramTests.Menu(ui)[3].PerformClick());
                    // Changes enable Apply only once the console has loaded its values.
                    Assert.True(Standin.WaitFor(() => Ui.Open("ConsoleForm") != null && ui.Do(() => Ui.Get<bool>(Ui.Open("ConsoleForm"), "isFormLoaded"))));
                    Form console = Ui.Open("ConsoleForm");
                    console.Invoke(new Action(() =>
                    {
                        // Index 2 is the language later read back as Chinese with culture zh-HK,
                        // and unchecking checkBox_TransferNoti is saved as
                        // IsCompleteSynchronization false.
                        Control<ComboBox>(console, "comboBox_Language").SelectedIndex = 2;
                        Control<CheckBox>(console, "checkBox_Startup").Checked = true;
                        Control<CheckBox>(console, "checkBox_TransferNoti").Checked = false;
                        Control<Button>(console, "button_Apply").PerformClick();
                    }));
                    CultureInfo chinese = new CultureInfo("zh-HK");
                    // After Apply, both the console's texts and the tray menu's exit item use
                    // zh-HK resources, so the switch reaches both resource sets.
                    Assert.Equal(ConsoleText.ResourceManager.GetString("button_General", chinese), console.Invoke(new Func<string>(() => Control<Button>(console, "button_General").Text)));
                    Assert.Equal(MainText.ResourceManager.GetString("CM_Exit", chinese), ui.Do(() => ProgramTests.Menu(ui)[5].Text));
                    SettingInfo saved = Saved();
                    Assert.Equal(LanguageType.Chinese, saved.Language);
                    Assert.True(saved.IsStartup);
                    Assert.False(saved.IsCompleteSynchronization);
                    // A checked startup box is saved as a "CloudStorage" value under the current
                    // user's Run key.
                    using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                        Assert.NotNull(run.GetValue("CloudStorage"));

                    bool stopped = false;
                    // Subscribes to the running program's SyncManager so the test can tell when
                    // the pause has stopped syncing.
                    ui.Do(() => Ui.Get<SyncManager>(ui.Form, "m_manager").SyncStopped += args => stopped = true);
                    console.Invoke(new Action(() =>
                    {
                        // Choosing no sync and pressing OK pauses syncing: the tray shows
                        // SyncPaused and IsFileSynchronization is saved as false.
                        Control<RadioButton>(console, "radioButton_NoFileSync").Checked = true;
                        Control<Button>(console, "button_OK").PerformClick();
                    }));
                    Assert.True(Standin.WaitFor(() => ProgramTests.TrayStatus(ui) == "SyncPaused"));
                    Assert.False(Saved().IsFileSynchronization);
                    // The resume below starts sync again once the pause has stopped it.
                    Assert.True(Standin.WaitFor(() => stopped));

                    // OK only hides the console; the same instance comes back when the menu item
                    // is clicked again, so the console variable is reused below.
                    Assert.True(Standin.WaitFor(() => !ui.Do(() => console.Visible)));
                    // Back to English while paused, whose tray text is longer than a plain tooltip takes.
                    ui.Post(() => ProgramTests.Menu(ui)[3].PerformClick());
                    Assert.True(Standin.WaitFor(() => Ui.Open("ConsoleForm") != null && Ui.Open("ConsoleForm").Visible));
                    console.Invoke(new Action(() =>
                    {
                        // Index 1 is English, as the en-US exit text checked below shows.
                        Control<ComboBox>(console, "comboBox_Language").SelectedIndex = 1;
                        Control<RadioButton>(console, "radioButton_FileSync").Checked = true;
                        Control<Button>(console, "button_OK").PerformClick();
                    }));
                    Assert.Equal(MainText.ResourceManager.GetString("CM_Exit", new CultureInfo("en-US")), ui.Do(() => ProgramTests.Menu(ui)[5].Text));
                    Assert.True(Standin.WaitFor(() => ProgramTests.TrayStatus(ui) == "AllFileSynchronized"));
                }
            }
            finally
            {
                // Both resource cultures go back to en-US even when an assertion failed, so later
                // tests do not see Chinese texts.
                ResourceCulture.Language = LanguageType.English;
                MainText.Culture = ConsoleText.Culture = new CultureInfo("en-US");
            }
        }

        [Fact]
        public void NetworkFieldsAreCheckedAndTheProxyTested()
        {
            Standin.LinkNewAccount();
            using (Ui ui = OpenConsole())
            {
                Form console = ui.Form;
                // A passing validation hides the console, so "not visible after OK" means the
                // fields were accepted.
                Func<bool> ok = () => ui.Do(() =>
                {
                    Control<Button>(console, "button_OK").PerformClick();
                    return !console.Visible;
                });
                ui.Do(() =>
                {
                    Control<RadioButton>(console, "radioButton_Manual").Checked = true;
                    Control<TextBox>(console, "textBox_ProxyServer").Text = "proxy.example";
                    Control<TextBox>(console, "textBox_ProxyPort").Text = "8888";
                });
                // A host name in the server box is refused, and the console switches to the
                // network tab to show it.
                Assert.False(ok());
                Assert.Equal("tabPage_Network", ui.Do(() => Control<TabControl>(console, "tabControl_ConsolePanel").SelectedTab.Name));
                ui.Do(() =>
                {
                    Control<TextBox>(console, "textBox_ProxyServer").Text = "127.0.0.1";
                    Control<TextBox>(console, "textBox_ProxyPort").Text = "0";
                });
                // Port "0" is refused, matching the range IsIPPort allows.
                Assert.False(ok());
                ui.Do(() => Control<TextBox>(console, "textBox_ProxyPort").Text = "9");
                // The proxy test is run with port 9 and then 8888, and the failed and then the
                // succeeded message are checked in turn.
                ui.Do(() => Control<Button>(console, "button_TestProxy").PerformClick());
                Assert.True(Ui.Said(ConsoleText.MSG_ProxyFailed));
                ui.Do(() => Control<TextBox>(console, "textBox_ProxyPort").Text = "8888");
                ui.Do(() => Control<Button>(console, "button_TestProxy").PerformClick());
                Assert.True(Ui.Said(ConsoleText.MSG_ProxySucceeeded));

                ui.Do(() =>
                {
                    Control<RadioButton>(console, "radioButton_LitmitSpeed").Checked = true;
                    Control<TextBox>(console, "textBox_DownloadSpeed").Text = string.Empty;
                });
                Assert.False(ok());
                // 20000 is accepted but saved as 10240, so the download speed is capped at 10240.
                ui.Do(() => Control<TextBox>(console, "textBox_DownloadSpeed").Text = "20000");
                Assert.True(ok());
                SettingInfo saved = Saved();
                Assert.Equal(10240, saved.MaxDownloadSpeed);
                Assert.Equal(SettingInfo.ProxyType.Manual, saved.Proxy);
                Assert.Equal(8888, saved.Port);
            }
            // A port emptied before another proxy type is chosen is not read; the saved one stays.
            using (Ui ui = OpenConsole())
            {
                ui.Do(() =>
                {
                    Control<TextBox>(ui.Form, "textBox_ProxyPort").Text = string.Empty;
                    Control<RadioButton>(ui.Form, "radioButton_NoProxy").Checked = true;
                    Control<Button>(ui.Form, "button_OK").PerformClick();
                });
                Assert.Equal(SettingInfo.ProxyType.NoProxy, Saved().Proxy);
                Assert.Equal(8888, Saved().Port);
            }
            Standin.NoSettings();
        }

        [Fact]
        public void AccountTabShowsUsageAndRenamesTheComputer()
        {
            string account = Standin.LinkNewAccount();
            // The 2048-byte file is expected to show as "2 KB" on the account tab, index 1, once
            // GetStorageInfo has run.
            File.WriteAllText(Path.Combine(Standin.Files(account), "used.bin"), new string('x', 2048));
            string code;
            StorageOwner.Current.CreateDeviceID("other", out code);
            using (Ui ui = OpenConsole())
            {
                Form console = ui.Form;
                ui.Do(() => Control<TabControl>(console, "tabControl_ConsolePanel").SelectedIndex = 1);
                StorageOwner.Current.GetStorageInfo();
                Assert.Contains("2 KB", ui.Do(() => Control<Label>(console, "label_StorageSpaceInfo").Text));

                // "PC" and "other" leave the edit dialog open, "other" being a device created
                // above; only "renamed" closes it, and the test closes the open dialog itself for
                // the other two.
                foreach (string name in new[] { "PC", "other", "renamed" })
                {
                    ui.Post(() => Control<Button>(console, "button_EditComputerName").PerformClick());
                    Assert.True(Standin.WaitFor(() => Ui.Open("ComputerNameEditForm") != null));
                    Form edit = Ui.Open("ComputerNameEditForm");
                    edit.Invoke(new Action(() =>
                    {
                        Control<TextBox>(edit, "textBox_ComputerName").Text = name;
                        Control<Button>(edit, "button_Submit").PerformClick();
                    }));
                    bool closed = Standin.WaitFor(() => Ui.Open("ComputerNameEditForm") == null, 3);
                    Assert.Equal(name == "renamed", closed);
                    if (!closed)
                        edit.Invoke(new Action(edit.Close));
                    Assert.True(Standin.WaitFor(() => Ui.Open("ComputerNameEditForm") == null));
                }
                // The console shows the name once the dialog has returned.
                Assert.True(Standin.WaitFor(() => ui.Do(() => Control<TextBox>(console, "textBox_ComputerName").Text) == "renamed"));
                Assert.Equal("renamed", Saved().ComputerName);
                // Deleting the device by its new name succeeds, so the rename reached the
                // account's device list and not just the settings file.
                Assert.True(StorageOwner.Current.DeleteDeviceID("renamed"));
            }
        }

        [Fact]
        public void UnlinkRemovesTheDeviceAndTellsTheProgram()
        {
            Standin.LinkNewAccount();
            bool told = false;
            using (Ui ui = OpenConsole())
            {
                StorageOwner.Current.UnlinkCurrentUser += () => told = true;
                // The unlink handler is called directly with null sender and arguments, and
                // StorageOwner must raise UnlinkCurrentUser for told to become true.
                ui.Do(() => Ui.Call(ui.Form, "linkLabel_Unlink_LinkClicked", null, null));
                Assert.True(told);
            }
            string code;
            // After unlinking, the computer name is free again, so a device with it is created
            // with "0".
            StorageOwner.Current.CreateDeviceID(UserSettings.CurrentSettingInfo.ComputerName, out code);
            Assert.Equal("0", code);
        }

        [Fact]
        public void NewStoragePathAndDriveApplyAtTheNextStart()
        {
            string account = Standin.LinkNewAccount();
            File.WriteAllText(Path.Combine(Standin.Files(account), "kept.txt"), "kept");
            string old = UserSettings.CurrentSettingInfo.LocalDrivePath;
            string moved = Path.Combine(Path.GetDirectoryName(old), "moved");
            Directory.CreateDirectory(Folders.GetWorkingDirectory(old));
            // mine.txt exists only in the local working folder, so finding it under the new path
            // later shows it was moved, not downloaded.
            File.WriteAllText(Path.Combine(Folders.GetWorkingDirectory(old), "mine.txt"), "mine");
            UserSettings.CurrentSettingInfo.LocalDrivePathNew = moved;
            string letter = ResourceCulture.FreeDriveLetters[1];
            UserSettings.CurrentSettingInfo.DriveLetterNew = letter;
            UserSettings.Save(UserSettings.CurrentSettingInfo);

            using (Ui ui = ProgramTests.StartProgram())
            {
                // Starting the program applies the pending path and drive letter: the synced file
                // appears in the new folder, the local file is moved, the old folder is gone, and
                // the saved settings hold the new values.
                Assert.True(Standin.WaitFor(() => File.Exists(Path.Combine(moved, Folders.FOLDER, "kept.txt"))));
                Assert.Equal("mine", File.ReadAllText(Path.Combine(moved, Folders.FOLDER, "mine.txt")));
                Assert.False(Directory.Exists(Path.Combine(old, Folders.FOLDER)));
                Assert.Equal(moved, Saved().LocalDrivePath);
                Assert.Equal(letter, Saved().DriveLetter);
                Assert.True(File.Exists(Path.Combine(Folders.RemoveDirSeperator(letter), "mine.txt")));
            }
        }
    }
}
