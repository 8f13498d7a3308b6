/*
 * Base for handlers that turn a FileChange into sync work. Do reports success by default and
 * subclasses override it. Callers supply the node adapter and the controller list through
 * properties. UploadIfChanged compares the local file's MD5 with the last synced hash and queues
 * the file in the adapter. It then calls RaiseSyncActionDetectedEvent, which passes the action to
 * the first controller that supports it.
 */
using System.Collections.Generic;
using System.IO;

using ElveLor.Core.Hierachy;
using ElveLor.Core.Controllers;
using ElveLor.Core;

using Tracing;

using ElveLor.WebEngine;


namespace ElveLor.Core.Handlers
{
    internal class BaseHandler : IHandler
    {
        #region variable
        /// <summary>
        /// UploadIfChanged uses this without a null check, so Adapter must be set before any upload
        /// is detected.
        /// </summary>
        protected SyncNodeAdapter m_nodeAdapter;
        /// <summary>
        /// May be null, in which case actions are dropped silently. List order decides which
        /// controller receives an action.
        /// </summary>
        protected List<IController> m_controllers;
        protected HandlerType m_type;
        #endregion

        #region constructor
        public BaseHandler()
        {
            // Stays No unless a subclass sets its own type. The value appears in the
            // missing-controller warning.
            this.m_type = HandlerType.No;
        }
        #endregion

        #region IHandler Members

        public virtual HandlerErrorCode Do(FileChange fc, params object[] additional)
        {
            return HandlerErrorCode.Success;
        }

        public HandlerType HandlerType
        {
            get { return this.m_type; }
        }

        public SyncNodeAdapter Adapter
        {
            get
            {
                return m_nodeAdapter;
            }
            set
            {
                m_nodeAdapter = value;
            }
        }

        public List<IController> Controllers
        {
            get
            {
                return m_controllers;
            }

            set
            {
                m_controllers = value;
            }
        }

        #endregion

        /// <summary>
        /// Returns true for either a folder or a file at the path, and false when neither exists.
        /// </summary>
        protected bool IsFileOrFolderExists(string fullPath)
        {
            if (Directory.Exists(fullPath))
            {
                return true;
            }

            if (File.Exists(fullPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uploads the local file when it is not the version last synced. A node whose download
        /// is putting the file in place is left to it; a pending upload is replaced.
        /// </summary>
        protected HandlerErrorCode UploadIfChanged(string fullPath, string logicalPath, SyncNode node)
        {
            // Once a download has completed, it no longer blocks the check, and the hash
            // comparison below decides.
            if (node != null && node.Action == SyncAction.Download && node.State != TaskState.SyncCompleted)
            {
                return HandlerErrorCode.Success;
            }

            // An empty hash means the file could not be read, for instance while it is written.
            string md5 = EncryptString.GetFileMD5(fullPath);
            if (string.IsNullOrEmpty(md5))
            {
                return HandlerErrorCode.Unknown;
            }
            // The last hash is null when there is no node or no synced version yet, so any
            // readable file counts as changed.
            string lastMD5 = node != null && node.LastSyncVersion != null ? node.LastSyncVersion.HashValue : null;
            if (md5 == lastMD5)
            {
                return HandlerErrorCode.Success;
            }

            SyncFileInfo info = CreateInfo(fullPath, logicalPath, MediaType.File);
            info.FileTotalLength = new FileInfo(fullPath).Length;
            // The info carries the old hash, which may be null, alongside the new one.
            info.MD5Hash = lastMD5;
            info.NewMD5Hash = md5;
            // Local time as 17 digits, from the year down to milliseconds.
            info.NewModifiedDateTime = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
            if (node == null)
            {
                m_nodeAdapter.AddNode(info, SyncAction.Upload);
            }
            else
            {
                // For a pending upload, CancelUpload is raised before the Upload raised at the
                // end, so controllers see the cancel first.
                if (node.Action == SyncAction.Upload && node.State != TaskState.SyncCompleted)
                {
                    RaiseSyncActionDetectedEvent(info, SyncAction.CancelUpload);
                }
                // The node is reset and resubmitted whatever its previous action or state was,
                // apart from a pending download, which returned earlier.
                node.Action = SyncAction.Upload;
                node.State = TaskState.NotStarted;
                m_nodeAdapter.AddNode(node);
            }
            RaiseSyncActionDetectedEvent(info, SyncAction.Upload);
            return HandlerErrorCode.Success;
        }

        protected static SyncFileInfo CreateInfo(string fullPath, string logicalPath, MediaType mediaType)
        {
            SyncFileInfo info = new SyncFileInfo();
            // Trimming the separator lets a folder path with a trailing separator still yield its
            // name, so "a\b\" gives "b".
            info.Name = Path.GetFileName(fullPath.TrimEnd(Path.DirectorySeparatorChar));
            info.LogicalPath = logicalPath;
            info.LocalFullPath = fullPath;
            info.MediaType = mediaType;
            return info;
        }

        protected void RaiseSyncActionDetectedEvent(SyncFileInfo info, SyncAction action, params object[] additional)
        {
            if (m_controllers == null)
            {
                return;
            }

            bool added = false;
            foreach (IController controller in m_controllers)
            {
                if (controller.IsActionSupported(action))
                {
                    controller.Add(info, action, additional);
                    added = true;
                    // Only the first supporting controller gets the action; later ones never see
                    // it.
                    break;
                }
            }

            // With no matching controller, the action is lost and only this warning remains.
            if (!added)
            {
                Trace.Warning("Can't find c for a {0} type {1}", action, m_type);
            }
        }
    }
}
