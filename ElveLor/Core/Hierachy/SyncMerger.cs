using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tracing;

namespace ElveLor.Core.Hierachy
{
    /// <summary>
    /// Reconciles what the server reports, the saved tree and the disk, and decides the work for
    /// each item. The tree remembers the version both sides had at the last sync, so a side
    /// whose version differs from it has changed:
    /// - new or changed on one side only: that side's version is copied to the other;
    /// - changed on both sides, or met for the first time with different contents: the local
    ///   version is uploaded;
    /// - deleted on one side and unchanged on the other: it is deleted there too; changed on the
    ///   other side: that version is kept and copied back.
    /// Each decided item is marked in the tree through its adapter.
    /// </summary>
    internal class SyncMerger
    {
        /// <summary>
        /// The tree's nodes are reached through the adapter of the tree's database at each merge.
        /// </summary>
        public SyncMerger(SyncTree tree)
        {
        }

        /// <summary>
        /// At start: server changes (or the full server list) against the tree and the whole
        /// disk, so changes made while the program was not running are found too.
        /// </summary>
        public IDictionary<SyncFileInfo, SyncAction> Merge(SyncTreeDB db, string rootPath, ServerUpdate su)
        {
            return Merge(db.Adapter, rootPath, su, true);
        }

        /// <summary>
        /// While running: server changes only, since the local monitor reports local ones. Items
        /// with work under way are left to it.
        /// </summary>
        public IDictionary<SyncFileInfo, SyncAction> MergePeriodicalUpdate(SyncTreeDB db, string rootPath, ServerUpdate su)
        {
            return Merge(db.Adapter, rootPath, su, false);
        }

        private IDictionary<SyncFileInfo, SyncAction> Merge(SyncNodeAdapter adapter, string rootPath, ServerUpdate su, bool atStart)
        {
            Dictionary<SyncFileInfo, SyncAction> actions = new Dictionary<SyncFileInfo, SyncAction>();
            if (su == null)
            {
                return actions;
            }

            // Without a deleted list the server sent everything it has, so what it did not send
            // is gone from it. Such a list starts with the root; without it the server did not
            // answer (an expired session, say), and nothing counts as gone.
            bool fullList = su.DeletedFiles == null && su.UpdatedFiles != null
                && su.UpdatedFiles.Any(f => f != null && IsRoot(f.LogicalPath));
            Dictionary<string, ServerFileInfo> server = new Dictionary<string, ServerFileInfo>();
            foreach (ServerFileInfo info in su.UpdatedFiles ?? new List<ServerFileInfo>())
            {
                if (info != null && !IsRoot(info.LogicalPath))
                {
                    server[info.LogicalPath] = info;
                }
            }
            HashSet<string> deleted = new HashSet<string>((su.DeletedFiles ?? new List<ServerFileInfo>()).Select(f => f.LogicalPath));

            SortedSet<string> paths = new SortedSet<string>(server.Keys.Concat(deleted), StringComparer.Ordinal);
            if (fullList || atStart)
            {
                paths.UnionWith(adapter.LogicalPathCollection.Where(p => !IsRoot(p)));
            }
            if (atStart && Directory.Exists(rootPath))
            {
                foreach (string entry in Directory.EnumerateFileSystemEntries(rootPath, "*", SearchOption.AllDirectories))
                {
                    string logicalPath = Utils.GetLogicalPathFromLocalFullPath(entry);
                    if (logicalPath != null && !LocalFileUtil.IsTemporaryFile(entry))
                    {
                        paths.Add(logicalPath);
                    }
                }
            }

            string skippedFolder = null;
            foreach (string path in paths)
            {
                // Whatever a folder held goes with it when the folder is deleted.
                if (skippedFolder != null && path.StartsWith(skippedFolder + "/", StringComparison.Ordinal))
                {
                    continue;
                }

                SyncNode node = adapter.GetNode(path);
                if (!atStart && node != null && node.State != TaskState.SyncCompleted && node.Action != SyncAction.Unknown)
                {
                    continue;
                }

                ServerFileInfo serverItem;
                server.TryGetValue(path, out serverItem);
                bool deletedOnServer = deleted.Contains(path) || (fullList && serverItem == null);
                string localPath = Utils.GetLocalFullPathFromLogicalPath(path);
                bool isFolder = serverItem != null ? serverItem.MediaType == MediaType.Folder : node != null ? !node.IsFile : Directory.Exists(localPath);

                SyncAction action = isFolder
                    ? DecideFolder(adapter, node, path, localPath, serverItem, deletedOnServer, atStart)
                    : DecideFile(adapter, node, path, localPath, serverItem, deletedOnServer, atStart, actions);
                if (action == SyncAction.DeleteLocal || action == SyncAction.DeleteServer)
                {
                    skippedFolder = path;
                }
                if (action != SyncAction.Unknown && action != SyncAction.Download && action != SyncAction.Upload)
                {
                    actions[CreateInfo(path, localPath, isFolder ? MediaType.Folder : MediaType.File)] = action;
                }
            }

            Trace.Information("SyncMerger, {0} items to sync", actions.Count);
            return actions;
        }

