/*
 * Watches a root folder and all its subfolders through one FileSystemWatcher and passes its events
 * on as this class's own events, each with the full path and the local time the event was handled.
 * Nothing is reported until Start is called, and Stop pauses reporting. Watcher errors are only
 * traced and never reach subscribers.
 */
using System;
using System.IO;
using Tracing;

namespace ElveLor.Core.Hierachy
{
    /// <summary>
    /// Watches the sync root and everything below it, and reports each change with the full path
    /// and the time it was seen.
    /// </summary>
    internal class LocalFileMonitor
    {
        internal delegate void FileEventHandler(string fullPath, DateTime time);
        internal delegate void FileRenameEventHandler(string oldFullPath, string newFullPath, DateTime time);

        public event FileEventHandler FileCreated;
        public event FileEventHandler FileChanged;
        public event FileEventHandler FileDeleted;
        public event FileRenameEventHandler FileRenamed;

        private readonly FileSystemWatcher m_watcher;

        public LocalFileMonitor(string rootPath)
        {
            m_watcher = new FileSystemWatcher(rootPath);
            m_watcher.IncludeSubdirectories = true;
            // These filters cover creating, deleting and renaming both files and folders, plus
            // writes and size changes; attribute-only or access-time changes raise nothing.
            m_watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size;
            m_watcher.Created += (sender, e) => Raise(FileCreated, e.FullPath);
            m_watcher.Changed += (sender, e) => Raise(FileChanged, e.FullPath);
            m_watcher.Deleted += (sender, e) => Raise(FileDeleted, e.FullPath);
            m_watcher.Renamed += (sender, e) =>
            {
                if (FileRenamed != null)
                {
                    FileRenamed(e.OldFullPath, e.FullPath, DateTime.Now);
                }
            };
            m_watcher.Error += (sender, e) => Trace.Error("LocalFileMonitor, watcher error", e.GetException());
        }

        public void Start()
        {
            // No SynchronizingObject is set, so the watcher raises its events, and the handlers,
            // on a thread-pool thread.
            m_watcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            m_watcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// The event's delegate is read once when it is passed in, so the null check and the call
        /// use the same value.
        /// </summary>
        private static void Raise(FileEventHandler handler, string fullPath)
        {
            if (handler != null)
            {
                handler(fullPath, DateTime.Now);
            }
        }
    }
}
