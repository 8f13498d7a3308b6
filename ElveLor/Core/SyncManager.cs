/*
 * Runs one sync session. It owns a SyncTree and four controllers (download, upload, server,
 * local), gives five file-event handlers their own subsets of those controllers, and turns
 * controller task reports into tree updates and public events. Sync and Resume start a background
 * thread that initializes the tree from the configured drive and then starts every controller.
 * Each TaskChanged handler reads the tree status, updates the tree for the reported state, and
 * passes the old and new status to CompareStates, which raises an event only when the status moved
 * and m_state differs. Stop counts the active controllers in a shared ControllerStopHelper and
 * raises Stopped once all of them have reported back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using ElveLor.Core.Controllers;
using ElveLor.Core.Handlers;
using ElveLor.Core.Hierachy;
using ElveLor.Settings;
using ElveLor.Configuration;
using Tracing;

namespace ElveLor.Core
{
    public sealed class SyncManager
    {
        private SyncTree m_syncTree;
        private DownloadController m_downloadController;
        private UploadController m_uploadController;
        private ServerController m_serverController;
        private LocalController m_localController;
        private List<IController> m_controllers;
        private Thread m_syncThread;
        /// <summary>
        /// The last state passed to RaiseEvent. CompareStates and the Started cases read it to
        /// avoid raising the same state twice in a row.
        /// </summary>
        private SyncState m_state;

        public event SyncHandler Initialized;
        public event SyncHandler SyncStarted;
        public event SyncHandler SyncCompleted;
        public event SyncHandler SyncStopped;
        public event SyncHandler SyncCheckingUpdates;
        public event SyncHandler SyncError;
        public event TaskCompletedHandler TaskCompleted;
        public event StorageSizeChangedHandler StorageSizeChanged;

        /// <summary>
        /// Counters shared between one Stop call and the Controller_Stopped callbacks it triggers.
        /// </summary>
        private ControllerStopHelper m_stopHelper = new ControllerStopHelper();

        /// <summary>
        /// checkInterval is used only by the SyncTree. The tree events are hooked before any
        /// controller exists, and each controller's TaskChanged is hooked before the controller is
        /// added to m_controllers.
        /// </summary>
        public SyncManager(int checkInterval)
        {
            m_syncTree = new SyncTree(checkInterval);
            m_syncTree.NoUpdateFound += new NoUpdateFoundHandler(SyncTree_NoUpdateFound);
            m_syncTree.CompleteChanged += new SyncTree.TreeCompleteChangedHandler(SyncTree_CompleteChanged);

            // The order of this list is the order in which StartSync starts the controllers and
            // Stop stops them: download, upload, server, local.
            m_controllers = new List<IController>();

            m_downloadController = new DownloadController();
            m_downloadController.TaskChanged += new TaskEventHandler(DownloadController_TaskChanged);
            m_controllers.Add(m_downloadController);

            m_uploadController = new UploadController();
            m_uploadController.TaskChanged += new TaskEventHandler(UploadController_TaskChanged);
            m_controllers.Add(m_uploadController);

            m_serverController = new ServerController();
            m_serverController.TaskChanged += new TaskEventHandler(ServerController_TaskChanged);
            m_serverController.IsDeleteServerPending = m_syncTree.IsDeleteServerPending;
            m_controllers.Add(m_serverController);

            m_localController = new LocalController();
            m_localController.TaskChanged += new TaskEventHandler(LocalController_TaskChanged);
            m_controllers.Add(m_localController);

            // CreateHandlers reads the four controller fields, so it must run after all of them
            // are assigned.
            CreateHandlers();
            m_state = SyncState.NotStarted;
        }

        /// <summary>
        /// Builds five handlers, each with a fresh list of the controllers it may drive. Changed
        /// files go to upload and download, created files to upload and server, deleted files to
        /// server and upload, downloads to download and local, and renames to server, upload and
        /// download. The finished list goes to the tree.
        /// </summary>
        private void CreateHandlers()
        {
            List<IHandler> handlers = new List<IHandler>();

            List<IController> controllers = new List<IController>();
            IHandler handler = new FileChangedHandler();
            controllers.Add(m_uploadController);
            controllers.Add(m_downloadController);
            handler.Controllers = controllers;
            handlers.Add(handler);

            controllers = new List<IController>();
            handler = new FileCreatedHandler();
            controllers.Add(m_uploadController);
            controllers.Add(m_serverController);
            handler.Controllers = controllers;
            handlers.Add(handler);

            controllers = new List<IController>();
            FileDeletedHandler deletedHandler = new FileDeletedHandler();
            // Only the delete handler has this extra hook. Its refresh request can raise
            // Synchronized directly, without going through CompareStates.
            deletedHandler.ForceRefreshStatus += new ForceRefreshStatusHandler(FileDeleteHandler_ForceRefreshStatus);
            handler = deletedHandler;
            controllers.Add(m_serverController);
            controllers.Add(m_uploadController);
            handler.Controllers = controllers;
            handlers.Add(handler);

            controllers = new List<IController>();
            handler = new DownloadHandler();
            controllers.Add(m_downloadController);
            controllers.Add(m_localController);
            handler.Controllers = controllers;
            handlers.Add(handler);

            controllers = new List<IController>();
            handler = new FileRenamedHandler();
            controllers.Add(m_serverController);
            controllers.Add(m_uploadController);
            controllers.Add(m_downloadController);
            handler.Controllers = controllers;
            handlers.Add(handler);

            m_syncTree.Handlers = handlers;
        }

        /// <summary>
        /// Raises Synchronized only when the refreshed tree is Synchronized. Any other status
        /// raises nothing here and leaves m_state as it was.
        /// </summary>
        private void FileDeleteHandler_ForceRefreshStatus(object sender)
        {
            m_syncTree.RefreshStatus();
            SyncTreeStatus status = m_syncTree.Status;
            if (status == SyncTreeStatus.Synchronized)
            {
                RaiseEvent(SyncState.Synchronized);
            }
        }

        /// <summary>
        /// Returns at once, and the work runs on a new thread. Each call replaces m_syncThread, so
        /// Stop only sees the latest thread.
        /// </summary>
        public void Sync()
        {
            m_syncThread = new Thread(new ThreadStart(StartSync));
            m_syncThread.Name = "SyncThread";
            m_syncThread.Priority = ThreadPriority.AboveNormal;
            m_syncThread.Start();
        }

        private void StartSync()
        {
            string driveLetter = UserSettings.CurrentSettingInfo.DriveLetter;
            driveLetter = Folders.RemoveDirSeperator(driveLetter);
            // If the drive's directory is missing, the thread ends without raising any event or
            // starting a controller, and m_state stays as it was.
            if (!Directory.Exists(driveLetter))
            {
                Trace.Information(string.Format("Sync Tree, start,  is called {0}.", driveLetter));
                return;
            }

            // Comparing is raised before Initialize. m_state becomes Comparing even when
            // RaiseEvent passes nothing to listeners.
            RaiseEvent(SyncState.Comparing);
            m_syncTree.Initialize(driveLetter);
            Trace.Information(string.Format("Sync Tree Initialize is called {0}.", driveLetter));

            // Controllers start only after the tree has been initialized on this thread, so their
            // first reports find a built tree.
            foreach (IController controller in m_controllers)
            {
                controller.Start();
            }
        }

        public void Resume()
        {
            // Works the same as Sync. A fresh thread runs StartSync, so resuming initializes the
            // tree again and calls Start on every controller.
            m_syncThread = new Thread(new ThreadStart(StartSync));
            m_syncThread.Name = "SyncThread";
            m_syncThread.Priority = ThreadPriority.AboveNormal;
            m_syncThread.Start();
        }

        public void Quit()
        {
        }

        /// <summary>
        /// Runs in two phases: first end the sync thread, then stop the controllers and wait for
        /// their Stopped callbacks. If no controller is active, Stopped is raised at once.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (m_syncThread != null && m_syncThread.IsAlive)
                {
                    m_syncThread.Abort();
                }
            }
            catch (ThreadAbortException)
            {
                Trace.Error("SyncManager, stop sync Thread");
            }

            try
            {
                // Reset before counting, so numbers from an earlier Stop do not carry over.
                m_stopHelper.Reset();
                foreach (IController controller in m_controllers)
                {
                    // All active controllers are counted before any is stopped. Otherwise a
                    // controller that reports during its own Stop could make StoppedCount equal a
                    // partial total and raise Stopped too early.
                    if (controller.State != ControllerState.Stopped)
                    {
                        m_stopHelper.TotalActiveCount++;
                    }
                }

                Trace.Information("SyncManager, total active controllers {0}", m_stopHelper.TotalActiveCount);
                if (m_stopHelper.TotalActiveCount == 0)
                {
                    RaiseEvent(SyncState.Stopped);
                    return;
                }

                foreach (IController controller in m_controllers)
                {
                    if (controller.State != ControllerState.Stopped)
                    {
                        // Subscribe before calling Stop. A controller that raises Stopped
                        // synchronously inside Stop, as ServerController does, would otherwise be
                        // missed. A handler left by a stop still under way is taken off first, so
                        // each controller reports once to the counters reset above.
                        controller.Stopped -= new ControllerStateChangedHandler(Controller_Stopped);
                        controller.Stopped += new ControllerStateChangedHandler(Controller_Stopped);
                        controller.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Error("SyncManager, error when stop synch {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Unsubscribes so a later Stop does not count this controller twice. With three active
        /// controllers, the third callback makes StoppedCount 3, which equals TotalActiveCount. The
        /// tree is then released, a 100 ms pause follows, and Stopped is raised.
        /// </summary>
        private void Controller_Stopped(object sender)
        {
            IController controller = sender as IController;
            controller.Stopped -= new ControllerStateChangedHandler(Controller_Stopped);
            Trace.Warning("Sync Manager, controller stopped {0}", controller.ToString());

            m_stopHelper.StoppedCount++;
            if (m_stopHelper.StoppedCount == m_stopHelper.TotalActiveCount)
            {
                if (m_syncTree != null)
                {
                    m_syncTree.Release();
                }
                Thread.Sleep(100);
                RaiseEvent(SyncState.Stopped);
            }
        }

        private void SyncTree_NoUpdateFound(object sender)
        {
            // The tree found nothing to do, so Synchronized is raised directly, without the
            // m_state check that CompareStates makes.
            RaiseEvent(SyncState.Synchronized);
        }

        private void SyncTree_CompleteChanged(object o, SyncTreeStatus oldValue, SyncTreeStatus newValue)
        {
            // Status changes reported by the tree itself go through the same filter as changes
            // caused by controller reports.
            CompareStates(oldValue, newValue);
        }

        private void DownloadController_TaskChanged(object sender, TaskEventArgs args, params object[] addtionalParams)
        {
            StringBuilder message = new StringBuilder();
            message.AppendFormat("TaskChanged from DownloadController, State: {1}, File: {0}. ", args.Data.LogicalPath, args.State);
            if (!string.IsNullOrEmpty(args.ErrorString))
            {
                message.AppendLine(string.Format("Message: {0}", args.ErrorString));
            }
            Trace.Information(message.ToString());

            // The status is read before the tree changes, so CompareStates can tell whether this
            // report moved it.
            SyncTreeStatus oldStatus = m_syncTree.Status;
            Trace.Information("SyncManager--DownloadController_TaskChanged status:{0}", args.State);

            switch (args.State)
            {
                case TaskState.Started:
                    m_syncTree.MarkDownloadStarted(args.Data);
                    if (m_state != SyncState.Synchronizing)
                    {
                        RaiseEvent(SyncState.Synchronizing);
                    }
                    break;
                case TaskState.Error_InternetError:
                    // On a network error the file's state is recorded first. The server is then
                    // asked whether the file still exists, and only a clear not-found reply
                    // removes it from the tree, because that check returns true on any failure.
                    m_syncTree.UpdateFile(args.Data, args.State, SyncAction.Download);
                    if (!ServerUtil.IsServerFileExistsForDownloadChecking(args.Data.LogicalPath))
                    {
                        m_syncTree.Delete(args.Data);
                    }
                    break;
                case TaskState.Cancel:
                    m_syncTree.MarkDownloadCancel(args.Data);
                    break;
                case TaskState.DownloadCompleted:
                    m_syncTree.MarkDownloadComplete(args.Data);
                    break;
                case TaskState.SyncCompleted:
                    m_syncTree.MarkSyncCompleteForDownload(args.Data.LogicalPath, args.Data.LocalFullPath);
                    break;
                case TaskState.Error_DiskIsFull:
                    // Disk full only posts a notification and leaves the tree unchanged. States
                    // not listed here also leave the tree unchanged.
                    NotificationCenter.DefaultCenter.Post(new Notification(NotificationCode.SyncDiskFreeSpaceNotEnough));
                    break;
            }

            // ReportCompletedTask acts only on SyncCompleted, so for other states this call does
            // nothing.
            ReportCompletedTask(args.Data, args.State, true);
            SyncTreeStatus newStatus = m_syncTree.Status;
            CompareStates(oldStatus, newStatus);
        }

        /// <summary>
        /// Unlike downloads, any state not listed here falls to default and is written to the tree
        /// as an upload. Started raises Synchronizing before marking the tree, the reverse of the
        /// download order.
        /// </summary>
        private void UploadController_TaskChanged(object sender, TaskEventArgs args, params object[] addtionalParams)
        {
            StringBuilder message = new StringBuilder();
            message.AppendFormat("TaskChanged from UploadController, State: {1}, File: {0}. ", args.Data.LogicalPath, args.State);
            if (!string.IsNullOrEmpty(args.ErrorString))
            {
                message.AppendLine(string.Format("Message: {0}", args.ErrorString));
            }
            Trace.Information(message.ToString());

            SyncTreeStatus oldStatus = m_syncTree.Status;
            switch (args.State)
            {
                case TaskState.Started:
                    if (m_state != SyncState.Synchronizing)
                    {
                        RaiseEvent(SyncState.Synchronizing);
                    }
                    m_syncTree.MarkUploadStarted(args.Data);
                    break;
                case TaskState.SyncCompleted:
                    m_syncTree.MarkUploadComplete(args.Data);
                    break;
                case TaskState.Error_InternetError:
                    // An internet error whose error string is exactly 50303 leaves the tree
                    // untouched. Every other internet error is recorded as an upload state.
                    if (string.Compare(args.ErrorString, "50303") != 0)
                    {
                        m_syncTree.UpdateFile(args.Data, args.State, SyncAction.Upload);
                    }
                    break;
                case TaskState.Error_DiskIsFull:
                    NotificationCenter.DefaultCenter.Post(new Notification(NotificationCode.SyncDiskFreeSpaceNotEnough));
                    break;
                default:
                    Trace.Warning(args.ErrorString);
                    m_syncTree.UpdateFile(args.Data, args.State, SyncAction.Upload);
                    break;
            }

            ReportCompletedTask(args.Data, args.State, true);
            SyncTreeStatus newStatus = m_syncTree.Status;
            CompareStates(oldStatus, newStatus);
        }

        private void LocalController_TaskChanged(object sender, TaskEventArgs args, params object[] addtionalParams)
        {
            StringBuilder message = new StringBuilder();
            message.AppendFormat("TaskChanged from LocalController, State: {1}, File: {0}. ", args.Data.LogicalPath, args.State);
            if (!string.IsNullOrEmpty(args.ErrorString))
            {
                message.AppendLine(string.Format("Message: {0}", args.ErrorString));
            }
            Trace.Information(message.ToString());

            // Completion is reported before the old status is read. The tree changes only for
            // completed DeleteLocal and CreateLocalFolder actions, and all other actions and
            // states leave it as it was.
            ReportCompletedTask(args.Data, args.State, true);
            SyncTreeStatus oldStatus = m_syncTree.Status;
            if (args.State == TaskState.SyncCompleted)
            {
                switch (args.Action)
                {
                    case SyncAction.DeleteLocal:
                        m_syncTree.MarkDeleteLocalComplete(args.Data);
                        break;
                    case SyncAction.CreateLocalFolder:
                        m_syncTree.MarkCreateLocalFolderComplete(args.Data);
                        break;
                }
            }

            SyncTreeStatus newStatus = m_syncTree.Status;
            CompareStates(oldStatus, newStatus);
        }

        private void ServerController_TaskChanged(object sender, TaskEventArgs args, params object[] addtionalParams)
        {
            StringBuilder message = new StringBuilder();
            message.AppendFormat("TaskChanged from ServerController, State: {1}, File: {0}, action {2}", args.Data.LogicalPath, args.State, args.Action);
            if (!string.IsNullOrEmpty(args.ErrorString))
            {
                message.AppendLine(string.Format("Message: {0}", args.ErrorString));
            }
            Trace.Information(message.ToString());

            ReportCompletedTask(args.Data, args.State, true);
            SyncTreeStatus oldStatus = m_syncTree.Status;
            // Completed actions update the tree by kind. Other states, except internet errors, are
            // written with the reported action, and internet errors leave the tree unchanged.
            if (args.State == TaskState.SyncCompleted)
            {
                switch (args.Action)
                {
                    case SyncAction.CreateServerFolder:
                        m_syncTree.UpdateFile(args.Data, args.State, SyncAction.CreateServerFolder);
                        break;
                    case SyncAction.RenameServer:
                        // For renames the first extra parameter must hold the new local full path,
                        // which is turned into a logical path before the tree entry is renamed.
                        string newLocalFullPath = addtionalParams[0] as string;
                        string newLogicalPath = Utils.GetLogicalPathFromLocalFullPath(newLocalFullPath);
                        m_syncTree.Rename(args.Data.LogicalPath, newLogicalPath, args.State);
                        break;
                    case SyncAction.DeleteServer:
                        m_syncTree.Delete(args.Data);
                        break;
                    case SyncAction.CreateServerFile:
                        m_syncTree.UpdateFile(args.Data, args.State, SyncAction.CreateServerFile);
                        break;
                }
            }
            else if (args.State != TaskState.Error_InternetError)
            {
                m_syncTree.UpdateFile(args.Data, args.State, args.Action);
            }

            SyncTreeStatus newStatus = m_syncTree.Status;
            CompareStates(oldStatus, newStatus);
        }

        /// <summary>
        /// For example, old SyncInProgress and new Synchronized, with m_state Synchronizing, raises
        /// Synchronized. An unchanged status raises nothing, and statuses other than the three
        /// listed are ignored.
        /// </summary>
        private void CompareStates(SyncTreeStatus oldStatus, SyncTreeStatus newStatus)
        {
            if (oldStatus == newStatus)
            {
                return;
            }

            switch (newStatus)
            {
                case SyncTreeStatus.SyncInProgress:
                    if (m_state != SyncState.Synchronizing)
                    {
                        RaiseEvent(SyncState.Synchronizing);
                    }
                    break;
                case SyncTreeStatus.Synchronized:
                    if (m_state != SyncState.Synchronized)
                    {
                        RaiseEvent(SyncState.Synchronized);
                    }
                    break;
                case SyncTreeStatus.Error:
                    if (m_state != SyncState.Error)
                    {
                        RaiseEvent(SyncState.Error);
                    }
                    break;
            }
        }

        /// <summary>
        /// Every call in this class passes updateSize as true, so each completed task raises both
        /// TaskCompleted and, when it has subscribers, StorageSizeChanged.
        /// </summary>
        private void ReportCompletedTask(SyncFileInfo data, TaskState state, bool updateSize)
        {
            string logicalPath = data.LogicalPath;
            if (state == TaskState.SyncCompleted)
            {
                RaiseTaskCompletedEvent(logicalPath, data.Name);
                if (updateSize && StorageSizeChanged != null)
                {
                    StorageSizeChanged();
                }
            }
        }

        private void RaiseTaskCompletedEvent(string logicalPath, string name)
        {
            // Raises the event only when there are subscribers, passing a simple args object with
            // the path and name.
            if (TaskCompleted != null)
            {
                SyncTaskSimpleArgs args = new SyncTaskSimpleArgs();
                args.LogicalPath = logicalPath;
                args.Name = name;
                TaskCompleted(args);
            }
        }

        private void RaiseEvent(SyncState state)
        {
            // m_state is set before the switch, so it changes even when there is no subscriber or
            // the event is skipped. The flag sent to listeners is as follows. Initialized and
            // SyncStarted carry IsModifiedSynchronization, and SyncCompleted carries
            // IsCompleteSynchronization; each of the three falls back to false when settings are
            // null. Stopped and Error always carry true, and Comparing is sent only when modified
            // synchronization is on. NotStarted raises nothing.
            m_state = state;
            switch (state)
            {
                case SyncState.DownloadingList:
                    if (Initialized != null)
                    {
                        if (UserSettings.CurrentSettingInfo != null && UserSettings.CurrentSettingInfo.IsModifiedSynchronization)
                        {
                            Initialized(new SyncEventArgs(true));
                            return;
                        }
                        Initialized(new SyncEventArgs(false));
                    }
                    break;
                case SyncState.Comparing:
                    if (SyncCheckingUpdates != null && UserSettings.CurrentSettingInfo != null && UserSettings.CurrentSettingInfo.IsModifiedSynchronization)
                    {
                        SyncCheckingUpdates(new SyncEventArgs(true));
                    }
                    break;
                case SyncState.Synchronizing:
                    if (SyncStarted != null)
                    {
                        if (UserSettings.CurrentSettingInfo != null && UserSettings.CurrentSettingInfo.IsModifiedSynchronization)
                        {
                            SyncStarted(new SyncEventArgs(true));
                            return;
                        }
                        SyncStarted(new SyncEventArgs(false));
                    }
                    break;
                case SyncState.Synchronized:
                    if (SyncCompleted != null)
                    {
                        if (UserSettings.CurrentSettingInfo != null && UserSettings.CurrentSettingInfo.IsCompleteSynchronization)
                        {
                            SyncCompleted(new SyncEventArgs(true));
                            return;
                        }
                        SyncCompleted(new SyncEventArgs(false));
                    }
                    break;
                case SyncState.Stopped:
                    if (SyncStopped != null)
                    {
                        SyncStopped(new SyncEventArgs(true));
                    }
                    break;
                case SyncState.Error:
                    if (SyncError != null)
                    {
                        SyncError(new SyncEventArgs(true));
                    }
                    break;
            }
        }

        /// <summary>
        /// Stop fills TotalActiveCount, and each Controller_Stopped callback adds one to
        /// StoppedCount until the two are equal.
        /// </summary>
        private class ControllerStopHelper
        {
            public int TotalActiveCount;
            public int StoppedCount;

            public void Reset()
            {
                TotalActiveCount = 0;
                StoppedCount = 0;
            }
        }

        public enum SyncState
        {
            /// <summary>
            /// NotStarted is only the starting value, set by the constructor.
            /// </summary>
            NotStarted = 0,
            DownloadingList = 1,
            Comparing = 2,
            Synchronizing = 3,
            Synchronized = 4,
            Stopped = 5,
            Error = 6,
        }
    }
}