        private SyncAction DecideFolder(SyncNodeAdapter adapter, SyncNode node, string path, string localPath,
            ServerFileInfo serverItem, bool deletedOnServer, bool atStart)
        {
            bool known = IsKnownOnServer(node);
            if (Directory.Exists(localPath))
            {
                if (serverItem != null)
                {
                    Complete(adapter, node, CreateInfo(path, localPath, MediaType.Folder), serverItem.Version);
                    return SyncAction.Unknown;
                }
                if (deletedOnServer && known)
                {
                    adapter.PrepareDeleteLocal(path);
                    return SyncAction.DeleteLocal;
                }
                if (!known)
                {
                    Mark(adapter, node, CreateInfo(path, localPath, MediaType.Folder), SyncAction.CreateServerFolder);
                    return SyncAction.CreateServerFolder;
                }
                return SyncAction.Unknown;
            }

            if (serverItem != null)
            {
                if (atStart && known && node.State == TaskState.SyncCompleted || node != null && node.Action == SyncAction.DeleteServer)
                {
                    adapter.PrepareDeleteServer(path);
                    return SyncAction.DeleteServer;
                }
                Mark(adapter, node, CreateInfo(path, localPath, MediaType.Folder), SyncAction.CreateLocalFolder);
                return SyncAction.CreateLocalFolder;
            }
            return Forget(adapter, node, path, deletedOnServer, atStart && known);
        }

        private SyncAction DecideFile(SyncNodeAdapter adapter, SyncNode node, string path, string localPath,
            ServerFileInfo serverItem, bool deletedOnServer, bool atStart, Dictionary<SyncFileInfo, SyncAction> actions)
        {
            string last = node != null && node.LastSyncVersion != null && !string.IsNullOrEmpty(node.LastSyncVersion.HashValue) ? node.LastSyncVersion.HashValue : null;
            if (File.Exists(localPath))
            {
                string localMD5 = GetLocalMD5(node, localPath);
                // An empty file beside the part of an unfinished download is that download's own,
                // made when it began: the download goes on, also when the server's list of changes
                // no longer carries the item.
                bool downloading = new FileInfo(localPath).Length == 0
                    && File.Exists(Path.Combine(Settings.UserSettings.TempFolderPath, EncryptString.GetStringMD5(path)));
                if (downloading && serverItem == null && !deletedOnServer)
                {
                    serverItem = ServerUtil.GetServerFileInfo(path);
                }
                if (serverItem != null)
                {
                    if (localMD5 == serverItem.MD5Hash)
                    {
                        Complete(adapter, node, CreateInfo(path, localPath, MediaType.File), serverItem.Version);
                        return SyncAction.Unknown;
                    }
                    if (last != null && last == localMD5 && last != serverItem.MD5Hash || downloading)
                    {
                        return Download(adapter, node, path, localPath, serverItem, actions);
                    }
                    return Upload(adapter, node, path, localPath, last, localMD5, actions);
                }
                if (deletedOnServer && last != null && last == localMD5)
                {
                    adapter.PrepareDeleteLocal(path);
                    return SyncAction.DeleteLocal;
                }
                if (deletedOnServer || last != localMD5)
                {
                    return Upload(adapter, node, path, localPath, last, localMD5, actions);
                }
                return SyncAction.Unknown;
            }

            if (serverItem != null)
            {
                if (atStart && last != null && last == serverItem.MD5Hash || node != null && node.Action == SyncAction.DeleteServer)
                {
                    adapter.PrepareDeleteServer(path);
                    return SyncAction.DeleteServer;
                }
                return Download(adapter, node, path, localPath, serverItem, actions);
            }
            return Forget(adapter, node, path, deletedOnServer, atStart && last != null);
        }

