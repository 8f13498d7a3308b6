using System.IO;
using ElveLor.Core.Hierachy;

namespace ElveLor.Core.Handlers
{
    /// <summary>
    /// A changed local file is uploaded; a file the tree does not know yet is handed back to be
    /// created.
    /// </summary>
    internal class FileChangedHandler : BaseHandler
    {
        public FileChangedHandler()
        {
            m_type = HandlerType.LocalFileChanged;
        }

        public override HandlerErrorCode Do(FileChange fc, params object[] additional)
        {
            string fullPath = fc.OldName;
            string logicalPath = Utils.GetLogicalPathFromLocalFullPath(fullPath);
            // Folders change whenever their content does; that content reports itself.
            if (logicalPath == null || !File.Exists(fullPath) || LocalFileUtil.IsTemporaryFile(fullPath))
            {
                return HandlerErrorCode.Success;
            }

            SyncNode node = m_nodeAdapter.GetNode(logicalPath);
            if (node == null)
            {
                return HandlerErrorCode.NeedCreate;
            }
            return UploadIfChanged(fullPath, logicalPath, node);
        }
    }
}
