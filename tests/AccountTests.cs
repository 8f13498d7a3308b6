/*
 * xUnit tests of StorageOwner against accounts created by Standin: login codes, linking that
 * survives a new instance, the stored password, device names, storage usage, test-server
 * switching, input format rules and the mapping between logical and local paths. Most tests share
 * StorageOwner.Current and the locally stored settings, so the class is placed in the "settings"
 * collection, and several tests unlink at the end to leave no link behind.
 */
using System;
using System.IO;
using ElveLor.Core;
using ElveLor.Settings;
using ElveLor.WebEngine;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which keeps these apart from
    /// ConsoleTests, which uses the same collection and shared state.
    /// </summary>
    [Collection("settings")]
    public class AccountTests
    {
        [Fact]
        public void LoginTakesTheRightPasswordOnly()
        {
            // The storage size given to AddAccount comes back as TotalStorage 5000 after login.
            string account = Standin.AddAccount(5000);
            StorageOwner owner = StorageOwner.Current;
            // "50001" is the rejected-password code, the same one LoginForm reports as an
            // authentication failure.
            Assert.Equal("50001", owner.Login(account, "wrong"));
            Assert.Equal("0", owner.Login(account, Standin.Password));
            Assert.True(owner.IsLogined);
            Assert.Equal(5000, owner.TotalStorage);
            Assert.True(owner.UploadItemFileSizeMax > 0);
        }

        [Fact]
        public void LinkSurvivesARestartUntilUnlinked()
        {
            string account = Standin.AddAccount();
            StorageOwner.Current.Link(account, Standin.Password, "pc");

            // A fresh StorageOwner reads the link from stored settings, so it stands in for a
            // restart, and Login without arguments uses the stored password.
            StorageOwner restarted = new StorageOwner();
            Assert.True(restarted.HasUserLinked);
            Assert.Equal(account, restarted.AccountName);
            Assert.Equal("0", restarted.Login());

            restarted.Unlink(false);
            Assert.False(new StorageOwner().HasUserLinked);
        }

        [Fact]
        public void StoredPasswordDiffersEachTimeAndAnOlderOneStillLogsIn()
        {
            string account = Standin.AddAccount();
            StorageOwner.Current.Link(account, Standin.Password, "pc");
            // Linking twice with the same password stores a different registry value each time,
            // and the newest one still logs in.
            string stored = Utils.GetLocalStringSettingFromRegistry("Password");
            StorageOwner.Current.Link(account, Standin.Password, "pc");
            Assert.NotEqual(stored, Utils.GetLocalStringSettingFromRegistry("Password"));
            Assert.Equal("0", new StorageOwner().Login());

            // "secret" as earlier versions stored it.
            Utils.SaveLocalSettingToRegistry("Password", "rqNgsWzHaM8=");
            Assert.Equal("0", new StorageOwner().Login());
            StorageOwner.Current.Unlink(false);
        }

        [Fact]
        public void ComputerNamesAreOneADevice()
        {
            string account = Standin.AddAccount();
            StorageOwner owner = StorageOwner.Current;
            owner.Login(account, Standin.Password);
            string code;
            // Trace: "office" is created with "0" and again gives "50006"; "home" is then created,
            // so renaming the first to "home" gives "50006" while "laptop" gives "0"; deleting
            // "laptop" succeeds once and then returns false.
            string first = owner.CreateDeviceID("office", out code);
            Assert.Equal("0", code);
            owner.CreateDeviceID("office", out code);
            Assert.Equal("50006", code);
            owner.CreateDeviceID("home", out code);
            Assert.Equal("50006", owner.ChangeDeviceName(first, "home"));
            Assert.Equal("0", owner.ChangeDeviceName(first, "laptop"));
            Assert.True(owner.DeleteDeviceID("laptop"));
            Assert.False(owner.DeleteDeviceID("laptop"));
        }

        [Fact]
        public void StorageInfoFollowsTheServer()
        {
            string account = Standin.AddAccount();
            StorageOwner owner = StorageOwner.Current;
            owner.Login(account, Standin.Password);
            long reported = -1;
            // The handler keeps the used value, so the test checks that GetStorageInfo also raises
            // StorageChanged with the new usage.
            UserStorageChangedHandler handler = (used, total) => reported = used;
            owner.StorageChanged += handler;
            try
            {
                // A 5-byte file put into the account's Standin.Files folder shows up as 5 bytes
                // used after GetStorageInfo.
                File.WriteAllText(Path.Combine(Standin.Files(account), "a.txt"), "12345");
                owner.GetStorageInfo();
                Assert.Equal(5, owner.UsedStorage);
                Assert.Equal(5, reported);
            }
            finally
            {
                owner.StorageChanged -= handler;
            }
        }

        [Fact]
        public void TestAccountsUseTheTestServers()
        {
            // A login with a name IsUAT accepts turns SELRENEXRequest.IsUat on even when it fails,
            // and a later login with a normal account turns it off again.
            Assert.True(CheckInfoFormat.IsUAT("uat_tester"));
            Assert.False(CheckInfoFormat.IsUAT("tester@example.com"));
            string account = Standin.AddAccount();
            StorageOwner.Current.Login("uat_x", "nope");
            Assert.True(SELRENEXRequest.IsUat);
            StorageOwner.Current.Login(account, Standin.Password);
            Assert.False(SELRENEXRequest.IsUat);
        }

        [Fact]
        public void FormatRulesOfTypedValues()
        {
            Assert.True(CheckInfoFormat.IsEmail("ann.lee+x@mail.example.com"));
            Assert.False(CheckInfoFormat.IsEmail("ann@localhost"));
            Assert.False(CheckInfoFormat.IsEmail("ann example.com"));
            Assert.True(CheckInfoFormat.IsIPAdress("192.168.0.255"));
            Assert.False(CheckInfoFormat.IsIPAdress("192.168.0.256"));
            Assert.False(CheckInfoFormat.IsIPAdress("proxy.example"));
            Assert.True(CheckInfoFormat.IsIPPort("65535"));
            // The port range is checked at its edges: 0 and 65536 fail, 65535 passes.
            Assert.False(CheckInfoFormat.IsIPPort("0"));
            Assert.False(CheckInfoFormat.IsIPPort("65536"));
            // 1536 bytes gives "1 KB" with no decimals and no rounding up, while 1610612736 bytes,
            // 1.5 times 1024 cubed, gives "1.50 GB" with two decimals.
            Assert.Equal("1 KB", FileSizeConverter.GetStorageWithUnit(1536, false));
            Assert.Equal("1.50 GB", FileSizeConverter.GetStorageWithUnit(1610612736, false));
        }

        [Fact]
        public void LogicalPathsMapToTheDrive()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // With the current directory set to a fresh temp folder, relative drive paths built
            // from "G" resolve inside it.
            Directory.SetCurrentDirectory(dir);
            UserSettings.CurrentSettingInfo = new SettingInfo { DriveLetter = "G" + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar };
            char sep = Path.DirectorySeparatorChar;

            Assert.Equal("G" + sep + "a" + sep + "b.txt", Utils.GetLocalFullPathFromLogicalPath("/SPACE/CLOUD/a/b.txt"));
            // A full path under "G" maps back to the logical root "/SPACE/CLOUD/"; doubled and
            // trailing separators are dropped, and a path under "H" gives null.
            Assert.Equal("/SPACE/CLOUD/a/b.txt", Utils.GetLogicalPathFromLocalFullPath(Path.Combine(dir, "G", "a", "b.txt")));
            Assert.Equal("/SPACE/CLOUD/a", Utils.GetLogicalPathFromLocalFullPath("G" + sep + sep + "a" + sep));
            Assert.Equal("/SPACE/CLOUD/", Utils.GetLogicalPathFromLocalFullPath("G" + sep));
            Assert.Null(Utils.GetLogicalPathFromLocalFullPath(Path.Combine(dir, "H", "a")));
            // A system folder, the Windows folder or a path under /etc on Unix, is refused as a
            // mapped folder, while a temp subfolder is not.
            Assert.True(Utils.IsMappedFolderSystemFolder(Environment.OSVersion.Platform == PlatformID.Unix ? "/etc/x" : Environment.GetFolderPath(Environment.SpecialFolder.Windows)));
            Assert.False(Utils.IsMappedFolderSystemFolder(dir));
            Assert.True(Utils.IsMappedFolderNull(Path.Combine(dir, "none")));
            Assert.False(Utils.IsMappedFolderNull(Path.GetTempPath()));
        }
    }
}
