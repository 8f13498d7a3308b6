using System;
using System.IO;
using System.Threading;
using ElveLor.Configuration;
using ElveLor.Core;
using ElveLor.Settings;

namespace CloudStorage.Tests
{
    /// <summary>
    /// The server stand-in that .ci/run starts (stubs/setup): new accounts and their files on its
    /// side.
    /// </summary>
    static class Standin
    {
        public const string Password = "secret";

        public static string Data
        {
            get { return Environment.GetEnvironmentVariable("CLOUD_STANDIN_DATA") ?? "/var/lib/cloud-standin"; }
        }

        public static string AddAccount(long quota = 1L << 30)
        {
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            File.AppendAllText(Path.Combine(Data, "accounts.txt"), name + " " + Password + " " + quota + "\n");
            return name;
        }

        /// <summary>
        /// The account's /SPACE/CLOUD/ folder on the server's disk.
        /// </summary>
        public static string Files(string account)
        {
            return Directory.CreateDirectory(Path.Combine(Data, "accounts", account, "files")).FullName;
        }

        /// <summary>
        /// Stops the stand-in (stubs/setup stop) for the action, then starts it again.
        /// </summary>
        public static void Offline(Action action)
        {
            Setup("stop");
            try
            {
                action();
            }
            finally
            {
                Setup(string.Empty);
            }
        }

        private static void Setup(string verb)
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "setup");
            using (System.Diagnostics.Process setup = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash", "'" + script + "' " + verb) { UseShellExecute = false }))
                setup.WaitForExit();
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 40)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(200);
            }
            return condition();
        }

        /// <summary>
        /// A new account, logged in and linked, with settings for a fresh local folder, and the
        /// working directory in a fresh folder where the drive stand-in puts its drive.
        /// </summary>
        public static string LinkNewAccount(long quota = 1L << 30)
        {
            return Link(AddAccount(quota));
        }

        /// <summary>
        /// Links the account as LinkNewAccount does, with a fresh local folder.
        /// </summary>
        public static string Link(string account)
        {
            string home = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "local"));
            Directory.SetCurrentDirectory(home);

            StorageOwner.Current.Unlink(false);
            Assert("0", StorageOwner.Current.Login(account, Password));
            StorageOwner.Current.Link(account, Password, "pc");
            string code;
            UserSettings.CurrentSettingInfo = new SettingInfo
            {
                DeviceID = StorageOwner.Current.CreateDeviceID("pc", out code),
                ComputerName = "pc",
                LocalDrivePath = Path.Combine(home, "local"),
                LocalDrivePathNew = Path.Combine(home, "local"),
                DriveLetter = ResourceCulture.FreeDriveLetters[0],
                DriveLetterNew = ResourceCulture.FreeDriveLetters[0],
                IsFileSynchronization = true,
            };
            UserSettings.IsSettingsFileExists(StorageOwner.Current.ApplicationSettingsDirectory);
            UserSettings.Save(UserSettings.CurrentSettingInfo);
            return account;
        }

        /// <summary>
        /// Settings as before a first start. The drive stays set: a sync of an earlier test may
        /// still be writing its last changes.
        /// </summary>
        public static void NoSettings()
        {
            UserSettings.CurrentSettingInfo = new SettingInfo { DriveLetter = ResourceCulture.FreeDriveLetters[0] };
        }

        private static void Assert(string expected, string actual)
        {
            if (expected != actual)
                throw new InvalidOperationException("login gave " + actual);
        }
    }
}