        /// <summary>
        /// An item gone from the disk and not on the server: gone from the server too, its node
        /// goes; deleted here while the program was not running, it is deleted on the server.
        /// </summary>
        private SyncAction Forget(SyncNodeAdapter adapter, SyncNode node, string path, bool deletedOnServer, bool deletedHere)
        {
            if (node == null)
            {
                return SyncAction.Unknown;
            }
            if (!deletedOnServer && deletedHere)
            {
                adapter.PrepareDeleteServer(path);
                return SyncAction.DeleteServer;
            }
            if (deletedOnServer)
            {
                adapter.DeleteNode(path);
            }
            return SyncAction.Unknown;
        }

        private SyncAction Download(SyncNodeAdapter adapter, SyncNode node, string path, string localPath, ServerFileInfo serverItem,
            Dictionary<SyncFileInfo, SyncAction> actions)
        {
            SyncFileInfo info = CreateInfo(path, localPath, MediaType.File);
            info.FileTotalLength = serverItem.FileTotalLength;
            info.MD5Hash = serverItem.MD5Hash;
            info.NewDownload = node == null || node.NextVersion == null || node.NextVersion.HashValue != serverItem.MD5Hash;
            Mark(adapter, node, info, SyncAction.Download).NextVersion = serverItem.Version;
            actions[info] = SyncAction.Download;
            return SyncAction.Download;
        }

        private SyncAction Upload(SyncNodeAdapter adapter, SyncNode node, string path, string localPath, string lastMD5, string localMD5,
            Dictionary<SyncFileInfo, SyncAction> actions)
        {
            SyncFileInfo info = CreateInfo(path, localPath, MediaType.File);
            info.FileTotalLength = new FileInfo(localPath).Length;
            info.MD5Hash = lastMD5;
            info.NewMD5Hash = localMD5;
            info.NewModifiedDateTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            Mark(adapter, node, info, SyncAction.Upload);
            actions[info] = SyncAction.Upload;
            return SyncAction.Upload;
        }

        /// <summary>
        /// Both sides hold this version: the node is complete.
        /// </summary>
        private void Complete(SyncNodeAdapter adapter, SyncNode node, SyncFileInfo info, SyncVersion version)
        {
            if (node != null && node.State == TaskState.SyncCompleted && node.LastSyncVersion != null && version != null
                && node.LastSyncVersion.HashValue == version.HashValue)
            {
                return;
            }
            node = node ?? adapter.AddNode(info, SyncAction.Unknown);
            node.LastSyncVersion = version;
            node.NextVersion = null;
            adapter.Update(node, TaskState.SyncCompleted, SyncAction.Unknown);
            if (node.IsFile)
            {
                DataAccessLayer.Instance.SetStageRecord(StorageOwner.Current.AccountName, info.LogicalPath, version.HashValue);
            }
        }

        /// <summary>
        /// Gives the item's node the action and counts it as not yet complete.
        /// </summary>
        private SyncNode Mark(SyncNodeAdapter adapter, SyncNode node, SyncFileInfo info, SyncAction action)
        {
            if (node == null)
            {
                return adapter.AddNode(info, action);
            }
            node.Action = action;
            node.State = TaskState.NotStarted;
            adapter.AddNode(node);
            return node;
        }

        /// <summary>
        /// A node that has been on the server: synced, or with server work pending.
        /// </summary>
        private static bool IsKnownOnServer(SyncNode node)
        {
            return node != null && (node.State == TaskState.SyncCompleted
                || (node.LastSyncVersion != null && !string.IsNullOrEmpty(node.LastSyncVersion.HashValue))
                || node.Action == SyncAction.DeleteServer || node.Action == SyncAction.DeleteLocal);
        }

        /// <summary>
        /// The file's MD5, taken from the node when the file still has the time and size it had
        /// at the last sync.
        /// </summary>
        private static string GetLocalMD5(SyncNode node, string localPath)
        {
            FileInfo file = new FileInfo(localPath);
            if (node != null && node.LastSyncVersion != null && node.State == TaskState.SyncCompleted
                && node.LastLocalFileSize == file.Length && node.LastLocalModifiedTime == file.LastWriteTime)
            {
                return node.LastSyncVersion.HashValue;
            }
            return EncryptString.GetFileMD5(localPath);
        }

        private static SyncFileInfo CreateInfo(string logicalPath, string localPath, MediaType mediaType)
        {
            SyncFileInfo info = new SyncFileInfo();
            info.Name = logicalPath.Substring(logicalPath.LastIndexOf('/') + 1);
            info.LogicalPath = logicalPath;
            info.LocalFullPath = localPath;
            info.MediaType = mediaType;
            return info;
        }

        private static bool IsRoot(string logicalPath)
        {
            return logicalPath.TrimEnd('/') == Utils.LogicalRoot.TrimEnd('/');
        }
    }
}
