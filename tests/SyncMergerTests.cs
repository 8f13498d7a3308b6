/*
 * Checks SyncMerger's decision for each file, made by comparing the local copy, the server's entry
 * and the version last synced. It also checks SyncNodeAdapter's rules for renames and folder
 * state. Each test gets a fresh temp directory whose M folder is the local drive, and a tree
 * rooted at /SPACE/CLOUD/. Synced records files there as already in step, and Pending adds work
 * still to do. Merge runs the merger over that tree and returns its actions by file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElveLor.Core;
using ElveLor.Core.Hierachy;
using ElveLor.Settings;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// The merge rules against a tree that remembers the last synced version of each file.
    /// </summary>
    [Collection("settings")]
    public class SyncMergerTests
    {
        /// <summary>
        /// A hash used as a last synced or server version where the content itself does not matter.
        /// </summary>
        const string Old = "11111111111111111111111111111111";
        readonly SyncNodeAdapter adapter = new SyncNodeAdapter(new SyncNode("/SPACE/CLOUD/", false, null));
        readonly SyncTreeDB db = new SyncTreeDB();
        readonly string drive;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own directory, tree and
        /// database; the current directory and current settings are process-wide and are set again
        /// here.
        /// </summary>
        public SyncMergerTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "M"));
            Directory.SetCurrentDirectory(dir);
            UserSettings.CurrentSettingInfo = new SettingInfo { DriveLetter = "M" + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar };
            drive = Path.Combine(dir, "M");
            db.Adapter = adapter;
        }

        void Synced(string name, string md5)
        {
            // Marking the node completed after setting LastSyncVersion leaves it as a file already
            // in step at that hash.
            SyncNode node = adapter.AddNode(new SyncFileInfo { LogicalPath = "/SPACE/CLOUD/" + name, MediaType = MediaType.File }, SyncAction.Unknown);
            node.LastSyncVersion = new SyncVersion(md5, "20260101000000000");
            adapter.Update(node, TaskState.SyncCompleted, SyncAction.Unknown);
        }

        string Local(string name, string text)
        {
            File.WriteAllText(Path.Combine(drive, name), text);
            // Returns the MD5 of what was written, so tests can make a server or last synced
            // version match the local file.
            return EncryptString.GetFileMD5(Path.Combine(drive, name));
        }

        static ServerFileInfo OnServer(string name, string md5)
        {
            return new ServerFileInfo { LogicalPath = "/SPACE/CLOUD/" + name, Name = name, MediaType = MediaType.File, FileTotalLength = 3, Version = new SyncVersion(md5, "20260102000000000") };
        }

        Dictionary<string, SyncAction> Merge(List<ServerFileInfo> updated, List<ServerFileInfo> deleted)
        {
            ServerUpdate su = new ServerUpdate { UpdatedFiles = updated, DeletedFiles = deleted };
            // Results are keyed by file name alone, so names within one merge's actions must be
            // unique.
            return new SyncMerger(null).Merge(db, drive + Path.DirectorySeparatorChar, su).ToDictionary(a => a.Key.Name, a => a.Value);
        }

        [Fact]
        public void NewOnOneSideIsCopiedToTheOther()
        {
            Local("local.txt", "abc");
            Dictionary<string, SyncAction> actions = Merge(new List<ServerFileInfo> { OnServer("server.txt", Old) }, null);

            Assert.Equal(SyncAction.Download, actions["server.txt"]);
            // A download leaves the server's hash in NextVersion as the version the node is to
            // reach.
            Assert.Equal(Old, adapter.GetNode("/SPACE/CLOUD/server.txt").NextVersion.HashValue);
            Assert.Equal(SyncAction.Upload, actions["local.txt"]);
            Assert.False(adapter.AreAllCompleted);
        }

        [Fact]
        public void ChangesWinOverTheLastSyncedVersion()
        {
            Synced("here.txt", Old);
            Synced("there.txt", Old);
            Synced("both.txt", Old);
            Synced("same.txt", Old);
            Local("here.txt", "changed here");
            // there.txt's last synced version is set to its local content, so only the server side
            // differs from it.
            adapter.GetNode("/SPACE/CLOUD/there.txt").LastSyncVersion = new SyncVersion(Local("there.txt", "unchanged"), "20260101000000000");
            Local("both.txt", "changed here too");
            string same = Local("same.txt", "same");

            Dictionary<string, SyncAction> actions = Merge(new List<ServerFileInfo>
            {
                OnServer("here.txt", Old), OnServer("there.txt", "22222222222222222222222222222222"),
                OnServer("both.txt", "33333333333333333333333333333333"), OnServer("same.txt", same),
            }, new List<ServerFileInfo>());

            // here.txt changed only locally, so it is uploaded, and there.txt changed only on the
            // server, so it is downloaded. both.txt changed on each side, and the local copy wins
            // with an upload.
            Assert.Equal(SyncAction.Upload, actions["here.txt"]);
            Assert.Equal(SyncAction.Download, actions["there.txt"]);
            Assert.Equal(SyncAction.Upload, actions["both.txt"]);
            // same.txt changed to identical content on both sides, so no action is made and its
            // last synced hash moves to that content.
            Assert.False(actions.ContainsKey("same.txt"));
            Assert.Equal(same, adapter.GetNode("/SPACE/CLOUD/same.txt").LastSyncVersion.HashValue);
        }

        [Fact]
        public void DeletesFollowUnlessTheOtherSideChanged()
        {
            string kept = Local("gone-there.txt", "kept");
            Synced("gone-there.txt", kept);
            Synced("gone-here.txt", Old);
            Synced("changed-here.txt", Old);
            Local("changed-here.txt", "changed after");

            Dictionary<string, SyncAction> actions = Merge(new List<ServerFileInfo> { OnServer("gone-here.txt", Old) },
                new List<ServerFileInfo> { OnServer("gone-there.txt", kept), OnServer("changed-here.txt", Old) });

            // gone-there.txt was deleted on the server and is unchanged locally, so it is deleted
            // locally. gone-here.txt was never written locally but is still on the server, so it
            // is deleted there. changed-here.txt was deleted on the server after a local change,
            // so it is uploaded.
            Assert.Equal(SyncAction.DeleteLocal, actions["gone-there.txt"]);
            Assert.Equal(SyncAction.DeleteServer, actions["gone-here.txt"]);
            Assert.Equal(SyncAction.Upload, actions["changed-here.txt"]);
        }

        SyncNode Node(string name)
        {
            return adapter.GetNode("/SPACE/CLOUD/" + name);
        }

        SyncNode Pending(string name)
        {
            return adapter.AddNode(new SyncFileInfo { LogicalPath = "/SPACE/CLOUD/" + name, MediaType = MediaType.File }, SyncAction.Upload);
        }

        [Fact]
        public void AFolderDeletedOnOneSideTakesAllItHolds()
        {
            foreach (string name in new[] { "there/s1/a.txt", "there/s2/b.txt", "here/s1/a.txt", "here/s2/b.txt" })
                Synced(name, Old);
            Directory.CreateDirectory(Path.Combine(drive, "there", "s1"));
            Directory.CreateDirectory(Path.Combine(drive, "there", "s2"));

            // Only the there folder is reported deleted; here has no local folder at all, so
            // everything under it is deleted on the server instead.
            Merge(new List<ServerFileInfo>(), new List<ServerFileInfo> { new ServerFileInfo { LogicalPath = "/SPACE/CLOUD/there", Name = "there", MediaType = MediaType.Folder } });

            foreach (string name in new[] { "there/s1", "there/s1/a.txt", "there/s2/b.txt" })
                Assert.Equal(SyncAction.DeleteLocal, Node(name).Action);
            foreach (string name in new[] { "here/s1", "here/s1/a.txt", "here/s2/b.txt" })
                Assert.Equal(SyncAction.DeleteServer, Node(name).Action);
        }

        [Fact]
        public void ARenameCarriesPendingWorkAndReplacesWhatWasThere()
        {
            Synced("r/done.txt", Old);
            Pending("r/new.txt");
            adapter.RenameNode("/SPACE/CLOUD/r", "/SPACE/CLOUD/q");
            // After the rename, pending work lives under q, so completing q and q/new.txt must
            // leave nothing pending.
            adapter.Update("/SPACE/CLOUD/q", TaskState.SyncCompleted, SyncAction.Unknown);
            adapter.Update("/SPACE/CLOUD/q/new.txt", TaskState.SyncCompleted, SyncAction.Unknown);
            Assert.True(adapter.AreAllCompleted);

            Synced("t/a.txt", Old);
            Synced("t/b.txt", Old);
            adapter.RenameNode("/SPACE/CLOUD/t/a.txt", "/SPACE/CLOUD/t/b.txt");
            // Renaming onto an existing name replaces that node, leaving t with one child.
            Assert.Same(Node("t/b.txt"), Node("t").Children.Single());
        }

        [Fact]
        public void AFolderWithWorkUnderWayIsNotFailed()
        {
            SyncNode failed = Pending("p/big.bin");
            SyncNode done = Pending("p/done.txt");
            Pending("p/waiting.txt");
            adapter.Update(failed, TaskState.UploadSingleFileSize, SyncAction.Upload);
            adapter.Update(done, TaskState.SyncCompleted, SyncAction.Unknown);
            // With one upload failed, one done and one still waiting, the folder stays Started
            // instead of taking the failure.
            Assert.Equal(TaskState.Started, Node("p").State);
        }

        [Fact]
        public void OnlyAWholeServerListTellsWhatIsGone()
        {
            string kept = Local("kept.txt", "kept");
            Synced("kept.txt", kept);
            ServerFileInfo root = new ServerFileInfo { LogicalPath = "/SPACE/CLOUD/", MediaType = MediaType.Folder };

            // A list with only a null entry is not a full listing, so nothing is deleted. A list
            // holding the root folder is a full listing, and kept.txt, missing from it, is deleted
            // locally.
            Assert.Empty(Merge(new List<ServerFileInfo> { null }, null));
            Assert.Equal(SyncAction.DeleteLocal, Merge(new List<ServerFileInfo> { root }, null)["kept.txt"]);
        }
    }
}
