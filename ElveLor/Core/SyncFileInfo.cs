using System;

namespace ElveLor.Core
{
    /// <summary>
    /// The unit of work handed to controllers: one item with its paths and versions.
    /// </summary>
    internal class SyncFileInfo
    {
        public string Name { get; set; }
        public string LogicalPath { get; set; }
        public string LocalFullPath { get; set; }
        public MediaType MediaType { get; set; }
        public long FileTotalLength { get; set; }

        /// <summary>
        /// The version last synced (for an upload) or the server's version (for a download).
        /// </summary>
        public string MD5Hash { get; set; }

        /// <summary>
        /// The local file's version being uploaded.
        /// </summary>
        public string NewMD5Hash { get; set; }
        public string NewModifiedDateTime { get; set; }

        /// <summary>
        /// A download of a new server version: a partial temp file of an older one is dropped.
        /// </summary>
        public bool NewDownload { get; set; }

        public int downloadTimes;
    }

    internal class TaskEventArgs : EventArgs
    {
        public SyncFileInfo Data { get; set; }
        public TaskState State { get; set; }
        public SyncAction Action { get; set; }
        public string ErrorString { get; set; }
    }

    public class SyncTaskSimpleArgs : EventArgs
    {
        public string LogicalPath { get; set; }
        public string Name { get; set; }
    }
}
