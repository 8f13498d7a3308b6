/*
 * Keeps the synced tree of files and folders and turns local file events and server updates into
 * sync actions for the controllers. Local monitor callbacks only append FileChange records to
 * m_changeList under m_locker; a single worker thread, started by Start, takes them from the front
 * and sends each to the handler for its change type, queuing some failures again at the back.
 * Server updates are fetched once in Initialize and then on each monitor check, merged into the
 * node tree through SyncMerger and SyncNodeAdapter, and each resulting action goes to the first
 * controller that supports it. Controllers report progress through the Mark*, UpdateFile, Rename
 * and Delete methods, which write to the adapter and mostly refresh the cached completion flag
 * behind Status. Handlers must be set before Initialize, and Release undoes Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;

using Tracing;

using ElveLor.Core.Handlers;
using ElveLor.Core.Controllers;
using System.Net;

namespace ElveLor.Core.Hierachy
{
    //link to file monitor and sync action manager                  
    internal class SyncTree
    {
        public delegate void TreeCompleteChangedHandler(object o, SyncTreeStatus oldValue, SyncTreeStatus newValue);
        /// <summary>
        /// Raised only from InitializeTasks, when the first merge produces no actions; periodic
        /// checks never raise it.
        /// </summary>
        public event NoUpdateFoundHandler NoUpdateFound;
        /// <summary>
        /// HandleFileChanged is the only caller, and it always passes SyncInProgress as the old
        /// value.
        /// </summary>
        public event TreeCompleteChangedHandler CompleteChanged;

        private string m_rootPath;
        /// <summary>
        /// Created in Initialize, given the node adapter in InitializeTasks, started at the end of
        /// Initialize and stopped in Release.
        /// </summary>
        private SyncTreeDB m_db;
        private SyncMerger m_merger;
        /// <summary>
        /// Its Checked event runs PeriodicallyCheck on the monitor's thread.
        /// </summary>
        private ServerFileMonitor m_serverMonitor;
        private LocalFileMonitor m_localFileMonitor;

        /// <summary>
        /// Replaced by the constructor's argument and handed to the server monitor's CheckInterval
        /// in Initialize.
        /// </summary>
        private int m_checkInterval = 60;

        static SyncTree()
        {
            // Mono closes its network-change socket when the last handler is removed (Release),
            // and a handler added after that (Start) can crash the process. This one keeps the
            // socket open.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += delegate { };
        }

        /// <summary>
        /// Only the interval and the merger are set up here; the monitors, database and node
        /// adapter come from Initialize, so Initialize must run before Release or any Mark method.
        /// </summary>
        public SyncTree(int checkInterval)
        {
            m_checkInterval = checkInterval;

            m_merger = new SyncMerger(this);           
        }

        /// <summary>
        /// Made in InitializeTasks and shared with the database and every handler, so all of them
        /// read and write the same node tree.
        /// </summary>
        private SyncNodeAdapter m_nodeAdapter;

        #region Sync controlling thread        
        private Thread m_workThread;
        /// <summary>
        /// Cleared by Release; the worker checks it once per pass and leaves the loop after
        /// finishing the change it holds.
        /// </summary>
        private bool m_working;
        private readonly object m_locker = new object();
        /// <summary>
        /// Pending local changes in arrival order. The monitor callbacks add to it, the worker
        /// removes from index 0, and a failed change is added back at the end, so later changes are
        /// not blocked behind it. Every access is inside lock (m_locker).
        /// </summary>
        private List<FileChange> m_changeList = new List<FileChange>();        
        
        List<IHandler> m_handlers;
        /// <summary>
        /// Set-only. It must be assigned before Initialize, because InitializeTasks hands each
        /// handler the node adapter, and RaiseSyncActionDetectedEvent enumerates the list, which
        /// throws on null.
        /// </summary>
        public List<IHandler> Handlers
        {
            set { m_handlers = value; }
        }

        /// <summary>
        /// Seeded in Start from the current interface state, then updated by the availability
        /// event.
        /// </summary>
        bool m_isNetworkAvailable;

        /// <summary>
        /// Called at the end of Initialize, after the tree is loaded and the monitors run. The
        /// network flag is read before the handlers are attached, and the worker starts last so
        /// that it finds both in place.
        /// </summary>
        private void Start()
        {            
            m_isNetworkAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            Tracing.Trace.Warning("m_isNetworkAvailable is {0}", m_isNetworkAvailable);
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            WebEngine.SELRENEXRequest.ConnectionStatusChanged += SELRENEXRequest_ConnectionStatusChanged;

            m_working = true;
            m_workThread = new Thread(Work);
            m_workThread.Name = "SyncTreeWorker";
            m_workThread.Start();
        }

        void NetworkChange_NetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            Tracing.Trace.Warning("SyncTree: connetion status changed {0}", e.IsAvailable);
            m_isNetworkAvailable = e.IsAvailable;
        }
        /// <summary>
        /// Forwards the web layer's connection state as a ServerConnectionLost notification;
        /// IsConnectionLost tells whether the connection was lost or regained.
        /// </summary>
        void SELRENEXRequest_ConnectionStatusChanged(bool isConnectionLost)
        {
            Notification notify = new Notification( NotificationCode.ServerConnectionLost);
            notify.IsConnectionLost = isConnectionLost;
            Tracing.Trace.Warning("-------------------connection status changed...");
            NotificationCenter.DefaultCenter.Post(notify);
        }

        /// <summary>
        /// Worker loop: one queued change per pass, dispatched by its WatcherChangeTypes value. A
        /// lost connection or no network adds a one-second pause to the pass before the queue is
        /// read.
        /// </summary>
        private void Work()
        {
            while (m_working)
            {
                if (WebEngine.SELRENEXRequest.IsConnectionLost)
                {
                    Thread.Sleep(1000);
                }

                if (!m_isNetworkAvailable)
                {                    
                    Thread.Sleep(1000);
                }

                FileChange fc = null;

                // Only the removal happens under the lock; the handler runs outside it, so monitor
                // callbacks can keep adding while a change is processed.
                lock (m_locker)
                {
                    if(m_changeList.Count > 0)
                    {
                        fc = m_changeList[0];
                        m_changeList.Remove(fc);
                    }
                }

                // An empty queue idles for 200 ms before m_working is checked again.
                if (fc == null)
                {
                    Thread.Sleep(200);
                    continue;
                }

                switch (fc.ChangeType)
                {
                    case System.IO.WatcherChangeTypes.Deleted:
                        // The result is not looked at, so a delete that fails is not queued again.
                        HandleFileDeleted(fc);
                        break;
                    case System.IO.WatcherChangeTypes.Created:
                        // A create that fails, including when no create handler is registered,
                        // goes to the back of the queue and is tried on a later pass.
                        if (!HandleFileCreated(fc))
                        {
                            Tracing.Trace.Warning("HandleFileCreated failed at {0}. Add back to the list",
                                                    fc.OldName);
                            lock (m_locker)
                            {
                                m_changeList.Add(fc);
                            }
                        }
                        break;
                    case System.IO.WatcherChangeTypes.Changed:

                        // There are three outcomes: Unknown queues the same change again,
                        // NeedCreate queues it again as a create, and any other code drops it.
                        HandlerErrorCode rst = HandleFileChanged(fc);
                        if (rst == HandlerErrorCode.Unknown)
                        {
                            Tracing.Trace.Warning("HandleFileChanged failed at {0}. Add back to the list",
                                                   fc.OldName);
                            lock (m_locker)
                            {
                                m_changeList.Add(fc);
                            }
                        }
                        else if (rst == HandlerErrorCode.NeedCreate)
                        {
                            Tracing.Trace.Warning("HandleFileChanged failed at {0}. Back to the list as a new created file",
                                                    fc.OldName);
                            // The same FileChange object is changed in place, so on its next turn
                            // it goes through HandleFileCreated with OldName as the path.
                            fc.ChangeType = System.IO.WatcherChangeTypes.Created;
                            lock (m_locker)
                            {
                                m_changeList.Add(fc);
                            }
                        }
                        break;
                    case System.IO.WatcherChangeTypes.Renamed:
                        // HandleFileRenamed catches its own exceptions, so a failing rename does
                        // not end the loop.
                        HandleFileRenamed(fc);
                        break;
                    default:
                        break;
                }
            }

            Tracing.Trace.Information("SyncTree Stopped");
        }       

        /// <summary>
        /// Undoes Initialize in order: it detaches the network and connection handlers, tells the
        /// worker to stop, then stops both monitors and the database. The worker is not waited for,
        /// so a change it holds may still be handled after this returns.
        /// </summary>
        public void Release()
        {
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            ElveLor.WebEngine.SELRENEXRequest.ConnectionStatusChanged -= SELRENEXRequest_ConnectionStatusChanged;

            m_working = false;

            m_localFileMonitor.Stop();
            m_serverMonitor.Stop();

            if (m_db != null)
            {
                m_db.Stop();
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Builds the monitors and database, then loads and merges the tree before any monitor
        /// event is subscribed, so the local callbacks, which read m_nodeAdapter, never run without
        /// an adapter. Network failures during the first fetch come out of InitializeTasks as
        /// IXBEFENException; any WebException reaching the catch is rethrown unchanged.
        /// </summary>
        public void Initialize(string rootPath)
        {
            m_rootPath = rootPath;           
            m_serverMonitor = new ServerFileMonitor();
            m_serverMonitor.CheckInterval = m_checkInterval;
            m_localFileMonitor = new LocalFileMonitor(m_rootPath);
            m_db = new SyncTreeDB();
                        
            Tracing.Trace.Information("SyncTree, Loading last time files");
            try
            {
                InitializeTasks(m_db);
                m_localFileMonitor.FileDeleted += LocalFileMonitor_FileDeleted;
                m_localFileMonitor.FileRenamed += LocalFileMonitor_FileRenamed;                
                m_localFileMonitor.FileCreated += LocalFileMonitor_FileCreated;
                m_localFileMonitor.FileChanged += LocalFileMonitor_FileChanged;
                m_localFileMonitor.Start();

                m_serverMonitor.Checked += ServerMonitor_Checked;
                m_serverMonitor.Start();

                m_db.Start();
                Start();
            }
            catch (WebException)
            {
                throw;
            }
        }

        private void InitializeTasks(SyncTreeDB db)
        {
            ServerUpdate su = null;
            // The root path gets a trailing separator, so /home/u/Sync becomes /home/u/Sync/; a
            // new root node's logical path and the merger both use this form.
            string rootPath = m_rootPath + System.IO.Path.DirectorySeparatorChar;

            Tracing.Trace.Information("SyncTree, Initialize tasks");
            SyncNode root = db.Initialize();
            // With no saved tree, a fresh root node is made for the root path and the tree starts
            // empty.
            if (root == null)
            {
                string logicalPath = Utils.GetLogicalPathFromLocalFullPath(rootPath);
                root = new SyncNode(logicalPath, false, null);
            }
                        
            m_nodeAdapter = new SyncNodeAdapter(root, true);
            
            // The database, the handlers and this class must all point at the same adapter before
            // the merge writes into it.
            db.Adapter = m_nodeAdapter;
            if (m_handlers != null)
            {
                foreach (IHandler handler in m_handlers)
                {
                    handler.Adapter = m_nodeAdapter;
                }
            }

            IDictionary<SyncFileInfo, SyncAction> actions = null;

            string lastSyncTime;
            try
            {
                lastSyncTime = m_nodeAdapter.LastSyncDateTime;
                // With no recorded sync time, as on a first run, the full item list is requested;
                // otherwise only the updates since that time.
                if (string.IsNullOrEmpty(lastSyncTime))
                {
                    su = m_serverMonitor.GetItemList();
                }
                else
                {
                    su = m_serverMonitor.GetUpdates(lastSyncTime);
                }

                Tracing.Trace.Information("SyncTree, Retrieved server updates");
                // The merger returns the actions to run, each keyed by its SyncFileInfo.
                actions = m_merger.Merge(m_db, rootPath, su);
            }
            catch (WebException ex)
            {
                Tracing.Trace.Warning("webexception when checking update");
                // Wrapping the error in IXBEFENException with FailedToGetUpdateDueToNetWorkError
                // leaves the rest undone: no actions are dispatched and the sync time stays where
                // it was.
                throw new IXBEFENException("SyncTree, failed to get update", ex, IXBEFENErrorCode.FailedToGetUpdateDueToNetWorkError);
            }

            // EndUpdate on the root path closes the merge for the whole tree, and the completion
            // cache is refreshed from the result before any action is handed out.
            m_nodeAdapter.EndUpdate(m_nodeAdapter.RootNode.LogicalPath);
            UpdateCompletedStatus(m_nodeAdapter);                            
            
            Tracing.Trace.Information("SyncTree, Merged tasks");

            // Each merged action is sent to the controllers; an empty result raises NoUpdateFound
            // instead.
            if (actions != null && actions.Count > 0)
            {
                foreach (var item in actions)
                {
                    RaiseSyncActionDetectedEvent(item.Key, item.Value);
                }
            }
            else
            {
                //no changed found, raise a proper event to application                
                RaiseNoUpdateFoundEvent();
            }

            // The sync time advances only after the actions have been dispatched. If a fetch
            // throws, it is not advanced and the next check asks again from the same point. A
            // reply without a time ("no change", or a refused check) keeps it too.
            if (su != null && !string.IsNullOrEmpty(su.CheckDateTime))
            {
                m_nodeAdapter.LastSyncDateTime = su.CheckDateTime;
            }
        }
        #endregion

        #region Long Operations from server monitor
        /// <summary>
        /// Periodic counterpart of InitializeTasks, run from ServerMonitor_Checked. It differs in
        /// using MergePeriodicalUpdate, in refreshing storage info when an update reply arrives, in
        /// closing the merge inside the try, and in raising no NoUpdateFound when nothing changed.
        /// </summary>
        internal void PeriodicallyCheck()
        {
            Tracing.Trace.Information("==PeriodicallyCheck==");
        
            string rootPath = m_rootPath + System.IO.Path.DirectorySeparatorChar;

            ServerUpdate su = null;
            IDictionary<SyncFileInfo, SyncAction> actions = null;
            try
            {
                string lastSyncTime = m_nodeAdapter.LastSyncDateTime;
                if (string.IsNullOrEmpty(lastSyncTime))
                {
                    su = m_serverMonitor.GetItemList();
                }
                else
                {
                    su = m_serverMonitor.GetUpdates(lastSyncTime);
                    if (su != null)
                    {
                        //periodically check the storage usage if new update found                        
                        StorageOwner.Current.GetStorageInfo();
                    }
                }

                // su may be null here; the merge, EndUpdate and cache refresh still run.
                actions = m_merger.MergePeriodicalUpdate(m_db, rootPath, su);
                m_nodeAdapter.EndUpdate(m_nodeAdapter.RootNode.LogicalPath);
                UpdateCompletedStatus(m_nodeAdapter);
            }
            catch (WebException ex)
            {
                Tracing.Trace.Warning("webexception when checking update periodically");
                throw new IXBEFENException("Failed to get periodical update", ex, IXBEFENErrorCode.FailedToGetUpdateDueToNetWorkError);
            }

            if (actions != null && actions.Count > 0)
            {
                foreach (var item in actions)
                {
                    RaiseSyncActionDetectedEvent(item.Key, item.Value);
                }
            }           

            // As in InitializeTasks, the sync time moves forward only after dispatch, and only
            // when the reply carries a time.
            if (su != null && !string.IsNullOrEmpty(su.CheckDateTime))
            {
                m_nodeAdapter.LastSyncDateTime = su.CheckDateTime;
            }
            Tracing.Trace.Information("==PeriodicallyCheck, END==");
        }       
        #endregion

        #region Actions handlings

        #region Get Handler

        /// <summary>
        /// Linear search over the handler list; the first handler with the matching type wins, and
        /// null comes back when none matches or no list was set.
        /// </summary>
        private IHandler GetHandler(HandlerType type)
        {
            if (m_handlers == null)
            {
                return null;
            }

            foreach (IHandler hr in m_handlers)
            {
                if (hr.HandlerType == type)
                {
                    return hr;
                }
            }

            return null;
        }
        #endregion
        
        #region LocalFileMonitor_FileCreated
        /// <summary>
        /// Creates are queued unconditionally, so repeated events for one path give repeated
        /// entries.
        /// </summary>
        private void LocalFileMonitor_FileCreated(string fullPath, DateTime dt)
        {
            lock (m_locker)
            {
                m_changeList.Add(new FileChange(System.IO.WatcherChangeTypes.Created, fullPath, string.Empty, dt));
            }
        }

        /// <returns>true if operations handled, false</returns>
        private bool HandleFileCreated(FileChange fc)
        {
            Tracing.Trace.Information("SyncTree, HandleFileCreated for {0}",
                                       fc.OldName);            
            
            // Only Success counts as handled. Any other code, or no create handler at all, returns
            // false, which makes the worker and HandleFileRenamed queue the change again.
            IHandler ch = GetHandler(HandlerType.LocalFileCreated);
            if (ch != null)
            {
                HandlerErrorCode rst = ch.Do(fc);
                if (rst == HandlerErrorCode.Success)
                {
                    return true;
                }
                return false;
            }            

            return false;
        }
        #endregion

        #region LocalFileMonitor_FileDeleted
        /// <summary>
        /// Filters deletes before queuing: paths with no node in the tree, and nodes in the
        /// DownloadCompleted state set by MarkDownloadComplete, are dropped and never reach the
        /// worker. The lookup runs under m_locker together with the append.
        /// </summary>
        private void LocalFileMonitor_FileDeleted(string fullPath, DateTime dt)
        {
            lock (m_locker)
            {
                string logicalPath = Utils.GetLogicalPathFromLocalFullPath(fullPath);
                SyncNode node = m_nodeAdapter.GetNode(logicalPath);
                if (node != null)
                {
                    if (node.State != TaskState.DownloadCompleted)
                    {
                        m_changeList.Add(new FileChange(System.IO.WatcherChangeTypes.Deleted, fullPath, string.Empty, dt));
                    }
                }
            }
        }

        /// <returns>true if operation is handled, false otherwise</returns>
        private bool HandleFileDeleted(FileChange fc)
        {
            Tracing.Trace.Information("SyncTree, HandleFileDeleted at {0}.", fc.OldName);
            
            // Returns true only on Success; the worker ignores the result, and HandleFileRenamed
            // calls it without checking.
            IHandler ch = GetHandler(HandlerType.LocalFileDeleted);
            if (ch != null)
            {
                HandlerErrorCode rst = ch.Do(fc);

                if (rst == HandlerErrorCode.Success)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region LocalFileMonitorFileRenamed
        /// <summary>
        /// Renames keep both paths: OldName is the path before the rename, NewName the path after.
        /// </summary>
        private void LocalFileMonitor_FileRenamed(string oldFullPath, string newFullPath, DateTime dt)
        {
            lock (m_locker)
            {
                m_changeList.Add(new FileChange(System.IO.WatcherChangeTypes.Renamed, oldFullPath, newFullPath, dt));
            }
        }

        /// <summary>
        /// Handles a rename through the renamed-file handler; what it does not take is handled as
        /// a file created at the new name and deleted at the old name
        /// </summary>
        private void HandleFileRenamed(FileChange fc)
        {
            Tracing.Trace.Information("SyncTree, HandleFileRenamed at {0}", fc.OldName);

            // Any exception from the handlers is logged and swallowed, so the worker thread keeps
            // running.
            try
            {
                // The fallback runs when no rename handler exists or when it returns any code
                // other than Success, such as NeedCreate.
                IHandler renamedHandler = GetHandler(HandlerType.LocalFileRenamed);
                if (renamedHandler != null && renamedHandler.Do(fc) == HandlerErrorCode.Success)
                {
                    return;
                }

                //creating; a creation that fails is queued again, as the worker does
                FileChange newfc = new FileChange(System.IO.WatcherChangeTypes.Created, fc.NewName,
                                                  string.Empty, fc.OccuredTime);
                // The create comes first and is queued again at the back if it fails; the delete
                // of the old path follows at once with the original change, whose OldName is the
                // old path.
                if (!HandleFileCreated(newfc))
                {
                    lock (m_locker)
                    {
                        m_changeList.Add(newfc);
                    }
                }

                //deleting
                HandleFileDeleted(fc);
            }
            catch (Exception ex)
            {
                Tracing.Trace.Warning("HandleFileRenamed, error {0}", ex);
            }
        }
        #endregion

        #region LocalFileMonitorFileChanged
        /// <summary>
        /// Coalesces modifications: while a Changed entry for the same path is still queued,
        /// further events for it add nothing, so three saves before the worker reaches the file
        /// give one entry. An entry the worker has turned into Created no longer matches, so a
        /// later change is queued again.
        /// </summary>
        private void LocalFileMonitor_FileChanged(string fullPath, DateTime dt)
        {
            lock (m_locker)
            {
                bool exists = false;
                foreach (FileChange fc in m_changeList)
                {
                    if (fc.OldName == fullPath &&
                        fc.ChangeType == System.IO.WatcherChangeTypes.Changed)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    m_changeList.Add(new FileChange(System.IO.WatcherChangeTypes.Changed, fullPath, string.Empty, dt));
                }
            }
        }

        /// <summary>
        /// Returns the handler's code for the worker to act on, or Unknown when no change handler
        /// is registered, which the worker queues again.
        /// </summary>
        private HandlerErrorCode HandleFileChanged(FileChange fc)
        {
            Tracing.Trace.Information("SyncTree, HandleFileChanged at {0}", fc.OldName);

            IHandler ch = GetHandler(HandlerType.LocalFileChanged);
            if (ch != null)
            {                
                HandlerErrorCode rst = ch.Do(fc);

                if (rst == HandlerErrorCode.Success)
                {
                    // After a success the cache is refreshed, and CompleteChanged reports the move
                    // from SyncInProgress to the current Status.
                    UpdateCompletedStatus(m_nodeAdapter);
                    if (CompleteChanged != null)
                    {
                        CompleteChanged(this, SyncTreeStatus.SyncInProgress, Status);
                    }
                }
                return rst;
            }

            return HandlerErrorCode.Unknown;
        }
        #endregion
        #endregion

        #region Status Checking
        #region Internal
        /// <summary>
        /// Synchronized comes from the cached flag, which is only as fresh as the last
        /// UpdateCompletedStatus call, while AreAllError is read from the adapter each time. With
        /// neither set, the tree counts as in progress.
        /// </summary>
        public SyncTreeStatus Status
        {
            get
            {
                if (m_areAllCompleted)
                {
                    return SyncTreeStatus.Synchronized;
                }
                if (m_nodeAdapter.AreAllError)
                {
                    return SyncTreeStatus.Error;
                }
                return SyncTreeStatus.SyncInProgress;
            }
        }

        /// <summary>
        /// Value stored to avoid recalcuate it in this class. It is like a cache for performance purpose
        /// </summary>
        bool m_areAllCompleted;

        /// <summary>
        /// Call this method to refresh the value stored in this class. This method is supposed to be called
        /// once whenever the storage is changed
        /// </summary>
        private void UpdateCompletedStatus(SyncNodeAdapter adapter)
        {
            m_areAllCompleted = adapter.AreAllCompleted;
        }
        #endregion

        #region Handlers for several other controllers (which don't listen to events inside)
        #region LocalFileDownload Started
        /// <summary>
        /// After the server informs us to download a file, we update the 
        /// status to started. However, at this point we don't know the local path. So we just update with its
        /// logical path
        /// </summary>
        public void MarkDownloadStarted(SyncFileInfo data)
        {
            // The cache is refreshed only when the adapter reports the update as applied.
            if (m_nodeAdapter.Update(data.LogicalPath, TaskState.Started, SyncAction.Download))
            {
                UpdateCompletedStatus(m_nodeAdapter);
            }
        }

        /// <summary>
        /// Drops the node of a cancelled download unless an upload has taken it over; the
        /// completion cache is not refreshed here.
        /// </summary>
        public void MarkDownloadCancel(SyncFileInfo data)
        {
            SyncNode node = m_nodeAdapter.GetNode(data.LogicalPath);
            if (node != null)
            {
                Tracing.Trace.Information("MarkDownloadCancel, action {0}, state {1}",
                                           node.Action, node.State);

                //this case if the file gets changed when downloading
                if (node.Action == SyncAction.Upload)
                {
                    return;
                }

                m_nodeAdapter.DeleteNode(node.LogicalPath);
            }
        }
        #endregion

        #region LocalFileDownload claimed completed
        /// <summary>
        /// Sets DownloadCompleted, the state that makes LocalFileMonitor_FileDeleted ignore deletes
        /// for this node; returns false and logs when the adapter refuses the update.
        /// </summary>
        public bool MarkDownloadComplete(SyncFileInfo data)
        {
            SyncNode node = m_nodeAdapter.GetNode(data.LogicalPath);
            if (m_nodeAdapter.Update(node, TaskState.DownloadCompleted, SyncAction.Download))
            {
                return true;
            }

            Tracing.Trace.Warning("SyncTree, MarkDownloadComplete failed at {0}", data.LogicalPath);
            return false;
        }

        /// <summary>
        /// Final step of a download. It stamps the local modified time with the current time,
        /// promotes NextVersion to LastSyncVersion and records its hash as the stage record, then
        /// marks the node SyncCompleted and refreshes the cache. Paths not in the tree are ignored.
        /// </summary>
        internal void MarkSyncCompleteForDownload(string logicalPath, string localFullPath)
        {
            if (m_nodeAdapter.HasNode(logicalPath))
            {
                SyncNode node = m_nodeAdapter.GetNode(logicalPath);
                                
                node.LastLocalModifiedTime = System.DateTime.Now;
                Tracing.Trace.Information("Mark sync complete for download,  local time {0}", 
                    node.LastLocalModifiedTime.ToString("yyyyMMddHHmmssfff"));
                SyncVersion version = node.NextVersion;
                // Without a next version or its hash, the versions are left as they were, but the
                // node is still marked SyncCompleted.
                if(version != null && !string.IsNullOrEmpty(version.HashValue))
                {                    
                    node.LastSyncVersion = new SyncVersion(version.HashValue,
                        version.ModifiedDateTime);
                    node.NextVersion = null;                  
                    DataAccessLayer.Instance.SetStageRecord(StorageOwner.Current.AccountName, logicalPath, version.HashValue);
                }
                else
                {
                    Tracing.Trace.Warning("MarkDownloadComplete, md5 is null at {0}",
                                                node.LogicalPath);
                }                                                
                m_nodeAdapter.Update(node, TaskState.SyncCompleted, SyncAction.Download);
                UpdateCompletedStatus(m_nodeAdapter);
                Tracing.Trace.Information("MarkDownloadComplete, updated adapter, state {0}",
                                           node.State);
            }
        }       
        #endregion

        void ServerMonitor_Checked()
        {
            // The server check runs on the monitor's thread. A WebException wrapped as
            // IXBEFENException propagates back to the monitor.
            PeriodicallyCheck();
        }

        #region LocalFileDownload claimed deleted node complete
        /// <summary>
        /// Removes the node once its local delete is done; a path not in the tree changes nothing.
        /// </summary>
        public void MarkDeleteLocalComplete(SyncFileInfo data)
        {
            if (m_nodeAdapter.HasNode(data.LogicalPath))
            {                
                m_nodeAdapter.DeleteNode(data.LogicalPath);
                UpdateCompletedStatus(m_nodeAdapter);
            }
        }
        #endregion

        #region LocalFileDownload claimed create folder complete
        /// <summary>
        /// Marks a locally created folder as synced, keeping CreateLocalFolder as its action.
        /// </summary>
        public void MarkCreateLocalFolderComplete(SyncFileInfo data)
        {
            if (m_nodeAdapter.HasNode(data.LogicalPath))
            {
                SyncNode node = m_nodeAdapter.GetNode(data.LogicalPath);
                m_nodeAdapter.Update(node, TaskState.SyncCompleted, SyncAction.CreateLocalFolder);

                Tracing.Trace.Information("SyncTree, MarkCreateLocalFolderComplete, updated adapter, state {0}",
                                            node.State);
                UpdateCompletedStatus(m_nodeAdapter);
            }
        }
        #endregion

        #region LocalFile Upload Started
        /// <summary>
        /// Marks the node as uploading; the cache is refreshed only when the adapter applies the
        /// update.
        /// </summary>
        public void MarkUploadStarted(SyncFileInfo data)
        {
            if (m_nodeAdapter.Update(data.LogicalPath, TaskState.Started, SyncAction.Upload))
            {
                Tracing.Trace.Information("SyncTree, MarkUploadStarted at {0}, old {1}, new {2}", 
                    data.LogicalPath, data.MD5Hash, data.NewMD5Hash);

                UpdateCompletedStatus(m_nodeAdapter);
            }
            else
            {
                Tracing.Trace.Warning("SyncTree, MarkUploadStarted, adapter failed at {0}",
                                        data.LogicalPath);
            }
        }
        #endregion

        #region LocalFile Upload claimed completed
        /// <summary>
        /// Closes an upload. The node becomes SyncCompleted with action Unknown, and a non-empty
        /// new hash becomes LastSyncVersion with NewModifiedDateTime and is written as the stage
        /// record. EndUpdate then runs for that path before the cache refresh.
        /// </summary>
        public void MarkUploadComplete(SyncFileInfo data)
        {            
            if (m_nodeAdapter.Update(data.LogicalPath, TaskState.SyncCompleted, SyncAction.Unknown))
            {
                Tracing.Trace.Information("SyncTree, MarkUploadComplete at {0}", data.LogicalPath);

                SyncNode node = m_nodeAdapter.GetNode(data.LogicalPath);
                Tracing.Trace.Information("New MD5 Hash: {0}, new modified time: {1}", data.NewMD5Hash, data.NewModifiedDateTime);

                if (!string.IsNullOrEmpty(data.NewMD5Hash))
                {
                    node.LastSyncVersion = new SyncVersion(data.NewMD5Hash,
                        data.NewModifiedDateTime);
                    node.NextVersion = null;
                    DataAccessLayer.Instance.SetStageRecord(StorageOwner.Current.AccountName, data.LogicalPath, data.NewMD5Hash);
                }
                else
                {
                    Tracing.Trace.Warning("NewMD5 is null !");
                }

                m_nodeAdapter.EndUpdate(data.LogicalPath);
                UpdateCompletedStatus(m_nodeAdapter);
            }
            else
            {
                Tracing.Trace.Warning("SyncTree, MarkUploadComplete, adapter failed at {0}",
                                        data.LogicalPath);
            }
        }

        /// <summary>
        /// Same close as MarkUploadComplete, fed from a server file record: its Version is taken
        /// whole as LastSyncVersion when it has a hash, and no stage record is written here.
        /// </summary>
        internal void MarkUploadComplete2(ServerFileInfo serverFile)
        {
            if (m_nodeAdapter.Update(serverFile.LogicalPath, TaskState.SyncCompleted, SyncAction.Unknown))
            {
                Tracing.Trace.Information("SyncTree, MarkUploadComplete2 at {0}", serverFile.LogicalPath);

                SyncNode node = m_nodeAdapter.GetNode(serverFile.LogicalPath);                

                if (!string.IsNullOrEmpty(serverFile.MD5Hash))
                {
                    node.LastSyncVersion = serverFile.Version;
                    node.NextVersion = null;
                }
                else
                {
                    Tracing.Trace.Warning("NewMD5 is null !");
                }

                m_nodeAdapter.EndUpdate(serverFile.LogicalPath);
                UpdateCompletedStatus(m_nodeAdapter);
            }
            else
            {
                Tracing.Trace.Warning("SyncTree, MarkUploadComplete2, adapter failed at {0}",
                                        serverFile.LogicalPath);
            }
        }
        #endregion
        #endregion

        #region Handling some events cross-thread
        #region Action, State
        /// <summary>
        /// Called by upload controller to tell the progress of uploading
        /// </summary>
        public void UpdateFile(SyncFileInfo data, TaskState state, SyncAction action)
        {
            // The cache is refreshed whether or not the adapter applied the update.
            if (m_nodeAdapter.Update(data.LogicalPath, state, action))
            {
                Tracing.Trace.Information("SyncTree, updated adapter at {0}, state is {1}, action is {2}", data.LogicalPath, state, action);
            }
            else
            {
                Tracing.Trace.Warning("SyncTree, update adapter failed at {0}", data.LogicalPath);
            }                        
            UpdateCompletedStatus(m_nodeAdapter);
        }
        #endregion

        #region LocalFile Rename
        /// <summary>
        /// Moves the node to the new logical path and marks it SyncCompleted with action Unknown. A
        /// failure in either step is logged, and the cache is refreshed in both cases.
        /// </summary>
        internal void Rename(string logicalPath, string newLogicalPath, TaskState state)
        {
            Tracing.Trace.Warning("SyncTree, rename adapter at {0} to new path {1}",
                                    logicalPath, newLogicalPath);
            try
            {
                m_nodeAdapter.RenameNode(logicalPath, newLogicalPath);
                m_nodeAdapter.Update(newLogicalPath, TaskState.SyncCompleted, SyncAction.Unknown);
            }
            catch (Exception ex)
            {
                Tracing.Trace.Error("---failed to rename node ", ex);
            }                        
            UpdateCompletedStatus(m_nodeAdapter);
        }
        #endregion

        #region LocalFile Delete
        /// <summary>
        /// Removes the node and refreshes the cache; for a path not in the tree, only the log line
        /// is written.
        /// </summary>
        internal void Delete(SyncFileInfo data)
        {
            Tracing.Trace.Warning("deleting node {0}", data.LogicalPath);
            if (m_nodeAdapter.HasNode(data.LogicalPath))
            {
                m_nodeAdapter.DeleteNode(data.LogicalPath);
                UpdateCompletedStatus(m_nodeAdapter);
            }            
        }
        #endregion

        /// <summary>
        /// Whether the item is to be deleted on the server: its node keeps that action until the
        /// delete is done and the node goes.
        /// </summary>
        internal bool IsDeleteServerPending(string logicalPath)
        {
            SyncNode node = m_nodeAdapter.GetNode(logicalPath);
            return node != null && node.Action == SyncAction.DeleteServer;
        }

        /// <summary>
        /// Refreshes the cached completion flag on demand.
        /// </summary>
        internal void RefreshStatus()
        {
            UpdateCompletedStatus(m_nodeAdapter);
        }
        #endregion

        #region Dispatch new events
        /// <summary>
        /// Hands an action to the first controller whose IsActionSupported accepts it, searching
        /// handlers in list order and then each handler's controllers in order; both loops stop
        /// there. An action no controller supports is dropped with nothing logged. Extra arguments,
        /// such as a rename's new path, go straight to Add.
        /// </summary>
        private void RaiseSyncActionDetectedEvent(SyncFileInfo info, SyncAction action,
                                                  params object[] additional)
        {
            bool handled = false;
            foreach (var hr in m_handlers)
            {
                foreach (IController ctrl in hr.Controllers)
                {
                    if (ctrl.IsActionSupported(action))
                    {
                        // downloadTimes is reset on the info object before the controller takes
                        // it.
                        info.downloadTimes = 0;
                        ctrl.Add(info, action, additional);
                        handled = true;
                        break;
                    }
                }

                if (handled)
                {
                    break;
                }
            }
        }
        #endregion

        #region None update time
        /// <summary>
        /// Raising the event for no update
        /// </summary>
        private void RaiseNoUpdateFoundEvent()
        {
            // Invoked only when a subscriber is attached.
            if (NoUpdateFound != null)
            {
                NoUpdateFound(this);
            }
        }
        #endregion
        #endregion
    }

    #region FileChange
    /// <summary>
    /// One queued local change. OldName is the affected path for creates, deletes and changes,
    /// while NewName is set only for renames and is the empty string otherwise. ChangeType is
    /// mutable so the worker can queue a change again as a create.
    /// </summary>
    internal class FileChange
    {
        public string OldName, NewName;
        public System.IO.WatcherChangeTypes ChangeType;
        /// <summary>
        /// Time taken from the monitor event; HandleFileRenamed carries it over to the create it
        /// builds.
        /// </summary>
        public DateTime OccuredTime;

        internal FileChange(System.IO.WatcherChangeTypes type, string oldName, string newName, DateTime dt)
        {
            OldName = oldName;
            NewName = newName;
            ChangeType = type;
            OccuredTime = dt;
        }
    }
    #endregion
}
