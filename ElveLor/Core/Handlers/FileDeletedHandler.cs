using ElveLor.Core.Hierachy;

namespace ElveLor.Core.Handlers
{
    /// <summary>
    /// A local delete is repeated on the server. An item that never reached the server only
    /// leaves the tree; one still being downloaded comes back with its download.
    /// </summary>
    internal class FileDeletedHandler : BaseHandler
    {
        public event ForceRefreshStatusHandler ForceRefreshStatus;

        public FileDeletedHandler()
        {
            m_type = HandlerType.LocalFileDeleted;
        }

        public override HandlerErrorCode Do(FileChange fc, params object[] additional)
        {
            string fullPath = fc.OldName;
            string logicalPath = Utils.GetLogicalPathFromLocalFullPath(fullPath);
            // Back again by the time the change is handled, as when a download replaces the file.
            if (logicalPath == null || IsFileOrFolderExists(fullPath))
            {
                return HandlerErrorCode.Success;
            }

            SyncNode node = m_nodeAdapter.GetNode(logicalPath);
            if (node == null)
            {
                return HandlerErrorCode.Success;
            }

            SyncFileInfo info = CreateInfo(fullPath, logicalPath, node.IsFile ? MediaType.File : MediaType.Folder);
            if (node.Action == SyncAction.Download && node.State != TaskState.SyncCompleted)
            {
                return HandlerErrorCode.Success;
            }
            if (node.IsFile && (node.LastSyncVersion == null || string.IsNullOrEmpty(node.LastSyncVersion.HashValue)))
            {
                RaiseSyncActionDetectedEvent(info, SyncAction.CancelUpload);
                m_nodeAdapter.DeleteNode(logicalPath);
                if (ForceRefreshStatus != null)
                {
                    ForceRefreshStatus(this);
                }
                return HandlerErrorCode.Success;
            }

            m_nodeAdapter.PrepareDeleteServer(logicalPath);
            RaiseSyncActionDetectedEvent(info, SyncAction.DeleteServer);
            return HandlerErrorCode.Success;
        }
    }
}
