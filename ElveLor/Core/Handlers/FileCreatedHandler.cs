using System.IO;
using ElveLor.Core.Hierachy;

namespace ElveLor.Core.Handlers
{
    /// <summary>
    /// A new local folder is created on the server, with all it already holds; a new local file
    /// is uploaded.
    /// </summary>
    internal class FileCreatedHandler : BaseHandler
    {
        public FileCreatedHandler()
        {
            m_type = HandlerType.LocalFileCreated;
        }

        public override HandlerErrorCode Do(FileChange fc, params object[] additional)
        {
            return Create(fc.OldName);
        }

        private HandlerErrorCode Create(string fullPath)
        {
            string logicalPath = Utils.GetLogicalPathFromLocalFullPath(fullPath);
            if (logicalPath == null || LocalFileUtil.IsTemporaryFile(fullPath))
            {
                return HandlerErrorCode.Success;
            }

            SyncNode node = m_nodeAdapter.GetNode(logicalPath);
            if (Directory.Exists(fullPath))
            {
                if (node == null)
                {
                    SyncFileInfo info = CreateInfo(fullPath, logicalPath, MediaType.Folder);
                    m_nodeAdapter.AddNode(info, SyncAction.CreateServerFolder);
                    RaiseSyncActionDetectedEvent(info, SyncAction.CreateServerFolder);
                }

                // A folder moved or copied in arrives whole, with one event for the folder only.
                HandlerErrorCode result = HandlerErrorCode.Success;
                foreach (string entry in Directory.GetFileSystemEntries(fullPath))
                {
                    if (Create(entry) != HandlerErrorCode.Success)
                    {
                        result = HandlerErrorCode.Unknown;
                    }
                }
                return result;
            }

            if (!File.Exists(fullPath))
            {
                return HandlerErrorCode.Success;
            }
            return UploadIfChanged(fullPath, logicalPath, node);
        }
    }
}
