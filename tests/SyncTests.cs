/*
 * Exercises two-way sync end to end. Each test links a fresh account through Standin, lays out
 * files in the server folder or the local folder, starts a RunningSync and polls with
 * Standin.WaitFor until the other side matches. Disposing one RunningSync stops its manager and
 * quits the drive, so creating another restarts sync from the saved state. Some tests reach into
 * the manager's tree, adapter and controllers to run a change check or a server delete at a chosen
 * moment. All tests share UserSettings.CurrentSettingInfo.
 */
using System;
using System.IO;
using ElveLor.Configuration;
using ElveLor.Core;
using ElveLor.Core.Controllers;
using ElveLor.Core.Hierachy;
using ElveLor.Settings;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// Sync as MainForm starts it: the drive, then a SyncManager.
    /// </summary>
    sealed class RunningSync : IDisposable
    {
        public readonly DriveManager Drive = new DriveManager();
        public readonly SyncManager Manager = new SyncManager(2);
        /// <summary>
        /// Counts SyncCompleted events. Tests compare it with 0 and with 1 to tell the first
        /// completed sync from a later one.
        /// </summary>
        public int Completed;
        /// <summary>
        /// Set true by every SyncStopped event and cleared only in Dispose, so after a test stops
        /// the manager itself it stays true.
        /// </summary>
        public bool Stopped;
        /// <summary>
        /// Holds the logical paths of completed tasks, such as /SPACE/CLOUD/docs/b.txt. Each add
        /// takes a lock on the list, since the event may be raised away from the test thread.
        /// </summary>
        public readonly System.Collections.Generic.List<string> Tasks = new System.Collections.Generic.List<string>();

        /// <summary>
        /// The handlers are attached before Sync is called so that no event of the first sync is
        /// missed. The constructor returns only after the manager's sync thread has ended.
        /// </summary>
        public RunningSync()
        {
            Drive.CreateDrive();
            Manager.SyncCompleted += args => Completed++;
            Manager.SyncStopped += args => Stopped = true;
            Manager.TaskCompleted += args => { lock (Tasks) Tasks.Add(args.LogicalPath); };
            Manager.Sync();
            // The local folder is watched once the sync thread has built the tree.
            Standin.WaitFor(() => !Ui.Get<System.Threading.Thread>(Manager, "m_syncThread").IsAlive);
        }

        /// <summary>
        /// Reads LocalDrivePath from the current settings on every call, so it follows whichever
        /// account was linked last. It can be used before any RunningSync exists, as LocalFilesGoUp
        /// does. Relative paths with forward slashes, such as docs/b.txt, go to Path.Combine
        /// unchanged.
        /// </summary>
        public static string Local(string relative)
        {
            return Path.Combine(Folders.GetWorkingDirectory(UserSettings.CurrentSettingInfo.LocalDrivePath), relative);
        }

        public void Dispose()
        {
            // Cleared first so that the wait below ends on the event of this Stop, not on one
            // raised earlier, as in StopDuringStopThenResumeLeavesOneSync.
            Stopped = false;
            Manager.Stop();
            Standin.WaitFor(() => Stopped, 30);
            // The drive is quit only after the wait for the manager's stop has returned.
            Drive.Quit();
        }
    }

    /// <summary>
    /// xUnit runs the test classes in the settings collection one at a time. That matters here
    /// because all of them change UserSettings.CurrentSettingInfo and use the same local folder.
    /// </summary>
    [Collection("settings")]
    public class SyncTests
    {
        /// <summary>
        /// Needs an exact match. An IOException, for example while the file is still in use, counts
        /// as no match, so a polling WaitFor simply tries again.
        /// </summary>
        static bool HasText(string path, string text)
        {
            try { return File.Exists(path) && File.ReadAllText(path) == text; }
            catch (IOException) { return false; }
        }

        /// <summary>
        /// Like HasText, but only needs the text somewhere in the file. It is used to find one
        /// attribute run in the saved tree XML.
        /// </summary>
        static bool Holds(string path, string text)
        {
            try { return File.Exists(path) && File.ReadAllText(path).Contains(text); }
            catch (IOException) { return false; }
        }

        /// <summary>
        /// Server files, a nested file and an empty folder must all appear locally. The Tasks check
        /// shows that server paths are reported under the /SPACE/CLOUD prefix.
        /// </summary>
        [Fact]
        public void ServerFilesComeDown()
        {
            string server = Standin.Files(Standin.LinkNewAccount());
            Directory.CreateDirectory(Path.Combine(server, "docs", "empty"));
            File.WriteAllText(Path.Combine(server, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(server, "docs", "b.txt"), "beta");

            using (RunningSync sync = new RunningSync())
            {
                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local("a.txt"), "alpha") && HasText(RunningSync.Local("docs/b.txt"), "beta")
                    && Directory.Exists(RunningSync.Local("docs/empty"))));
                Assert.True(Standin.WaitFor(() => sync.Completed > 0));
                Assert.Contains("/SPACE/CLOUD/docs/b.txt", sync.Tasks);
            }
        }

        /// <summary>
        /// Checks uploads in three cases: a file written before sync starts, files made while it
        /// runs, and deletes plus an empty folder made while sync is stopped. The second
        /// RunningSync must carry that last case to the server.
        /// </summary>
        [Fact]
        public void LocalFilesGoUp()
        {
            string server = Standin.Files(Standin.LinkNewAccount());
            Directory.CreateDirectory(RunningSync.Local("before"));
            File.WriteAllText(RunningSync.Local("before/old.txt"), "written while stopped");

            using (RunningSync sync = new RunningSync())
            {
                Assert.True(Standin.WaitFor(() => sync.Completed > 0));
                Directory.CreateDirectory(RunningSync.Local("new"));
                File.WriteAllText(RunningSync.Local("new/x.txt"), "x");
                File.WriteAllText(RunningSync.Local("y.txt"), "y");

                Assert.True(Standin.WaitFor(() => HasText(Path.Combine(server, "before", "old.txt"), "written while stopped")
                    && HasText(Path.Combine(server, "new", "x.txt"), "x") && HasText(Path.Combine(server, "y.txt"), "y")));
                // The next start reads the tree as last saved.
                string saved = (string)Ui.Call(Ui.Get<SyncTreeDB>(Ui.Get<SyncTree>(sync.Manager, "m_syncTree"), "m_db"), "GetFileXML");
                // For both uploaded files the name, IsFile and State must appear in that order.
                // WaitFor is used because the XML may be saved after the upload has ended.
                Assert.True(Standin.WaitFor(() => Holds(saved, "y.txt\" IsFile=\"True\" State=\"SyncCompleted") && Holds(saved, "x.txt\" IsFile=\"True\" State=\"SyncCompleted")));
            }

            // Deletes and a new empty folder made while stopped reach the server at the next start.
            File.Delete(RunningSync.Local("y.txt"));
            // The recursive delete takes new/x.txt with its folder, so the server must lose both.
            Directory.Delete(RunningSync.Local("new"), true);
            Directory.CreateDirectory(RunningSync.Local("emptyoff"));
            using (RunningSync sync = new RunningSync())
                Assert.True(Standin.WaitFor(() => !File.Exists(Path.Combine(server, "y.txt")) && !Directory.Exists(Path.Combine(server, "new"))
                    && Directory.Exists(Path.Combine(server, "emptyoff"))));
        }

        /// <summary>
        /// An upload limit comes from uploadlimit.txt and a figure is passed to LinkNewAccount. The
        /// 120 characters of big.bin are above the 100 in the limit file, while each 90-character
        /// file is below it. The two 90-character files together make 180, above the 150 passed in.
        /// </summary>
        [Fact]
        public void UploadsPastTheLimitsAreReported()
        {
            string limit = Path.Combine(Standin.Data, "uploadlimit.txt");
            File.WriteAllText(limit, "100");
            System.Collections.Generic.List<NotificationCode> notices = new System.Collections.Generic.List<NotificationCode>();
            // The list is locked both where the handler fills it and where the wait reads it.
            NotificationCenter.NotificationHandler handler = n => { lock (notices) notices.Add(n.Code); };
            // Every listener hears a notice, not only a single one.
            bool heardToo = false;
            NotificationCenter.NotificationHandler also = n => heardToo = true;
            NotificationCenter.DefaultCenter.NotificationReceived += handler;
            NotificationCenter.DefaultCenter.NotificationReceived += also;
            try
            {
                Standin.LinkNewAccount(150);
                using (RunningSync sync = new RunningSync())
                {
                    Assert.True(Standin.WaitFor(() => sync.Completed > 0));
                    File.WriteAllText(RunningSync.Local("big.bin"), new string('x', 120));
                    File.WriteAllText(RunningSync.Local("a.bin"), new string('x', 90));
                    File.WriteAllText(RunningSync.Local("b.bin"), new string('x', 90));
                    Assert.True(Standin.WaitFor(() => { lock (notices) return notices.Contains(NotificationCode.FileSizeExcceedMaxServerLimit) && notices.Contains(NotificationCode.TotalFileExceedQuota) && heardToo; }));
                }
            }
            finally
            {
                // The default center and the limit file outlive this test, so both handlers are
                // removed and the file is deleted even when an assertion fails.
                NotificationCenter.DefaultCenter.NotificationReceived -= handler;
                NotificationCenter.DefaultCenter.NotificationReceived -= also;
                File.Delete(limit);
            }
        }

        /// <summary>
        /// First, a folder deleted here during a running sync must be gone on both sides once a
        /// change check has finished. Then the test sets up a race by hand. With the local monitor
        /// stopped, nest is deleted here without sync noticing, its server delete is only prepared,
        /// and LastSynchTime is moved back so that CalculateChanges still finds nest on the server.
        /// </summary>
        [Fact]
        public void FolderDeletedWhileRunningStaysDeleted()
        {
            string server = Standin.Files(Standin.LinkNewAccount());
            Directory.CreateDirectory(Path.Combine(server, "gone"));
            Directory.CreateDirectory(Path.Combine(server, "nest", "a"));
            // Twelve files, f0.txt to f11.txt, give the first sync several tasks. The wait below
            // looks for f11.txt holding f11.
            for (int n = 0; n < 12; n++)
                File.WriteAllText(Path.Combine(server, "f" + n + ".txt"), "f" + n);

            using (RunningSync sync = new RunningSync())
            {
                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local("f11.txt"), "f11") && Directory.Exists(RunningSync.Local("gone"))
                    && Directory.Exists(RunningSync.Local("nest/a")) && sync.Completed > 0));
                Directory.Delete(RunningSync.Local("gone"));

                // The change check that follows a folder delete saves its time once it ran through.
                Assert.True(Standin.WaitFor(() => !string.IsNullOrEmpty(UserSettings.CurrentSettingInfo.LastSynchTime)));
                // The wait above ends as soon as LastSynchTime holds any value, and both sides
                // must then lack the folder.
                Assert.False(Directory.Exists(Path.Combine(server, "gone")));
                Assert.False(Directory.Exists(RunningSync.Local("gone")));

                // A change check that still lists a folder deleted here, whose delete on the server
                // waits, does not make it again; once the delete is done its nodes leave the tree.
                SyncTree tree = Ui.Get<SyncTree>(sync.Manager, "m_syncTree");
                SyncNodeAdapter adapter = Ui.Get<SyncNodeAdapter>(tree, "m_nodeAdapter");
                // Stopping the monitor means the delete of nest below raises no local event, so
                // the server delete stays pending.
                Ui.Get<LocalFileMonitor>(tree, "m_localFileMonitor").Stop();
                Directory.Delete(RunningSync.Local("nest"), true);
                adapter.PrepareDeleteServer("/SPACE/CLOUD/nest");
                // Sets a time five minutes back, in the 17-digit year-to-millisecond form the
                // tests write, so the check covers a span in which nest still exists on the
                // server.
                UserSettings.CurrentSettingInfo.LastSynchTime = DateTime.Now.AddMinutes(-5).ToString("yyyyMMddHHmmssfff");
                ServerController controller = Ui.Get<ServerController>(sync.Manager, "m_serverController");
                // Runs the change check directly on the test thread. The assertion after it
                // requires that nest was not made again here.
                Ui.Call(controller, "CalculateChanges");
                Assert.False(Directory.Exists(RunningSync.Local("nest")));

                // Queues the server delete that PrepareDeleteServer prepared. The wait then needs
                // the server folder gone, no node left for nest and every node completed.
                controller.Add(new SyncFileInfo { LogicalPath = "/SPACE/CLOUD/nest", MediaType = MediaType.Folder }, SyncAction.DeleteServer);
                Assert.True(Standin.WaitFor(() => !Directory.Exists(Path.Combine(server, "nest")) && adapter.GetNode("/SPACE/CLOUD/nest") == null && adapter.AreAllCompleted));
            }
        }

        /// <summary>
        /// Local edits made since the last check must survive a check that reports one file deleted
        /// and the other changed on the server. Both edits are 120 characters, above the 100 in
        /// uploadlimit.txt, so neither goes up and they exist only here when the check runs.
        /// </summary>
        [Fact]
        public void LocalChangesSinceTheLastCheckAreKept()
        {
            string limit = Path.Combine(Standin.Data, "uploadlimit.txt");
            File.WriteAllText(limit, "100");
            try
            {
                string server = Standin.Files(Standin.LinkNewAccount());
                File.WriteAllText(Path.Combine(server, "gone.txt"), "server");
                File.WriteAllText(Path.Combine(server, "changed.txt"), "server");
                using (RunningSync sync = new RunningSync())
                {
                    Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local("gone.txt"), "server") && HasText(RunningSync.Local("changed.txt"), "server") && sync.Completed > 0));
                    // The last check was a while ago; since then both files changed here (too large
                    // to go up) and on the server.
                    string checkedAt = UserSettings.CurrentSettingInfo.LastSynchTime = DateTime.Now.AddMinutes(-5).ToString("yyyyMMddHHmmssfff");
                    string mine = new string('x', 120);
                    File.WriteAllText(RunningSync.Local("gone.txt"), mine);
                    File.WriteAllText(RunningSync.Local("changed.txt"), mine);
                    File.Delete(Path.Combine(server, "gone.txt"));
                    File.WriteAllText(Path.Combine(server, "changed.txt"), "changed on the server");

                    // A new folder makes the server controller check the server's changes.
                    Directory.CreateDirectory(RunningSync.Local("new"));
                    // checkedAt holds the same string that was written into the setting, so the
                    // wait ends once a later check has stored a new time.
                    Assert.True(Standin.WaitFor(() => UserSettings.CurrentSettingInfo.LastSynchTime != checkedAt));
                    // Both files keep the local text: gone.txt is not deleted here and changed.txt
                    // is not replaced by the server's version.
                    Assert.True(HasText(RunningSync.Local("gone.txt"), mine) && HasText(RunningSync.Local("changed.txt"), mine));
                }
            }
            finally
            {
                File.Delete(limit);
            }
        }

        /// <summary>
        /// A local file named same clashes with a server folder named same. The test passes only if
        /// zz, a second server folder, still comes down.
        /// </summary>
        [Fact]
        public void ServerFolderNamedLikeALocalFileHoldsUpNoOtherFolder()
        {
            string server = Standin.Files(Standin.LinkNewAccount());
            Directory.CreateDirectory(Path.Combine(server, "same"));
            Directory.CreateDirectory(Path.Combine(server, "zz"));
            File.WriteAllText(RunningSync.Local("same"), "a file here");
            using (RunningSync sync = new RunningSync())
                Assert.True(Standin.WaitFor(() => Directory.Exists(RunningSync.Local("zz"))));
        }

        [Fact]
        public void FileOverTwoGigabytesComesDownWithTheOthers()
        {
            // 8L << 30 is 8,589,934,592, passed to LinkNewAccount.
            string server = Standin.Files(Standin.LinkNewAccount(8L << 30));
            // 5L << 29 is 5 × 536,870,912 = 2,684,354,560 bytes, above the 2,147,483,648 that a
            // signed 32-bit count reaches.
            using (FileStream big = File.Create(Path.Combine(server, "big.bin")))
                big.SetLength(5L << 29);
            File.WriteAllText(Path.Combine(server, "small.txt"), "small");
            // The partial download of big.bin is expected in the temp folder, under the name that
            // EncryptString.GetStringMD5 gives for the logical path /SPACE/CLOUD/big.bin.
            string part = Path.Combine(UserSettings.TempFolderPath, EncryptString.GetStringMD5("/SPACE/CLOUD/big.bin"));
            using (RunningSync sync = new RunningSync())
                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local("small.txt"), "small") && File.Exists(part) && new FileInfo(part).Length > 0));

            // Cut short by a stop, the download goes on at the next start; its empty file stays here.
            long cut = new FileInfo(part).Length;
            // cut is the size reached before the first stop. The second start must grow the same
            // file past it.
            using (RunningSync sync = new RunningSync())
                Assert.True(Standin.WaitFor(() => File.Exists(part) && new FileInfo(part).Length > cut));
            // The server's copy keeps its full length.
            Assert.Equal(5L << 29, new FileInfo(Path.Combine(server, "big.bin")).Length);
        }

        /// <summary>
        /// Stop and Start are called back to back on the upload controller, and a file written
        /// afterwards must still reach the server.
        /// </summary>
        [Fact]
        public void UploadsGoOnWhenStartedRightAfterAStop()
        {
            string server = Standin.Files(Standin.LinkNewAccount());
            using (RunningSync sync = new RunningSync())
            {
                Assert.True(Standin.WaitFor(() => sync.Completed > 0));
                // A resume soon after a pause reaches the controller while its worker still runs.
                ElveLor.Core.Controllers.IController upload = Ui.Get<ElveLor.Core.Controllers.IController>(sync.Manager, "m_uploadController");
                upload.Stop();
                upload.Start();
                File.WriteAllText(RunningSync.Local("late.txt"), "late");
                Assert.True(Standin.WaitFor(() => HasText(Path.Combine(server, "late.txt"), "late")));
            }
        }

        /// <summary>
        /// Two Stop calls, then Resume, must leave one working sync. Completed above 1 marks the
        /// sync after the resume, and a later server change must still come down.
        /// </summary>
        [Fact]
        public void StopDuringStopThenResumeLeavesOneSync()
        {
            string server = Standin.Files(Standin.LinkNewAccount());
            File.WriteAllText(Path.Combine(server, "s.txt"), "first");
            using (RunningSync sync = new RunningSync())
            {
                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local("s.txt"), "first") && sync.Completed > 0));
                sync.Manager.Stop();
                sync.Manager.Stop();
                Assert.True(Standin.WaitFor(() => sync.Stopped));
                sync.Manager.Resume();
                Assert.True(Standin.WaitFor(() => sync.Completed > 1));

                File.WriteAllText(Path.Combine(server, "s.txt"), "second");
                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local("s.txt"), "second")));
            }
        }

        /// <summary>
        /// Unlinking and then linking the same account must bring every file down again and leave
        /// the server copies in place.
        /// </summary>
        [Fact]
        public void LinkedAgainAfterUnlinkEverythingComesDown()
        {
            string account = Standin.LinkNewAccount();
            string server = Standin.Files(account);
            Directory.CreateDirectory(Path.Combine(server, "docs"));
            File.WriteAllText(Path.Combine(server, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(server, "docs", "b.txt"), "beta");
            using (RunningSync sync = new RunningSync())
                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local(Path.Combine("docs", "b.txt")), "beta") && HasText(RunningSync.Local("a.txt"), "alpha")));
            // The first RunningSync is already disposed here, so the unlink happens while sync is
            // stopped.
            StorageOwner.Current.Unlink(false);

            Standin.Link(account);
            using (RunningSync sync = new RunningSync())
                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local(Path.Combine("docs", "b.txt")), "beta") && HasText(RunningSync.Local("a.txt"), "alpha")));
            Assert.True(File.Exists(Path.Combine(server, "a.txt")) && File.Exists(Path.Combine(server, "docs", "b.txt")));
        }

        [Fact]
        public void ChangesFollowOnBothSides()
        {
            string server = Standin.Files(Standin.LinkNewAccount());
            // Each file holds its own name as its text. Finding l2.txt inside l2-renamed.txt on
            // the server therefore shows the content came across with the rename.
            foreach (string name in new[] { "s1.txt", "s2.txt", "l1.txt", "l2.txt", "l3.txt" })
                File.WriteAllText(Path.Combine(server, name), name);

            using (RunningSync sync = new RunningSync())
            {
                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local("l3.txt"), "l3.txt") && sync.Completed > 0));

                File.WriteAllText(Path.Combine(server, "s1.txt"), "changed on the server");
                File.Delete(Path.Combine(server, "s2.txt"));
                File.WriteAllText(RunningSync.Local("l1.txt"), "changed here");
                File.Move(RunningSync.Local("l2.txt"), RunningSync.Local("l2-renamed.txt"));
                File.Delete(RunningSync.Local("l3.txt"));

                Assert.True(Standin.WaitFor(() => HasText(RunningSync.Local("s1.txt"), "changed on the server") && !File.Exists(RunningSync.Local("s2.txt"))
                    && HasText(Path.Combine(server, "l1.txt"), "changed here") && HasText(Path.Combine(server, "l2-renamed.txt"), "l2.txt")
                    && !File.Exists(Path.Combine(server, "l2.txt")) && !File.Exists(Path.Combine(server, "l3.txt"))));
                // The old path of the renamed file is reported as a completed task.
                Assert.Contains("/SPACE/CLOUD/l2.txt", sync.Tasks);
            }
        }

        /// <summary>
        /// A directory at the drive's place makes CreateDrive throw IXBEFENException. Once that
        /// directory is removed, CreateDrive succeeds, and a file written in the local folder can
        /// be read through that place.
        /// </summary>
        [Fact]
        public void DriveIsMadeOnceItsPlaceIsFree()
        {
            Standin.LinkNewAccount();
            // The place is DriveLetter with its separator removed and trailing slashes trimmed,
            // then made absolute.
            string link = Path.GetFullPath(Folders.RemoveDirSeperator(UserSettings.CurrentSettingInfo.DriveLetter).TrimEnd('/'));
            File.WriteAllText(RunningSync.Local("seen.txt"), "seen");
            DriveManager drive = new DriveManager();
            Directory.CreateDirectory(link);
            Assert.Throws<IXBEFENException>(() => drive.CreateDrive());

            Directory.Delete(link);
            drive.CreateDrive();
            Assert.True(HasText(Path.Combine(link, "seen.txt"), "seen"));
            drive.Quit();
        }
    }
}
