/*
 * Starts the program through MainForm and drives it from its tray menu. The tests cover login, the
 * retry after a wrong stored password or a lost network, opening the drive and a web page, the
 * About box, exit and recovery from an expired session. StartProgram, Menu and TrayStatus reach
 * the form's private fields by name, so renaming m_manager, contextMenuStrip1, m_trayIcon or
 * m_notifyIconStatus breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ElveLor.Core;
using ElveLor.Settings;
using ElveLor.UI;
using ElveLor.UI.Langs;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// The program as Program.Main starts it: MainForm with its update check, login, tray and sync.
    /// </summary>
    [Collection("settings")]
    public class ProgramTests
    {
        internal static Ui StartProgram(string arg = "")
        {
            Ui ui = new Ui(() => new MainForm(arg));
            // The program counts as started once its private m_manager field holds a SyncManager;
            // StartProgram returns only after that.
            Assert.True(Standin.WaitFor(() => Ui.Get<SyncManager>(ui.Form, "m_manager") != null));
            return ui;
        }

        internal static ToolStripItemCollection Menu(Ui ui)
        {
            return Ui.Get<ContextMenuStrip>(ui.Form, "contextMenuStrip1").Items;
        }

        internal static string TrayStatus(Ui ui)
        {
            object tray = Ui.Get<object>(ui.Form, "m_trayIcon");
            // The tray object may not exist yet, and null is returned then instead of failing; the
            // status is compared by its ToString text, such as AllFileSynchronized.
            return tray == null ? null : Ui.Get<object>(tray, "m_notifyIconStatus").ToString();
        }

        [Fact]
        public void StartLogsInAndShowsTheTrayWithItsMenu()
        {
            Standin.LinkNewAccount();
            using (Ui ui = StartProgram())
            {
                // Later tests click items by position: 0 opens the drive, 1 the web page, 4 About
                // and 5 Exit. This order is therefore fixed.
                Assert.Equal(new[] { Strings.CM_OpenCloudFile, Strings.CM_LaunchCloudWebUI, Strings.CM_RecentChangedFile, Strings.CM_CloudConsole, Strings.CM_About, Strings.CM_Exit },
                    ui.Do(() => Menu(ui).Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
                Assert.True(ui.Do(() => Menu(ui)[1].Enabled));
                Assert.True(Standin.WaitFor(() => TrayStatus(ui) == "AllFileSynchronized"));
                Assert.Equal("Starting Cloud Storage synchronization...", ui.Do(() =>
                {
                    // The sync-started handler is called directly with SyncEventArgs(false) to
                    // check the tray tooltip text it sets, without waiting for a real sync to
                    // start.
                    Ui.Call(ui.Form, "Manager_SyncStarted", new SyncEventArgs(false));
                    return Ui.Get<NotifyIcon>(Ui.Get<object>(ui.Form, "m_trayIcon"), "m_notifyIcon").Text;
                }));
                Assert.Contains(Desktop.Opened, path => path.EndsWith(UserSettings.CurrentSettingInfo.DriveLetter));
            }
        }

        [Fact]
        public void RejectedStoredPasswordAsksForTheRightOne()
        {
            string account = Standin.LinkNewAccount();
            // Linking again with a different password leaves a stored password the account
            // rejects, so startup must bring up the login window.
            StorageOwner.Current.Link(account, "changed elsewhere", "pc");
            using (Ui ui = new Ui(() => new MainForm(string.Empty)))
            {
                Assert.True(Standin.WaitFor(() => Ui.Open("LoginForm") != null));
                Form login = Ui.Open("LoginForm");
                login.Invoke(new Action(() =>
                {
                    Ui.Get<TextBox>(login, "textBox_Password").Text = Standin.Password;
                    Ui.Get<Button>(login, "button_OK").PerformClick();
                }));
                Assert.True(Standin.WaitFor(() => Ui.Get<SyncManager>(ui.Form, "m_manager") != null));
                Assert.True(Ui.Said(Strings.MSG_LoginFailAuthen));
            }
            // A fresh StorageOwner reads the stored account after the program is gone, so its
            // login result shows whether the password typed in was kept.
            Assert.Equal("0", new StorageOwner().Login());
        }

        [Fact]
        public void OfflineStartRetriesAndAsksForThePasswordInTheProgramsWindows()
        {
            string account = Standin.LinkNewAccount();
            StorageOwner.Current.Link(account, "changed elsewhere", "pc");
            // Not logged in, as at the program's start.
            typeof(StorageOwner).GetField("<SessionID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(StorageOwner.Current, null);
            Ui ui = null;
            // MainForm is created inside the offline block, and the network-error message must
            // appear before the block ends. ui is declared outside the block so the same program
            // keeps running once the network is back.
            Standin.Offline(() =>
            {
                ui = new Ui(() => new MainForm(string.Empty));
                Assert.True(Standin.WaitFor(() => Ui.Said(Strings.MSG_LoginNetworkError)));
            });
            using (ui)
            {
                Assert.True(Standin.WaitFor(() => Ui.Open("LoginForm") != null));
                Form login = Ui.Open("LoginForm");
                // The retry's login window belongs to the thread of the program's other windows.
                Assert.False(ui.Do(() => login.InvokeRequired));
                login.Invoke(new Action(() =>
                {
                    Ui.Get<TextBox>(login, "textBox_Password").Text = Standin.Password;
                    Ui.Get<Button>(login, "button_OK").PerformClick();
                }));
                Assert.True(Standin.WaitFor(() => Ui.Get<SyncManager>(ui.Form, "m_manager") != null));
            }
        }

        [Fact]
        public void CloudDriveShowsTheLocalFolder()
        {
            Standin.LinkNewAccount();
            using (Ui ui = StartProgram())
            {
                ui.Do(() => Menu(ui)[0].PerformClick());
                // The opened path is the drive letter with a separator added; a file written
                // through it must then appear at the synced local path.
                string drive = ElveLor.Configuration.Folders.AppendDirSeperator(UserSettings.CurrentSettingInfo.DriveLetter);
                Assert.Equal(drive, Desktop.Opened.Last());
                File.WriteAllText(Path.Combine(drive, "through-the-drive.txt"), "x");
                Assert.True(File.Exists(RunningSync.Local("through-the-drive.txt")));
            }
        }

        [Fact]
        public void WebPagesOpenSignedIn()
        {
            string account = Standin.LinkNewAccount();
            using (Ui ui = StartProgram())
            {
                ui.Do(() => Menu(ui)[1].PerformClick());
                // The web menu item opens an address holding validatepcclient. Downloading that
                // address must return a page naming the account, so the link signs the user in.
                Assert.True(Standin.WaitFor(() => Desktop.Opened.Any(u => u.Contains("validatepcclient"))));
                string page = new WebClient().DownloadString(Desktop.Opened.Last(u => u.Contains("validatepcclient")));
                Assert.Contains(account, page);
            }
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            Standin.LinkNewAccount();
            using (Ui ui = StartProgram())
            {
                // The click is posted and not awaited; the About window is then read and closed
                // through its own Invoke.
                ui.Post(() => Menu(ui)[4].PerformClick());
                Assert.True(Standin.WaitFor(() => Ui.Open("AboutBox") != null));
                Form about = Ui.Open("AboutBox");
                string version = (string)about.Invoke(new Func<string>(() => Ui.Get<Label>(about, "label_Version").Text));
                about.Invoke(new Action(about.Close));
                // The version label must read the AboutBox_Version format filled with MainForm's
                // assembly version.
                Assert.Equal(string.Format(Strings.AboutBox_Version, typeof(MainForm).Assembly.GetName().Version), version);
            }
        }

        [Fact]
        public void ExitStopsSyncAndEnds()
        {
            Standin.LinkNewAccount();
            using (Ui ui = StartProgram())
            {
                bool stopped = false;
                // The handler is attached before Exit is clicked so that a stop raised during
                // shutdown is not missed.
                ui.Do(() => Ui.Get<SyncManager>(ui.Form, "m_manager").SyncStopped += args => stopped = true);
                ui.Post(() => Menu(ui)[5].PerformClick());
                Assert.True(Standin.WaitFor(() => !ui.Running));
                Assert.True(stopped);
                Assert.True(Ui.Said(Strings.MSG_AppQuit));
            }
        }

        [Fact]
        public void LostSessionLogsInAgainAndResumes()
        {
            Standin.LinkNewAccount();
            using (Ui ui = StartProgram())
            {
                Assert.True(Standin.WaitFor(() => TrayStatus(ui) == "AllFileSynchronized"));
                // The session id is overwritten only after sync has settled. The test then expects
                // a completed sync and a different session id, so the client must log in again by
                // itself.
                typeof(StorageOwner).GetField("<SessionID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(StorageOwner.Current, "expired");
                SyncManager manager = Ui.Get<SyncManager>(ui.Form, "m_manager");
                bool resumed = false;
                manager.SyncCompleted += args => resumed = true;

                // The private periodic check on m_syncTree is called directly instead of waiting
                // for its schedule.
                Ui.Call(Ui.Get<object>(manager, "m_syncTree"), "PeriodicallyCheck");

                Assert.True(Standin.WaitFor(() => resumed && StorageOwner.Current.SessionID != "expired"));
            }
        }
    }
}
