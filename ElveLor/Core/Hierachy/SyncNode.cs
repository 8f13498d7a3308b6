using System;
using System.Collections.Generic;

namespace ElveLor.Core.Hierachy
{
    /// <summary>
    /// One version of an item: its MD5 and the server's modified time for it.
    /// </summary>
    public class SyncVersion
    {
        public SyncVersion(string hashValue, string modifiedDateTime)
        {
            HashValue = hashValue;
            ModifiedDateTime = modifiedDateTime;
        }

        public string HashValue { get; private set; }
        public string ModifiedDateTime { get; private set; }
    }

    /// <summary>
    /// One file or folder of the synchronised tree, keyed by its logical path. The root has no
    /// parent.
    /// </summary>
    internal class SyncNode
    {
        public SyncNode(string logicalPath, bool isFile, SyncNode parent)
        {
            LogicalPath = logicalPath;
            IsFile = isFile;
            Parent = parent;
            Children = new List<SyncNode>();
        }

        public string LogicalPath { get; private set; }
        public bool IsFile { get; private set; }
        public SyncNode Parent { get; private set; }
        public List<SyncNode> Children { get; private set; }
        public bool IsRoot { get { return Parent == null; } }

        public TaskState State { get; set; }
        public SyncAction Action { get; set; }

        /// <summary>
        /// The version both sides agreed on at the last completed sync.
        /// </summary>
        public SyncVersion LastSyncVersion { get; set; }

        /// <summary>
        /// The server version being fetched, until the download completes.
        /// </summary>
        public SyncVersion NextVersion { get; set; }

        public DateTime LastLocalModifiedTime { get; set; }
        public long LastLocalFileSize { get; set; }

        public void AddChild(SyncNode child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public void Rename(string newLogicalPath)
        {
            LogicalPath = newLogicalPath;
        }
    }
}
