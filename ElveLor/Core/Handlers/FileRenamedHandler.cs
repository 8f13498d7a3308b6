/*
 * Decides how a local rename reported to SyncTree becomes sync work. Do looks up the node for the
 * old path. For a rename that stays in the same folder it asks for a server rename, cancels a
 * running download and then renames, or cancels a running upload. Anything else returns
 * NeedCreate, so SyncTree.HandleFileRenamed falls back to a create at the new name and a delete at
 * the old one. Every request goes out through RaiseSyncActionDetectedEvent as a SyncFileInfo keyed
 * by the old full path, and for RenameServer the new path travels as an extra argument.
 */
using System;
using ElveLor.Core.Handlers;
using ElveLor.Core.Controllers;
using ElveLor.Core.Hierachy;

namespace ElveLor.Core.Handlers
{
    /// <summary>
    /// Handles the file renaming
    /// </summary>
    internal class FileRenamedHandler : BaseHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FileRenamedHandler()            
        {
            // LocalFileRenamed is the type SyncTree.HandleFileRenamed passes to GetHandler when it
            // looks for the rename handler.
            m_type = HandlerType.LocalFileRenamed;
        }

        /// <summary>
        /// Only a rename within one folder is a rename on the server. A move, or an item the tree
        /// does not know or has not synced, gives NeedCreate: the caller handles it as created
        /// at the new name and deleted at the old one.
        /// </summary>
        public override HandlerErrorCode Do(FileChange fc, params object[] additional)
        {
            // The node is looked up by the old name, because the tree still holds the item under
            // its old path; when the old name has no logical path, no lookup is made and the null
            // node leads to NeedCreate.
            string logicalPath = Utils.GetLogicalPathFromLocalFullPath(fc.OldName);
            SyncNode node = logicalPath != null ? m_nodeAdapter.GetNode(logicalPath) : null;
            if (node == null || Utils.GetLogicalPathFromLocalFullPath(fc.NewName) == null
                || System.IO.Path.GetDirectoryName(fc.OldName) != System.IO.Path.GetDirectoryName(fc.NewName))
            {
                return HandlerErrorCode.NeedCreate;
            }

            // Files are routed by their transfer state; folders only by whether they are fully
            // synced.
            if (node.IsFile)
            {
                return HandleFileRenamedAtFile(node, fc.OldName, fc.NewName);
            }
            if (node.State == TaskState.SyncCompleted)
            {
                // One server rename covers the folder node; its children are not visited here.
                RaiseRename(logicalPath, fc.OldName, fc.NewName);
                return HandlerErrorCode.Success;
            }
            return HandlerErrorCode.NeedCreate;
        }

        /// <summary>
        /// Rename the file and folder
        /// </summary>
        private void LoopChildrenForRename(SyncNode node, string oldFullPath, string newFullPath)
        {
            // Walks a folder's subtree and renames each file under it through
            // HandleFileRenamedAtFile, recursing into subfolders with their rebased paths; the
            // result codes of the file calls are not collected.
            if (node.Children != null)
            {
                foreach (SyncNode n in node.Children)
                {
                    string fullOldPath = Utils.GetLocalFullPathFromLogicalPath(n.LogicalPath);
                    // Rebases the child by cutting off the old folder prefix and putting the new
                    // one in front, which needs every child path to start with oldFullPath:
                    // /r/a/sub/f.txt with old /r/a and new /r/b becomes /sub/f.txt, then
                    // /r/b/sub/f.txt.
                    string fullNewPath = fullOldPath.Remove(0, oldFullPath.Length);
                    fullNewPath = fullNewPath.Insert(0, newFullPath);

                    if (n.IsFile)
                    {
                        HandleFileRenamedAtFile(n, fullOldPath, fullNewPath);
                    }
                    else
                    {
                        LoopChildrenForRename(n, fullOldPath, fullNewPath);
                    }
                }
            }
        }

        /// <summary>
        /// A task of file
        /// </summary>
        private HandlerErrorCode HandleFileRenamedAtFile(SyncNode node, string oldFullPath, string newFullPath)
        {
            //node exists in m_nodeAdapter, 3 cases: if start, if complete, uploading/downloading
            string logicalPath = node.LogicalPath;

            if (node.State == TaskState.SyncCompleted)
            {
                Tracing.Trace.Information("Call rename API, old {0}, renamed {1}",
                                          oldFullPath, newFullPath);
                // The server rename is asked for only when the file is now present at the new
                // path; either way Success is returned, so the caller does not fall back to create
                // and delete.
                if (System.IO.File.Exists(newFullPath))
                {
                    RaiseRename(logicalPath, oldFullPath, newFullPath);
                }

                return HandlerErrorCode.Success;
            }
            else if (node.Action == SyncAction.Download)
            {
                // A running download is cancelled and the rename is still sent to the server, so
                // returning Success stops the fallback.
                HandleFileRenamedForDownload(logicalPath, oldFullPath, newFullPath);
                return HandlerErrorCode.Success;
            }
            else if (node.Action == SyncAction.Upload)
            {
                HandleFileRenamedForUpload(logicalPath, oldFullPath, newFullPath);
                // NeedCreate after cancelling makes SyncTree handle the file as created under the
                // new name and deleted under the old one.
                return HandlerErrorCode.NeedCreate;
            }

            // Any other state or action ends with nothing raised and Success.
            return HandlerErrorCode.Success;
        }

        /// <summary>
        /// If renamed when downloading
        /// </summary>
        private void HandleFileRenamedForDownload(string logicalPath, string oldFullPath, string newFullPath)
        {
            //cancel the download, rename it.             
            Tracing.Trace.Information("Cancel download and rename, old {0}, renamed {1}",
                                      oldFullPath, newFullPath);

            // The cancel request describes the item by its old path and name, as the tree still
            // knows it.
            SyncFileInfo info = new SyncFileInfo();
            info.LocalFullPath = oldFullPath;
            info.LogicalPath = logicalPath;
            info.Name = System.IO.Path.GetFileName(oldFullPath);
            RaiseSyncActionDetectedEvent(info, SyncAction.CancelDownload);

            RaiseRename(logicalPath, oldFullPath, newFullPath);
        }

        /// <summary>
        /// The file was renamed when being uploaded
        /// </summary>
        private void HandleFileRenamedForUpload(string logicalPath, string oldFullPath, string newFullPath)
        {
            //cancel the upload
            Tracing.Trace.Information("Cancel upload and upload again, old {0}, renamed {1}",
                                         oldFullPath, newFullPath);

            SyncFileInfo info = new SyncFileInfo();
            info.LocalFullPath = oldFullPath;
            info.LogicalPath = logicalPath;
            info.Name = System.IO.Path.GetFileName(oldFullPath);
            RaiseSyncActionDetectedEvent(info, SyncAction.CancelUpload);
        }

        private void RaiseRename(string logicalPath, string oldFullPath, string newFullPath)
        {
            SyncFileInfo info = new SyncFileInfo();
            info.LocalFullPath = oldFullPath;
            info.LogicalPath = logicalPath;
            // The new full path reaches the controller's Add as the extra argument, while
            // LocalFullPath stays the old path.
            RaiseSyncActionDetectedEvent(info, SyncAction.RenameServer, newFullPath);
        }
    }  
}
