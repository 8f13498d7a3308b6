/*
 * Declares the delegates and enums shared across the sync core. These cover event signatures for
 * sync progress, task completion, storage size and user or computer changes, plus codes for media
 * types, notifications, operation results, sync actions and task states. SyncAction and TaskState
 * double as the per-node values saved in files.xml.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using ElveLor.Core.Hierachy;
using ElveLor.Core.Controllers;
using ElveLor.Configuration;
using ElveLor.Core.Handlers;
using ElveLor.Core;

using Tracing;
using System.Security;

namespace ElveLor.Core
{
  internal delegate void NoUpdateFoundHandler(Object sender);

        public delegate void SyncFreeSpaceNotEnoughHandler();
        public delegate void SyncHandler(SyncEventArgs args);
        public delegate void TaskCompletedHandler(SyncTaskSimpleArgs args);
        internal delegate void TaskEventHandler(Object sender, TaskEventArgs args, params Object[] addtionalParams);
        public delegate void UserStorageChangedHandler(long usedStorage, long totalStorage);
        public delegate void StorageSizeChangedHandler();
        public delegate void UnlinkCurrentUserHandler();
        public delegate void ChangeCurrentComputerNameHandler();

        public enum MediaType
        {
            Unknown,

            Folder,
    
            File
        }

        public enum NotificationCode
        {
            Unknown,

            DeviceIDNotExistsDuringSyncCheck,

            MoveFileOldFolderDoesNotExists,

            MoveFileNewDriveDoesNotExists,

            MoveFileNotEnoughSpaceInNewDrive,

            SyncFolderNameTooLong,

            SyncFileNameTooLong,

            SyncFolderPathInvalid,

            SyncFilePathInvalid,

            SyncDiskFreeSpaceNotEnough,
            DeleteDeviceIDError,
            SessionNotFound,
            ServerConnectionLost,
            FileSizeExcceedMaxServerLimit,

            TotalFileExceedQuota
        }

        /// <summary>
        /// Because Unknown is -1, Success is 0 and the rest count up, ending at OperationFail = 6;
        /// an unset value of this type therefore reads as Success, not Unknown.
        /// </summary>
        public enum IXBEFENErrorCode
        {
            Unknown = -1,

            Success,

            FailedToCreateVirtualDrive,

            LinkedToAnotherUser,

            NoUserLinked,

            DriveAlreadyExist,

            FailedToGetUpdateDueToNetWorkError,

            OperationFail
        }

        /// <summary>
        /// Written to files.xml by name and parsed back case-insensitively, so renaming a member
        /// breaks loading of saved trees; Unknown is the default of an unset SyncNode.Action.
        /// </summary>
        internal enum SyncAction
        {
            Unknown,

            Download,

            Upload,

            RenameServer,

            DeleteServer,

            RenameLocal,

            DeleteLocal,

            CancelDownload,

            CancelUpload,

            CancelRenameServer,

            CancelDeleteServer,

            CancelRenameLocal,

            CancelDeleteLocal,

            CreateLocalFolder,

            CreateServerFolder,

            CreateServerFile,

            Initialize
        }

        /// <summary>
        /// Saved by name for every node, and a saved name that no longer parses aborts the tree
        /// load. For shell.xml, SyncCompleted and the group of Failed, UploadSingleFileSize and
        /// UploadTotalFileSize get their own codes, and all other states share one.
        /// </summary>
        internal enum TaskState
        {
            NotStarted,
            Started,
            SyncCompleted,
            DownloadCompleted,
            Error_InternetError,
            Error_DiskIsFull,
            Suspended,
            Failed,
            Cancel,
            UploadSingleFileSize,
            UploadTotalFileSize
        }
}
